// Stand-in for UnityEngine.Object (Unity engine): names, destruction, the null test of a destroyed object, Instantiate as a copy, the finds.
using System;
using System.Linq;

namespace UnityEngine
{
	[Flags]
	public enum HideFlags
	{
		None = 0,
		HideInHierarchy = 1,
		DontSave = 52,
		HideAndDontSave = 61
	}

	public class Object
	{
		static int s_nextInstanceId = 1;

		readonly int m_instanceId = s_nextInstanceId++;
		internal bool m_destroyed;

		string m_name = "";

		/// <summary>A component's name is its game object's name, as in Unity.</summary>
		public string name
		{
			get { return this is Component c && c.m_gameObject != null ? c.m_gameObject.name : m_name; }
			set
			{
				if (this is Component c && c.m_gameObject != null)
				{
					c.m_gameObject.name = value;
				}
				else
				{
					m_name = value;
				}
			}
		}
		public HideFlags hideFlags { get; set; }

		public override string ToString()
		{
			return name + " (" + GetType().FullName + ")";
		}

		public override bool Equals(object other)
		{
			return other is Object o ? this == o : (other == null && this == null);
		}

		public override int GetHashCode()
		{
			return m_instanceId;
		}

		static bool IsNull(Object o)
		{
			return (object)o == null || o.m_destroyed;
		}

		public static bool operator ==(Object x, Object y)
		{
			if ((object)y == null)
			{
				return IsNull(x);
			}
			if ((object)x == null)
			{
				return y.m_destroyed;
			}
			return ReferenceEquals(x, y);
		}

		public static bool operator !=(Object x, Object y)
		{
			return !(x == y);
		}

		public static implicit operator bool(Object exists)
		{
			return !IsNull(exists);
		}

		#region Destruction

		public static void Destroy(Object obj)
		{
			Destroy(obj, 0f);
		}

		public static void Destroy(Object obj, float t)
		{
			if (IsNull(obj))
			{
				return;
			}
			Engine.ScheduleDestroy(obj, t);
		}

		public static void DestroyImmediate(Object obj)
		{
			DestroyImmediate(obj, false);
		}

		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
		{
			if (IsNull(obj))
			{
				return;
			}
			// The allowDestroyingAssets argument is ignored in this stub, which destroys any live
			// object; Unity refuses, with an error, to destroy an asset unless it is true.
			obj.DestroyNow();
		}

		/// <summary>Destroys the object at once: a game object with its children and components, a component alone.</summary>
		internal virtual void DestroyNow()
		{
			m_destroyed = true;
		}

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			if (go != null)
			{
				// This stub marks the root of the object's hierarchy, even for a child. Unity
				// applies DontDestroyOnLoad only to a root game object or a component on one, and
				// warns for any other.
				go.transform.root.gameObject.m_dontDestroyOnLoad = true;
			}
		}

		#endregion

		#region Instantiate

		public static Object Instantiate(Object original, Transform parent)
		{
			return Cloner.Clone(original, parent, null, null, false);
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)Cloner.Clone(original, null, null, null, false);
		}

		public static T Instantiate<T>(T original, Transform parent) where T : Object
		{
			return (T)Cloner.Clone(original, parent, null, null, false);
		}

		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
		{
			return (T)Cloner.Clone(original, parent, null, null, worldPositionStays);
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
		{
			return (T)Cloner.Clone(original, null, position, rotation, true);
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
		{
			return (T)Cloner.Clone(original, parent, position, rotation, true);
		}

		#endregion

		#region Find

		public static T FindObjectOfType<T>() where T : Object
		{
			return (T)FindObjectOfType(typeof(T));
		}

		public static Object FindObjectOfType(Type type)
		{
			return Engine.FindObjects(type, false).FirstOrDefault();
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			return Engine.FindObjects(typeof(T), false).Cast<T>().ToArray();
		}

		#endregion
	}
}
