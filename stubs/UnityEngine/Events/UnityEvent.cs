// Stand-in for UnityEngine.Events (Unity engine): UnityEvent and UnityAction; Invoke calls the persistent (serialized) calls, each with its own argument where it has one, then the listeners added at run time.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	/// <summary>Where a persistent call takes its argument from (Unity's numbers): the event's own, or the call's m_Arguments.</summary>
	internal enum PersistentListenerMode
	{
		EventDefined = 0,
		Int = 3,
	}

	/// <summary>The argument that a persistent call carries.</summary>
	[Serializable]
	internal class ArgumentCache
	{
		public int m_IntArgument;
	}

	/// <summary>
	/// A call set in the inspector (in a data file: { "m_Target": "@path#Type", "m_MethodName": "Name" }, and for a
	/// method that takes a number: "m_Mode": "Int", "m_Arguments": { "m_IntArgument": 1 }).
	/// </summary>
	[Serializable]
	internal class PersistentCall
	{
		public Object m_Target;
		public string m_MethodName;
		public PersistentListenerMode m_Mode;
		public ArgumentCache m_Arguments = new ArgumentCache();
	}

	[Serializable]
	public abstract class UnityEventBase
	{
		[SerializeField]
		internal List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

		public int GetPersistentEventCount()
		{
			return m_PersistentCalls.Count;
		}

		public Object GetPersistentTarget(int index)
		{
			return m_PersistentCalls[index].m_Target;
		}

		public string GetPersistentMethodName(int index)
		{
			return m_PersistentCalls[index].m_MethodName;
		}

		public abstract void RemoveAllListeners();

		/// <summary>
		/// Calls each persistent call's method on its target: with the call's own number in the Int mode, else with the
		/// event's argument where the method takes one.
		/// </summary>
		internal void InvokePersistent(object[] args)
		{
			foreach (PersistentCall call in m_PersistentCalls.ToArray())
			{
				if (call.m_Target == null || string.IsNullOrEmpty(call.m_MethodName))
				{
					continue;
				}
				object[] callArgs = call.m_Mode == PersistentListenerMode.Int ? new object[] { call.m_Arguments.m_IntArgument } : args;
				foreach (MethodInfo method in call.m_Target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public))
				{
					if (method.Name != call.m_MethodName)
					{
						continue;
					}
					ParameterInfo[] parameters = method.GetParameters();
					if (call.m_Mode == PersistentListenerMode.Int ? parameters.Length == 1 && parameters[0].ParameterType == typeof(int) : parameters.Length == 0 || parameters.Length == args.Length)
					{
						method.Invoke(call.m_Target, parameters.Length == 0 ? null : callArgs);
						break;
					}
				}
			}
		}
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		readonly List<UnityAction> m_listeners = new List<UnityAction>();

		public void AddListener(UnityAction call)
		{
			m_listeners.Add(call);
		}

		public override void RemoveAllListeners()
		{
			m_listeners.Clear();
		}

		public void Invoke()
		{
			InvokePersistent(new object[0]);
			foreach (UnityAction listener in m_listeners.ToArray())
			{
				listener();
			}
		}
	}

	[Serializable]
	public abstract class UnityEvent<T0> : UnityEventBase
	{
		readonly List<UnityAction<T0>> m_listeners = new List<UnityAction<T0>>();

		public void AddListener(UnityAction<T0> call)
		{
			m_listeners.Add(call);
		}

		public override void RemoveAllListeners()
		{
			m_listeners.Clear();
		}

		public void Invoke(T0 arg0)
		{
			InvokePersistent(new object[] { arg0 });
			foreach (UnityAction<T0> listener in m_listeners.ToArray())
			{
				listener(arg0);
			}
		}
	}
}
