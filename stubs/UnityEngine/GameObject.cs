// Stand-in for UnityEngine.GameObject (Unity engine): components, activation with the life cycle that it starts, tags, layers, finds and messages.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_components = new List<Component>();
		internal bool m_activeSelf = true;
		/// <summary>An asset (a loaded prefab) or an object being built: no life cycle runs on it.</summary>
		internal bool m_inert;
		internal bool m_dontDestroyOnLoad;

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name) : this(name, false)
		{
		}

		public GameObject(string name, params Type[] components) : this(name, false)
		{
			foreach (Type type in components)
			{
				AddComponent(type);
			}
		}

		internal GameObject(string name, bool inert)
		{
			this.name = name;
			m_inert = inert;
			AddComponentInternal(typeof(Transform));
			if (!inert)
			{
				Engine.RegisterObject(this);
			}
		}

		public Transform transform
		{
			get { return (Transform)m_components[0]; }
		}

		public GameObject gameObject
		{
			get { return this; }
		}

		/// <summary>
		/// Any int is kept as the layer here, whereas Unity accepts only layers 0 to 31 and logs an
		/// error for any other value.
		/// </summary>
		public int layer { get; set; }
		/// <summary>
		/// Any string is accepted as a tag in this stub, whereas Unity only accepts tags that are
		/// defined in the project.
		/// </summary>
		public string tag { get; set; } = "Untagged";

		public bool CompareTag(string tag)
		{
			return this.tag == tag;
		}

		#region Activation

		public bool activeSelf
		{
			get { return m_activeSelf; }
		}

		public bool activeInHierarchy
		{
			get
			{
				if (m_destroyed || m_inert)
				{
					return false;
				}
				for (Transform t = transform; t != null; t = t.parent)
				{
					if (!t.gameObject.m_activeSelf)
					{
						return false;
					}
				}
				return true;
			}
		}

		public void SetActive(bool value)
		{
			if (m_activeSelf == value || m_destroyed)
			{
				return;
			}
			List<GameObject> subtree = Subtree().ToList();
			List<bool> before = subtree.Select(g => g.activeInHierarchy).ToList();
			m_activeSelf = value;
			UpdateActivation(subtree, before);
		}

		/// <summary>Starts or stops the life cycle of each object whose activity in the hierarchy has changed.</summary>
		internal static void UpdateActivation(List<GameObject> subtree, List<bool> before)
		{
			for (int i = 0; i < subtree.Count; ++i)
			{
				GameObject go = subtree[i];
				bool now = go.activeInHierarchy;
				if (now == before[i])
				{
					continue;
				}
				foreach (Component c in go.m_components.ToList())
				{
					if (c is Behaviour b)
					{
						if (now)
						{
							b.OnActivated();
						}
						else
						{
							b.OnDeactivated();
						}
					}
				}
			}
		}

		/// <summary>This object and every object under it, parents before children.</summary>
		internal IEnumerable<GameObject> Subtree()
		{
			yield return this;
			foreach (Transform child in transform.m_children.ToList())
			{
				foreach (GameObject go in child.gameObject.Subtree())
				{
					yield return go;
				}
			}
		}

		/// <summary>Makes a built object live: it joins the scene and the life cycle starts for its active parts.</summary>
		internal void Awaken()
		{
			List<GameObject> subtree = Subtree().ToList();
			foreach (GameObject go in subtree)
			{
				go.m_inert = false;
				Engine.RegisterObject(go);
			}
			foreach (GameObject go in subtree)
			{
				if (!go.activeInHierarchy)
				{
					continue;
				}
				foreach (Component c in go.m_components.ToList())
				{
					(c as Behaviour)?.OnActivated();
				}
			}
		}

		#endregion

		#region Components

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type componentType)
		{
			if (componentType == typeof(Transform))
			{
				return transform;
			}
			if (componentType == typeof(RectTransform) && !(transform is RectTransform))
			{
				ReplaceTransform(new RectTransform());
				return transform;
			}
			Component component = AddComponentInternal(componentType);
			if (!m_inert && activeInHierarchy && component is Behaviour b)
			{
				b.OnActivated();
			}
			return component;
		}

		internal Component AddComponentInternal(Type componentType)
		{
			foreach (RequireComponent require in componentType.GetCustomAttributes(typeof(RequireComponent), true))
			{
				if (GetComponent(require.m_Type0) == null)
				{
					AddComponent(require.m_Type0);
				}
			}
			Component component = (Component)Activator.CreateInstance(componentType, true);
			component.m_gameObject = this;
			component.name = name;
			m_components.Add(component);
			return component;
		}

		internal void ReplaceTransform(Transform replacement)
		{
			Transform old = transform;
			replacement.m_gameObject = this;
			replacement.name = old.name;
			replacement.CopyFrom(old);
			m_components[0] = replacement;
			old.m_gameObject = null;
			old.m_destroyed = true;
		}

		public T GetComponent<T>()
		{
			return (T)(object)GetComponent(typeof(T));
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in m_components)
			{
				if (!c.m_destroyed && type.IsInstanceOfType(c))
				{
					return c;
				}
			}
			return null;
		}

		public T[] GetComponents<T>()
		{
			return GetComponents(typeof(T)).Cast<T>().ToArray();
		}

		public Component[] GetComponents(Type type)
		{
			return m_components.Where(c => !c.m_destroyed && type.IsInstanceOfType(c)).ToArray();
		}

		public T GetComponentInChildren<T>()
		{
			return GetComponentInChildren<T>(false);
		}

		public T GetComponentInChildren<T>(bool includeInactive)
		{
			return (T)(object)GetComponentInChildren(typeof(T), includeInactive);
		}

		public Component GetComponentInChildren(Type type, bool includeInactive)
		{
			return ComponentsInChildren(type, includeInactive).FirstOrDefault();
		}

		public T[] GetComponentsInChildren<T>()
		{
			return GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			return ComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray();
		}

		internal IEnumerable<Component> ComponentsInChildren(Type type, bool includeInactive)
		{
			foreach (GameObject go in Subtree())
			{
				if (!includeInactive && !go.IsActiveForFind())
				{
					continue;
				}
				foreach (Component c in go.m_components.ToList())
				{
					if (!c.m_destroyed && type.IsInstanceOfType(c))
					{
						yield return c;
					}
				}
			}
		}

		/// <summary>Active in the hierarchy; an asset (a loaded prefab) counts its own activation only.</summary>
		bool IsActiveForFind()
		{
			for (Transform t = transform; t != null; t = t.parent)
			{
				if (!t.gameObject.m_activeSelf)
				{
					return false;
				}
			}
			return true;
		}

		public T GetComponentInParent<T>()
		{
			return (T)(object)GetComponentInParent(typeof(T));
		}

		/// <summary>
		/// This stub searches this object and all its parents whether they are active or not,
		/// whereas Unity's GetComponentInParent returns components only from active game objects.
		/// </summary>
		public Component GetComponentInParent(Type type)
		{
			for (Transform t = transform; t != null; t = t.parent)
			{
				Component c = t.gameObject.GetComponent(type);
				if (c != null)
				{
					return c;
				}
			}
			return null;
		}

		/// <summary>
		/// The includeInactive argument is ignored here, so components on inactive objects are
		/// always included; in Unity, false skips objects that are inactive.
		/// </summary>
		public T[] GetComponentsInParent<T>(bool includeInactive = false)
		{
			List<T> found = new List<T>();
			for (Transform t = transform; t != null; t = t.parent)
			{
				found.AddRange(t.gameObject.GetComponents<T>());
			}
			return found.ToArray();
		}

		#endregion

		#region Messages

		public void SendMessage(string methodName)
		{
			SendMessage(methodName, null);
		}

		public void SendMessage(string methodName, object value)
		{
			bool received = false;
			foreach (Component c in m_components.ToList())
			{
				if (c is MonoBehaviour mb && !mb.m_destroyed)
				{
					received |= Engine.SendMessage(mb, methodName, value);
				}
			}
			if (!received)
			{
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
			}
		}

		#endregion

		#region Find

		public static GameObject Find(string name)
		{
			string[] path = name.Trim('/').Split('/');
			foreach (GameObject root in Engine.Roots())
			{
				if (!root.activeInHierarchy)
				{
					continue;
				}
				if (path.Length > 1)
				{
					if (root.name == path[0])
					{
						Transform found = root.transform.Find(string.Join("/", path.Skip(1)));
						if (found != null && found.gameObject.activeInHierarchy)
						{
							return found.gameObject;
						}
					}
					continue;
				}
				foreach (GameObject go in root.Subtree())
				{
					if (go.name == name && go.activeInHierarchy)
					{
						return go;
					}
				}
			}
			return null;
		}

		public static GameObject FindWithTag(string tag)
		{
			return FindGameObjectsWithTag(tag).FirstOrDefault();
		}

		public static GameObject FindGameObjectWithTag(string tag)
		{
			return FindWithTag(tag);
		}

		/// <summary>
		/// A tag that no object has gives an empty array in this stub, whereas Unity throws for a
		/// tag that is not defined in the project.
		/// </summary>
		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			return Engine.Roots().SelectMany(r => r.Subtree()).Where(g => g.activeInHierarchy && g.tag == tag).ToArray();
		}

		#endregion

		internal override void DestroyNow()
		{
			if (m_destroyed)
			{
				return;
			}
			foreach (Transform child in transform.m_children.ToList())
			{
				child.gameObject.DestroyNow();
			}
			bool wasActive = activeInHierarchy;
			foreach (Component c in m_components.ToList())
			{
				if (c is Behaviour b && wasActive)
				{
					b.OnDeactivated();
				}
			}
			foreach (Component c in m_components.ToList())
			{
				c.DestroyComponent();
			}
			transform.DetachFromParent();
			Engine.UnregisterObject(this);
			m_destroyed = true;
		}
	}
}
