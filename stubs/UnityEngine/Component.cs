// Stand-in for UnityEngine.Component and UnityEngine.Behaviour (Unity engine): the part of a game object, its enabled state and the life-cycle calls that follow it.
using System;

namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject m_gameObject;

		public GameObject gameObject
		{
			// Unity throws MissingReferenceException when a destroyed component is asked for its
			// game object. This getter keeps returning the object after DestroyNow.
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

		public T[] GetComponents<T>()
		{
			return m_gameObject.GetComponents<T>();
		}

		public T GetComponentInChildren<T>()
		{
			return m_gameObject.GetComponentInChildren<T>();
		}

		public T GetComponentInChildren<T>(bool includeInactive)
		{
			return m_gameObject.GetComponentInChildren<T>(includeInactive);
		}

		public T[] GetComponentsInChildren<T>()
		{
			return m_gameObject.GetComponentsInChildren<T>();
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			return m_gameObject.GetComponentsInChildren<T>(includeInactive);
		}

		public T GetComponentInParent<T>()
		{
			return m_gameObject.GetComponentInParent<T>();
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

		internal override void DestroyNow()
		{
			if (m_destroyed)
			{
				return;
			}
			// Unity refuses to destroy a Transform and logs an error instead, but this stub
			// destroys the whole game object.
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
