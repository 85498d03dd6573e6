// Stand-in for Unity's animator (Animator, AnimatorStateInfo, StateMachineBehaviour, RuntimeAnimatorController; Unity engine): parameters are kept as set; the current state is the one played and its time runs with the frames; no state machine or curve is run.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class RuntimeAnimatorController : Object
	{
	}

	public struct AnimatorStateInfo
	{
		float m_NormalizedTime;
		bool m_Loop;

		internal AnimatorStateInfo(float normalizedTime, bool loop)
		{
			m_NormalizedTime = normalizedTime;
			m_Loop = loop;
		}

		/// <summary>The state's time in cycles: the whole part counts the loops, 1 is the end of the first pass.</summary>
		public float normalizedTime
		{
			get { return m_NormalizedTime; }
		}

		public bool loop
		{
			get { return m_Loop; }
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
		string m_state = "";
		/// <summary>Seconds the current state has played, counted up to m_countedAt.</summary>
		[NonSerialized]
		float m_stateTime;
		[NonSerialized]
		float m_countedAt;
		[NonSerialized]
		float m_speed = 1f;

		[SerializeField]
		RuntimeAnimatorController m_Controller;

		public RuntimeAnimatorController runtimeAnimatorController
		{
			get { return m_Controller; }
			set { m_Controller = value; }
		}

		/// <summary>Whether the animator runs a controller: it has one and is active and enabled.</summary>
		public bool hasBoundPlayables
		{
			get { return m_Controller != null && isActiveAndEnabled; }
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
			if (stateName != m_state || !float.IsNegativeInfinity(normalizedTime))
			{
				m_stateTime = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime * k_emptyStateLength;
			}
			m_state = stateName;
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			Count();
			return new AnimatorStateInfo(m_stateTime / k_emptyStateLength, false);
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
	}
}
