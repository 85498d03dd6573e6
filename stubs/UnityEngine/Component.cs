// Stand-in for UnityEngine.Component and UnityEngine.Behaviour (Unity engine): the part of a game object, its enabled state and the life-cycle calls that follow it.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject m_gameObject;

		public GameObject gameObject
		{
			get { return m_gameObject; }
		}

		public Transform transform
		{
			get { return m_gameObject?.transform; }
		}

		public string tag
		{
			get { return m_gameObject.tag; }
			set { m_gameObject.tag = value; }
		}

		public bool CompareTag(string tag)
		{
			return m_gameObject.CompareTag(tag);
		}

		public T GetComponent<T>()
		{
			return m_gameObject.GetComponent<T>();
		}

		public Component GetComponent(Type type)
		{
			return m_gameObject.GetComponent(type);
		}

		public Component GetComponent(string type)
		{
			return m_gameObject.GetComponent(type);
		}

		public bool TryGetComponent<T>(out T component)
		{
			return m_gameObject.TryGetComponent(out component);
		}

		public T[] GetComponents<T>()
		{
			return m_gameObject.GetComponents<T>();
		}

		public Component[] GetComponents(Type type)
		{
			return m_gameObject.GetComponents(type);
		}

		public void GetComponents<T>(List<T> results)
		{
			m_gameObject.GetComponents(results);
		}

		public T GetComponentInChildren<T>()
		{
			return m_gameObject.GetComponentInChildren<T>();
		}

		public T GetComponentInChildren<T>(bool includeInactive)
		{
			return m_gameObject.GetComponentInChildren<T>(includeInactive);
		}

		public Component GetComponentInChildren(Type type)
		{
			return m_gameObject.GetComponentInChildren(type);
		}

		public T[] GetComponentsInChildren<T>()
		{
			return m_gameObject.GetComponentsInChildren<T>();
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			return m_gameObject.GetComponentsInChildren<T>(includeInactive);
		}

		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
		{
			return m_gameObject.GetComponentsInChildren(type, includeInactive);
		}

		public void GetComponentsInChildren<T>(bool includeInactive, List<T> result)
		{
			m_gameObject.GetComponentsInChildren(includeInactive, result);
		}

		public T GetComponentInParent<T>()
		{
			return m_gameObject.GetComponentInParent<T>();
		}

		public Component GetComponentInParent(Type type)
		{
			return m_gameObject.GetComponentInParent(type);
		}

		public T[] GetComponentsInParent<T>(bool includeInactive = false)
		{
			return m_gameObject.GetComponentsInParent<T>(includeInactive);
		}

		public void SendMessage(string methodName)
		{
			m_gameObject.SendMessage(methodName);
		}

		public void SendMessage(string methodName, object value)
		{
			m_gameObject.SendMessage(methodName, value);
		}

		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			m_gameObject.SendMessage(methodName, value, options);
		}

		public void SendMessage(string methodName, SendMessageOptions options)
		{
			m_gameObject.SendMessage(methodName, options);
		}

		public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			m_gameObject.BroadcastMessage(methodName, parameter, options);
		}

		public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			m_gameObject.SendMessageUpwards(methodName, value, options);
		}

		internal override void DestroyNow()
		{
			if (m_destroyed)
			{
				return;
			}
			if (this is Transform)
			{
				m_gameObject.DestroyNow();
				return;
			}
			if (this is Behaviour b && m_gameObject.activeInHierarchy)
			{
				b.OnDeactivated();
			}
			DestroyComponent();
			m_gameObject.m_components.Remove(this);
		}

		/// <summary>The component's own end: OnDestroy for a script that woke, then it reads as null.</summary>
		internal virtual void DestroyComponent()
		{
			m_destroyed = true;
		}
	}

	public class Behaviour : Component
	{
		bool m_enabled = true;
		/// <summary>Awake has run (or, for an engine component, it has become live).</summary>
		internal bool m_awoken;
		/// <summary>OnEnable has run and OnDisable not since.</summary>
		internal bool m_live;

		public bool enabled
		{
			get { return m_enabled; }
			set
			{
				if (m_enabled == value)
				{
					return;
				}
				m_enabled = value;
				if (m_gameObject == null || !m_awoken || !m_gameObject.activeInHierarchy)
				{
					return;
				}
				if (value)
				{
					Enable();
				}
				else
				{
					Disable();
				}
			}
		}

		internal void SetEnabledQuietly(bool value)
		{
			m_enabled = value;
		}

		public bool isActiveAndEnabled
		{
			get { return m_enabled && m_gameObject != null && m_gameObject.activeInHierarchy; }
		}

		internal void OnActivated()
		{
			if (m_destroyed)
			{
				return;
			}
			if (!m_awoken)
			{
				m_awoken = true;
				OnAwake();
				if (m_destroyed || !m_gameObject.activeInHierarchy)
				{
					return;
				}
			}
			if (m_enabled)
			{
				Enable();
			}
		}

		internal void OnDeactivated()
		{
			if (m_live)
			{
				Disable();
			}
			OnHierarchyDeactivated();
		}

		void Enable()
		{
			if (m_live)
			{
				return;
			}
			m_live = true;
			OnEnabled();
		}

		void Disable()
		{
			if (!m_live)
			{
				return;
			}
			m_live = false;
			OnDisabled();
		}

		internal virtual void OnAwake()
		{
		}

		internal virtual void OnEnabled()
		{
		}

		internal virtual void OnDisabled()
		{
		}

		internal virtual void OnHierarchyDeactivated()
		{
		}
	}
}
