// Stand-in for UnityEngine.MonoBehaviour (Unity engine): a script; the engine calls its messages (Awake, OnEnable, Start, Update, ...) and runs its coroutines.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		internal bool m_started;
		internal readonly List<Coroutine> m_coroutines = new List<Coroutine>();

		internal override void OnAwake()
		{
			Engine.Register(this);
			Engine.SendMessage(this, "Awake", null);
		}

		internal override void OnEnabled()
		{
			Engine.SendMessage(this, "OnEnable", null);
		}

		internal override void OnDisabled()
		{
			Engine.SendMessage(this, "OnDisable", null);
		}

		internal override void OnHierarchyDeactivated()
		{
			StopAllCoroutines();
		}

		internal override void DestroyComponent()
		{
			StopAllCoroutines();
			if (m_awoken)
			{
				Engine.SendMessage(this, "OnDestroy", null);
				Engine.Unregister(this);
			}
			base.DestroyComponent();
		}

		#region Coroutines

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (routine == null)
			{
				throw new NullReferenceException("routine is null");
			}
			if (m_gameObject == null || !m_gameObject.activeInHierarchy || m_destroyed)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			Coroutine coroutine = new Coroutine(this, routine, null);
			m_coroutines.Add(coroutine);
			coroutine.Advance();
			return coroutine;
		}

		public Coroutine StartCoroutine(string methodName)
		{
			return StartCoroutine(methodName, null);
		}

		public Coroutine StartCoroutine(string methodName, object value)
		{
			IEnumerator routine = Engine.CallMethod(this, methodName, value) as IEnumerator;
			if (routine == null)
			{
				Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
				return null;
			}
			Coroutine coroutine = StartCoroutine(routine);
			if (coroutine != null)
			{
				coroutine.m_methodName = methodName;
			}
			return coroutine;
		}

		public void StopCoroutine(Coroutine routine)
		{
			routine?.Stop();
		}

		public void StopCoroutine(IEnumerator routine)
		{
			foreach (Coroutine c in m_coroutines.ToArray())
			{
				if (c.m_root == routine)
				{
					c.Stop();
				}
			}
		}

		public void StopCoroutine(string methodName)
		{
			foreach (Coroutine c in m_coroutines.ToArray())
			{
				if (c.m_methodName == methodName)
				{
					c.Stop();
				}
			}
		}

		public void StopAllCoroutines()
		{
			foreach (Coroutine c in m_coroutines.ToArray())
			{
				c.Stop();
			}
		}

		#endregion
	}
}
