// Stand-in for Unity's animator (Animator, AnimatorStateInfo, StateMachineBehaviour, RuntimeAnimatorController; Unity engine): it runs the controller of its data on the frames (states with their clip's length and animation events, transitions on triggers, bools and the clip's end), sends the events to the object's scripts as the state's time passes them, and draws nothing.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// A controller, a data asset: { "type": "RuntimeAnimatorController", "m_States": [ { "m_Name", "m_Length", "m_Loop",
	/// "m_Events": [ { "m_Time", "m_FunctionName", "m_Parameter" } ], "m_Transitions": [ { "m_DstState", "m_Conditions": [ "Trigger",
	/// "Bool", "!Bool" ] } ] } ], "m_AnyStateTransitions": [ ... ] }. The first state is the one it starts in.
	/// </summary>
	public class RuntimeAnimatorController : Object
	{
		[SerializeField]
		internal List<AnimatorState> m_States = new List<AnimatorState>();
		[SerializeField]
		internal List<AnimatorTransition> m_AnyStateTransitions = new List<AnimatorTransition>();
	}

	/// <summary>A state and its clip: the clip's length in seconds (one second for a state without a clip, as in Unity) and its events.</summary>
	[Serializable]
	internal class AnimatorState
	{
		public string m_Name;
		public float m_Length = 1f;
		public bool m_Loop;
		public List<AnimationEvent> m_Events = new List<AnimationEvent>();
		public List<AnimatorTransition> m_Transitions = new List<AnimatorTransition>();
	}

	/// <summary>A transition, taken when each of its conditions holds (a trigger or bool set, "!Name" a bool not set); one without conditions is taken once the clip has ended.</summary>
	[Serializable]
	internal class AnimatorTransition
	{
		public string m_DstState;
		public List<string> m_Conditions = new List<string>();
	}

	/// <summary>An animation event: when the state's time passes it, the method is called on the object's scripts, with the argument where it takes one.</summary>
	[Serializable]
	internal class AnimationEvent
	{
		public float m_Time;
		public string m_FunctionName;
		public string m_Parameter;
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
		/// <summary>The animators that run, stepped once a frame after the scripts' Update.</summary>
		static readonly List<Animator> s_running = new List<Animator>();

		[NonSerialized]
		readonly Dictionary<string, bool> m_bools = new Dictionary<string, bool>();
		/// <summary>The parameters set as triggers: a transition that they let through resets them.</summary>
		[NonSerialized]
		readonly HashSet<string> m_triggers = new HashSet<string>();
		[NonSerialized]
		readonly Dictionary<string, float> m_floats = new Dictionary<string, float>();
		[NonSerialized]
		readonly Dictionary<string, int> m_ints = new Dictionary<string, int>();
		/// <summary>The current state; null until the animator first runs.</summary>
		[NonSerialized]
		AnimatorState m_state;
		/// <summary>Seconds the current state has played.</summary>
		[NonSerialized]
		float m_stateTime;
		/// <summary>The state's time up to which its events have been sent; below 0 on entering, so the events at 0 are sent.</summary>
		[NonSerialized]
		float m_sentUpTo;
		[NonSerialized]
		float m_speed = 1f;

		[SerializeField]
		RuntimeAnimatorController m_Controller;

		public RuntimeAnimatorController runtimeAnimatorController
		{
			get { return m_Controller; }
			set { m_Controller = value; }
		}

		/// <summary>Whether the animator has a controller bound: it has one and its object is active (a disabled animator keeps its graph, as Unity's does).</summary>
		public bool hasBoundPlayables
		{
			get { return m_Controller != null && gameObject.activeInHierarchy; }
		}

		public float speed
		{
			get { return m_speed; }
			set { m_speed = value; }
		}

		internal override void OnEnabled()
		{
			s_running.Add(this);
		}

		internal override void OnDisabled()
		{
			s_running.Remove(this);
		}

		/// <summary>Runs each animator for the frame's time, as Unity does between Update and LateUpdate.</summary>
		internal static void StepAll()
		{
			foreach (Animator animator in s_running.ToArray())
			{
				if (!animator.m_destroyed && animator.isActiveAndEnabled)
				{
					animator.Step(Time.deltaTime);
				}
			}
		}

		/// <summary>Enters the controller's first state, or takes the first transition that holds; then plays the state and sends the events that its time passes.</summary>
		void Step(float deltaTime)
		{
			if (m_state == null)
			{
				Enter(m_Controller != null ? m_Controller.m_States.FirstOrDefault() : null, "", 0f);
			}
			else if (m_Controller != null)
			{
				AnimatorTransition transition = m_Controller.m_AnyStateTransitions.Concat(m_state.m_Transitions).FirstOrDefault(Holds);
				if (transition != null)
				{
					foreach (string condition in transition.m_Conditions.Where(m_triggers.Contains))
					{
						m_bools[condition] = false;
					}
					Enter(m_Controller.m_States.FirstOrDefault(s => s.m_Name == transition.m_DstState), transition.m_DstState, 0f);
				}
			}
			AnimatorState state = m_state;
			m_stateTime += deltaTime * m_speed;
			foreach (AnimationEvent animationEvent in state.m_Events)
			{
				float at = animationEvent.m_Time;
				if (state.m_Loop && state.m_Length > 0f)
				{
					// The last pass of the event at or before the state's time.
					at += Mathf.Floor((m_stateTime - at) / state.m_Length) * state.m_Length;
				}
				if (at > m_sentUpTo && at <= m_stateTime && m_state == state)
				{
					Send(animationEvent);
				}
			}
			if (m_state == state)
			{
				m_sentUpTo = m_stateTime;
			}
		}

		bool Holds(AnimatorTransition transition)
		{
			if (transition.m_Conditions.Count == 0)
			{
				return !m_state.m_Loop && m_stateTime >= m_state.m_Length;
			}
			return transition.m_Conditions.All(c => c.StartsWith("!") ? !GetBool(c.Substring(1)) : GetBool(c));
		}

		/// <summary>Enters the state (one of its name without a clip when the controller has none), at the time given.</summary>
		void Enter(AnimatorState state, string stateName, float time)
		{
			m_state = state ?? new AnimatorState { m_Name = stateName };
			m_stateTime = time;
			m_sentUpTo = time > 0f ? time : -1f;
		}

		/// <summary>Calls the event's method on each script of the object that has it, as Unity does; one that none has is logged.</summary>
		void Send(AnimationEvent animationEvent)
		{
			bool received = false;
			foreach (MonoBehaviour script in GetComponents<MonoBehaviour>())
			{
				MethodInfo method = Engine.FindMethod(script.GetType(), animationEvent.m_FunctionName);
				if (method == null)
				{
					continue;
				}
				Type type = method.GetParameters().FirstOrDefault()?.ParameterType;
				object argument = type == null ? null : type.IsEnum ? Enum.Parse(type, animationEvent.m_Parameter)
					: System.Convert.ChangeType(animationEvent.m_Parameter, type, CultureInfo.InvariantCulture);
				received |= Engine.SendMessage(script, animationEvent.m_FunctionName, argument);
			}
			if (!received)
			{
				Debug.LogError("AnimationEvent '" + animationEvent.m_FunctionName + "' on animation '" + m_state.m_Name + "' has no receiver! Are you missing a component?");
			}
		}

		public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
		{
			if (m_state != null && stateName == m_state.m_Name && float.IsNegativeInfinity(normalizedTime))
			{
				return;
			}
			AnimatorState state = m_Controller?.m_States.FirstOrDefault(s => s.m_Name == stateName) ?? new AnimatorState { m_Name = stateName };
			Enter(state, stateName, float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime * state.m_Length);
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			return m_state == null ? new AnimatorStateInfo(0f, false) : new AnimatorStateInfo(m_stateTime / m_state.m_Length, m_state.m_Loop);
		}

		/// <summary>A transition is taken at once, so none is in progress.</summary>
		public bool IsInTransition(int layerIndex)
		{
			return false;
		}

		public void SetTrigger(string name)
		{
			m_triggers.Add(name);
			m_bools[name] = true;
		}

		public void ResetTrigger(string name)
		{
			m_triggers.Add(name);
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
