// Stand-in for Unity's serializer as Instantiate uses it (Unity engine): copies an object and its children, with the serialized fields, and re-points references inside the copy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	internal static class Cloner
	{
		static readonly Dictionary<Type, FieldInfo[]> s_fields = new Dictionary<Type, FieldInfo[]>();
		static readonly HashSet<Type> s_core = new HashSet<Type> { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(Transform), typeof(GameObject), typeof(ScriptableObject) };

		internal static Object Clone(Object original, Transform parent, Vector3? position, Quaternion? rotation, bool worldSpace, bool awaken = true)
		{
			if (original == null)
			{
				throw new ArgumentException("The Object you want to instantiate is null.");
			}
			GameObject source = original as GameObject ?? (original as Component)?.gameObject;
			if (source == null)
			{
				return CloneAsset(original);
			}
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			GameObject copy = CopyHierarchy(source, map);
			foreach (KeyValuePair<Object, Object> pair in map.ToList())
			{
				if (pair.Key is Component && !(pair.Key is Transform))
				{
					CopyFields(pair.Key, pair.Value, map);
				}
			}
			copy.name = source.name + "(Clone)";
			if (parent != null)
			{
				copy.transform.SetParent(parent, worldSpace && !position.HasValue);
			}
			if (position.HasValue)
			{
				copy.transform.position = position.Value;
				copy.transform.rotation = rotation.Value;
			}
			if (awaken && (parent == null || !parent.gameObject.m_inert))
			{
				copy.Awaken();
			}
			return map[original];
		}

		static GameObject CopyHierarchy(GameObject source, Dictionary<Object, Object> map)
		{
			GameObject copy = new GameObject(source.name, true);
			map[source] = copy;
			copy.m_activeSelf = source.m_activeSelf;
			copy.layer = source.layer;
			copy.tag = source.tag;
			copy.hideFlags = source.hideFlags;
			Transform sourceTransform = source.transform;
			if (sourceTransform is RectTransform)
			{
				copy.ReplaceTransform(new RectTransform());
				CopyFields(sourceTransform, copy.transform, map);
			}
			copy.transform.localPosition = sourceTransform.localPosition;
			copy.transform.localRotation = sourceTransform.localRotation;
			copy.transform.localScale = sourceTransform.localScale;
			map[sourceTransform] = copy.transform;
			foreach (Component component in source.m_components)
			{
				if (component is Transform || component.m_destroyed)
				{
					continue;
				}
				Component c = (Component)Activator.CreateInstance(component.GetType(), true);
				c.m_gameObject = copy;
				c.name = copy.name;
				copy.m_components.Add(c);
				if (component is Behaviour b)
				{
					((Behaviour)c).SetEnabledQuietly(b.enabled);
				}
				map[component] = c;
			}
			foreach (Transform child in sourceTransform.m_children)
			{
				GameObject childCopy = CopyHierarchy(child.gameObject, map);
				childCopy.transform.SetParentQuietly(copy.transform);
			}
			return copy;
		}

		static Object CloneAsset(Object original)
		{
			Object copy;
			if (original is Material material)
			{
				copy = new Material(material);
			}
			else
			{
				copy = (Object)Activator.CreateInstance(original.GetType(), true);
				CopyFields(original, copy, new Dictionary<Object, Object>());
			}
			copy.name = original.name + "(Clone)";
			return copy;
		}

		/// <summary>Whether Unity's serializer keeps this field: engine components keep all their state but their run-time marks; scripts keep public and [SerializeField] fields of a serializable type.</summary>
		internal static bool IsSerialized(FieldInfo field)
		{
			if (field.IsStatic || field.IsInitOnly || field.IsLiteral || typeof(Delegate).IsAssignableFrom(field.FieldType))
			{
				return false;
			}
			if (field.IsNotSerialized)
			{
				return false;
			}
			if (field.DeclaringType.Assembly == typeof(Object).Assembly)
			{
				return true;
			}
			return (field.IsPublic || field.IsDefined(typeof(SerializeField), true)) && IsSerializableType(field.FieldType);
		}

		static bool IsSerializableType(Type type)
		{
			// Unity's serializer skips jagged arrays and lists of lists. This recursion accepts
			// nesting at any depth, so the stub copies such fields where Unity would leave them
			// out.
			if (type.IsArray)
			{
				return IsSerializableType(type.GetElementType());
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				return IsSerializableType(type.GetGenericArguments()[0]);
			}
			return type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type)
				|| type.Assembly == typeof(Object).Assembly || (type.IsSerializable && !type.IsGenericType && !type.IsAbstract && type.Assembly != typeof(object).Assembly);
		}

		internal static FieldInfo[] SerializedFields(Type type)
		{
			if (s_fields.TryGetValue(type, out FieldInfo[] fields))
			{
				return fields;
			}
			List<FieldInfo> found = new List<FieldInfo>();
			for (Type t = type; t != null && !s_core.Contains(t) && t != typeof(object); t = t.BaseType)
			{
				found.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).Where(IsSerialized));
			}
			fields = found.ToArray();
			s_fields[type] = fields;
			return fields;
		}

		internal static void CopyFields(object source, object target, Dictionary<Object, Object> map)
		{
			foreach (FieldInfo field in SerializedFields(source.GetType()))
			{
				field.SetValue(target, CopyValue(field.GetValue(source), map, 0));
			}
		}

		static object CopyValue(object value, Dictionary<Object, Object> map, int depth)
		{
			switch (value)
			{
				// Unity's serializer has no null for a field of a serializable user class, so a
				// clone there gets a new instance. This stub leaves such a field null.
				case null:
					return null;
				case Object obj:
					return map.TryGetValue(obj, out Object mapped) ? mapped : obj;
				case string _:
					return value;
				case Array array:
					Array copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
					for (int i = 0; i < array.Length; ++i)
					{
						copy.SetValue(CopyValue(array.GetValue(i), map, depth + 1), i);
					}
					return copy;
			}
			Type type = value.GetType();
			if (type.IsPrimitive || type.IsEnum || depth > 10)
			{
				return value;
			}
			if (value is IList list && type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList copy = (IList)Activator.CreateInstance(type);
				foreach (object item in list)
				{
					copy.Add(CopyValue(item, map, depth + 1));
				}
				return copy;
			}
			if (type.Assembly == typeof(Object).Assembly && type.IsValueType)
			{
				return value;
			}
			if (!type.IsSerializable && type.Assembly != typeof(Object).Assembly)
			{
				return type.IsValueType ? value : null;
			}
			object clone = type.IsValueType ? Activator.CreateInstance(type) : CreateInstance(type);
			if (clone == null)
			{
				return value;
			}
			foreach (FieldInfo field in SerializedFields(type))
			{
				field.SetValue(clone, CopyValue(field.GetValue(value), map, depth + 1));
			}
			return clone;
		}

		internal static object CreateInstance(Type type)
		{
			try
			{
				return Activator.CreateInstance(type, true);
			}
			catch (MissingMethodException)
			{
				return System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
			}
		}
	}
}
