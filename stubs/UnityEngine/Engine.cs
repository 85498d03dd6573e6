// Stand-in for Unity's player loop (Unity engine). Engine.Step is the one addition to Unity's surface: the host and the tests call it to advance Time and run one frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

// The tests stand for the user at the engine's internal input hooks (GUI.s_press, Input.s_keyDown).
[assembly: InternalsVisibleTo("Game.Tests")]

namespace UnityEngine
{
	public static class Engine
	{
		static readonly List<GameObject> s_objects = new List<GameObject>();
		static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
		internal static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
		internal static readonly List<AsyncOperation> s_operations = new List<AsyncOperation>();
		static readonly List<KeyValuePair<Object, float>> s_pendingDestroys = new List<KeyValuePair<Object, float>>();
		static readonly Dictionary<(Type, string), MethodInfo> s_methods = new Dictionary<(Type, string), MethodInfo>();
		static float s_fixedAccumulator;

		/// <summary>Advances Time by the given real seconds and runs one frame: Start, FixedUpdate and the physics step, Update, coroutines, the animators, LateUpdate, OnGUI, end of frame, then the destroys that fell due; the key pressed for the frame is let go.</summary>
		public static void Step(float deltaTime = 1f / 60f)
		{
			Time.Advance(deltaTime);
			RunStarts();
			s_fixedAccumulator += Time.deltaTime;
			while (s_fixedAccumulator >= Time.fixedDeltaTime && Time.fixedDeltaTime > 0f)
			{
				s_fixedAccumulator -= Time.fixedDeltaTime;
				Time.s_inFixedTimeStep = true;
				Broadcast("FixedUpdate");
				Rigidbody2D.Step(Time.fixedDeltaTime);
				Rigidbody.Step(Time.fixedDeltaTime);
				Time.s_inFixedTimeStep = false;
			}
			Broadcast("Update");
			foreach (AsyncOperation operation in s_operations.ToList())
			{
				if (operation.Update())
				{
					s_operations.Remove(operation);
				}
			}
			RunCoroutines(false);
			Animator.StepAll();
			Broadcast("LateUpdate");
			Broadcast("OnGUI");
			RunCoroutines(true);
			RunDestroys();
			Input.s_keyDown = null;
		}

		static void RunStarts()
		{
			foreach (MonoBehaviour mb in s_behaviours.ToList())
			{
				if (!mb.m_started && mb.m_live && !mb.m_destroyed && mb.m_gameObject.activeInHierarchy)
				{
					mb.m_started = true;
					SendMessage(mb, "Start", null);
				}
			}
		}

		static void Broadcast(string message)
		{
			foreach (MonoBehaviour mb in s_behaviours.ToList())
			{
				if (mb.m_started && mb.m_live && !mb.m_destroyed && FindMethod(mb.GetType(), message) != null)
				{
					SendMessage(mb, message, null);
				}
			}
		}

		static void RunCoroutines(bool endOfFrame)
		{
			foreach (Coroutine coroutine in s_coroutines.ToList())
			{
				if (coroutine.IsReady(endOfFrame))
				{
					coroutine.Advance();
				}
			}
		}

		internal static void ScheduleDestroy(Object obj, float delay)
		{
			s_pendingDestroys.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
		}

		static void RunDestroys()
		{
			foreach (KeyValuePair<Object, float> pending in s_pendingDestroys.ToList())
			{
				if (pending.Value <= Time.time)
				{
					s_pendingDestroys.Remove(pending);
					if (pending.Key)
					{
						pending.Key.DestroyNow();
					}
				}
			}
		}

		#region Registries

		internal static void RegisterObject(GameObject go)
		{
			if (!s_objects.Contains(go))
			{
				s_objects.Add(go);
			}
		}

		internal static void UnregisterObject(GameObject go)
		{
			s_objects.Remove(go);
		}

		internal static void Register(MonoBehaviour mb)
		{
			s_behaviours.Add(mb);
		}

		internal static void Unregister(MonoBehaviour mb)
		{
			s_behaviours.Remove(mb);
		}

		/// <summary>The live objects of the scene that have no parent.</summary>
		internal static IEnumerable<GameObject> Roots()
		{
			return s_objects.Where(g => !g.m_destroyed && !g.m_inert && g.transform.parent == null).ToList();
		}

		internal static IEnumerable<Object> FindObjects(Type type, bool includeInactive)
		{
			foreach (GameObject go in s_objects.ToList())
			{
				if (go.m_destroyed || go.m_inert || (!includeInactive && !go.activeInHierarchy))
				{
					continue;
				}
				if (type.IsInstanceOfType(go))
				{
					yield return go;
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

		/// <summary>Unloads the scene: every live object not marked DontDestroyOnLoad is destroyed.</summary>
		internal static void UnloadScene()
		{
			foreach (GameObject go in Roots())
			{
				if (!go.m_dontDestroyOnLoad)
				{
					go.DestroyNow();
				}
			}
		}

		#endregion

		#region Messages

		internal static MethodInfo FindMethod(Type type, string name)
		{
			if (s_methods.TryGetValue((type, name), out MethodInfo found))
			{
				return found;
			}
			for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.Where(m => m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethod)
					.OrderBy(m => m.GetParameters().Length)
					.FirstOrDefault();
				if (found != null)
				{
					break;
				}
			}
			s_methods[(type, name)] = found;
			return found;
		}

		/// <summary>Calls the named method of the script, if it has one, as Unity sends a message; an exception is logged, as Unity does.</summary>
		internal static bool SendMessage(MonoBehaviour mb, string name, object value)
		{
			MethodInfo method = FindMethod(mb.GetType(), name);
			if (method == null)
			{
				return false;
			}
			ParameterInfo[] parameters = method.GetParameters();
			object[] args = parameters.Length == 0 ? null : new[] { value };
			try
			{
				object result = method.Invoke(mb, args);
				if (result is IEnumerator routine && method.ReturnType == typeof(IEnumerator) && (name == "Start" || name == "OnEnable" || name == "Awake" || name.StartsWith("On")))
				{
					mb.StartCoroutine(routine);
				}
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e);
			}
			return true;
		}

		internal static object CallMethod(MonoBehaviour mb, string name, object value)
		{
			MethodInfo method = FindMethod(mb.GetType(), name);
			if (method == null)
			{
				return null;
			}
			return method.Invoke(mb, method.GetParameters().Length == 0 ? null : new[] { value });
		}

		#endregion
	}
}
