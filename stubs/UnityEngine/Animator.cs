// Stand-in for Unity's animator (Animator, AnimatorStateInfo, StateMachineBehaviour, RuntimeAnimatorController; Unity engine): parameters are kept as set; the current state is the one played, its time runs with the frames; no state machine or curve is run.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class RuntimeAnimatorController : Object
	{
	}

	public struct AnimatorStateInfo
	{
		int m_Name;
		float m_Length;
		float m_NormalizedTime;
		float m_Speed;
		bool m_Loop;

		internal AnimatorStateInfo(int nameHash, float length, float normalizedTime, float speed, bool loop)
		{
			m_Name = nameHash;
			m_Length = length;
			m_NormalizedTime = normalizedTime;
			m_Speed = speed;
			m_Loop = loop;
		}

		public int shortNameHash
		{
			get { return m_Name; }
		}

		public int fullPathHash
		{
			get { return m_Name; }
		}

		public float length
		{
			get { return m_Length; }
		}

		/// <summary>The state's time in cycles: the whole part counts the loops, 1 is the end of the first pass.</summary>
		public float normalizedTime
		{
			get { return m_NormalizedTime; }
		}

		public float speed
		{
			get { return m_Speed; }
		}

		public bool loop
		{
			get { return m_Loop; }
		}

		public bool IsName(string name)
		{
			return Animator.StringToHash(name) == m_Name;
		}
	}

	public abstract class StateMachineBehaviour : ScriptableObject
	{
		public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
		}

		public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
		}

		public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
		}
	}

	public class Animator : Behaviour
	{
		/// <summary>The length of a state that has no clip, as in Unity.</summary>
		const float k_emptyStateLength = 1f;

		[NonSerialized]
		readonly Dictionary<string, bool> m_bools = new Dictionary<string, bool>();
		[NonSerialized]
		readonly Dictionary<string, float> m_floats = new Dictionary<string, float>();
		[NonSerialized]
		readonly Dictionary<string, int> m_ints = new Dictionary<string, int>();
		[NonSerialized]
		int m_state;
		/// <summary>Seconds the current state has played, counted up to m_countedAt.</summary>
		[NonSerialized]
		float m_stateTime;
		[NonSerialized]
		float m_countedAt;
		[NonSerialized]
		float m_speed = 1f;

		public RuntimeAnimatorController runtimeAnimatorController { get; set; }

		public bool hasBoundPlayables
		{
			get { return runtimeAnimatorController != null && isActiveAndEnabled; }
		}

		public float speed
		{
			get { return m_speed; }
			set
			{
				Count();
				m_speed = value;
			}
		}

		public static int StringToHash(string name)
		{
			int hash = 0;
			foreach (char c in name ?? "")
			{
				hash = hash * 31 + c;
			}
			return hash;
		}

		/// <summary>Adds the time played since the last count, while the animator runs.</summary>
		void Count()
		{
			if (isActiveAndEnabled)
			{
				m_stateTime += (Time.time - m_countedAt) * m_speed;
			}
			m_countedAt = Time.time;
		}

		internal override void OnEnabled()
		{
			m_countedAt = Time.time;
		}

		internal override void OnDisabled()
		{
			Count();
		}

		public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
		{
			Count();
			int state = StringToHash(stateName);
			if (state != m_state || !float.IsNegativeInfinity(normalizedTime))
			{
				m_stateTime = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime * k_emptyStateLength;
			}
			m_state = state;
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			Count();
			return new AnimatorStateInfo(m_state, k_emptyStateLength, m_stateTime / k_emptyStateLength, m_speed, false);
		}

		/// <summary>No transition is run, so none is in progress.</summary>
		public bool IsInTransition(int layerIndex)
		{
			return false;
		}

		public void SetTrigger(string name)
		{
			m_bools[name] = true;
		}

		public void ResetTrigger(string name)
		{
			m_bools[name] = false;
		}

		public void SetBool(string name, bool value)
		{
			m_bools[name] = value;
		}

		public bool GetBool(string name)
		{
			return m_bools.TryGetValue(name, out bool value) && value;
		}

		public void SetFloat(string name, float value)
		{
			m_floats[name] = value;
		}

		public float GetFloat(string name)
		{
			return m_floats.TryGetValue(name, out float value) ? value : 0f;
		}

		public void SetInteger(string name, int value)
		{
			m_ints[name] = value;
		}

		public int GetInteger(string name)
		{
			return m_ints.TryGetValue(name, out int value) ? value : 0;
		}
	}
}
