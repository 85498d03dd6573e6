// Stand-in for UnityEngine.Events (Unity engine): UnityEvent and UnityAction; Invoke calls the persistent (serialized) calls, then the listeners added at run time.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	/// <summary>A call set in the inspector (in a data file: { "m_Target": "@path#Type", "m_MethodName": "Name" }).</summary>
	[Serializable]
	internal class PersistentCall
	{
		public Object m_Target;
		public string m_MethodName;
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

		/// <summary>Calls each persistent call's method on its target, with the event's argument where the method takes one.</summary>
		internal void InvokePersistent(object[] args)
		{
			foreach (PersistentCall call in m_PersistentCalls.ToArray())
			{
				if (call.m_Target == null || string.IsNullOrEmpty(call.m_MethodName))
				{
					continue;
				}
				foreach (MethodInfo method in call.m_Target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public))
				{
					if (method.Name != call.m_MethodName)
					{
						continue;
					}
					int count = method.GetParameters().Length;
					if (count == 0 || count == args.Length)
					{
						method.Invoke(call.m_Target, count == 0 ? null : args);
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
