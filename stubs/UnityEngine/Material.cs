// Stand-in for UnityEngine.Material and Shader (Unity engine): the properties, keywords and shader globals that the code sets, read back as set; nothing is rendered.
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Shader : Object
	{
		static readonly Dictionary<string, int> s_ids = new Dictionary<string, int>();
		static readonly Dictionary<string, Shader> s_shaders = new Dictionary<string, Shader>();
		internal static readonly Dictionary<int, object> s_globals = new Dictionary<int, object>();
		internal static readonly HashSet<string> s_keywords = new HashSet<string>();

		public static int PropertyToID(string name)
		{
			if (!s_ids.TryGetValue(name, out int id))
			{
				id = s_ids.Count + 1;
				s_ids[name] = id;
			}
			return id;
		}

		/// <summary>The shader of that name (a blank one: shaders are art).</summary>
		public static Shader Find(string name)
		{
			// Unity returns null for a name that no shader has, but this stub makes and caches a
			// blank shader for any name, so a lookup never fails.
			if (!s_shaders.TryGetValue(name, out Shader shader))
			{
				shader = new Shader { name = name };
				s_shaders[name] = shader;
			}
			return shader;
		}

		public static void SetGlobalTexture(string name, Texture value)
		{
			s_globals[PropertyToID(name)] = value;
		}

		public static Texture GetGlobalTexture(string name)
		{
			return s_globals.TryGetValue(PropertyToID(name), out object value) ? value as Texture : null;
		}

		public static void SetGlobalFloat(string name, float value)
		{
			s_globals[PropertyToID(name)] = value;
		}

		public static float GetGlobalFloat(string name)
		{
			return s_globals.TryGetValue(PropertyToID(name), out object value) && value is float f ? f : 0f;
		}

		public static void EnableKeyword(string keyword)
		{
			s_keywords.Add(keyword);
		}

		public static void DisableKeyword(string keyword)
		{
			s_keywords.Remove(keyword);
		}
	}

	public class Material : Object
	{
		readonly Dictionary<int, object> m_properties = new Dictionary<int, object>();
		readonly HashSet<string> m_keywords = new HashSet<string>();

		Material()
		{
		}

		public Material(Shader shader)
		{
			this.shader = shader;
		}

		public Material(Material source)
		{
			shader = source.shader;
			name = source.name;
			foreach (KeyValuePair<int, object> property in source.m_properties)
			{
				m_properties[property.Key] = property.Value;
			}
			m_keywords.UnionWith(source.m_keywords);
		}

		public Shader shader { get; }

		public Texture mainTexture
		{
			get { return Get<Texture>(Shader.PropertyToID("_MainTex")); }
			set { m_properties[Shader.PropertyToID("_MainTex")] = value; }
		}

		/// <summary>A property counts as present once it has been set.</summary>
		public bool HasProperty(string name)
		{
			// Unity answers from the shader's declared properties, so a property the shader has
			// counts even before it is set; here only the set ones count.
			return m_properties.ContainsKey(Shader.PropertyToID(name));
		}

		T Get<T>(int id)
		{
			return m_properties.TryGetValue(id, out object value) && value is T t ? t : default(T);
		}

		public void SetFloat(string name, float value)
		{
			m_properties[Shader.PropertyToID(name)] = value;
		}

		public float GetFloat(string name)
		{
			return Get<float>(Shader.PropertyToID(name));
		}

		public void SetColor(string name, Color value)
		{
			m_properties[Shader.PropertyToID(name)] = value;
		}

		public Color GetColor(string name)
		{
			return Get<Color>(Shader.PropertyToID(name));
		}

		public void SetVector(int nameID, Vector4 value)
		{
			m_properties[nameID] = value;
		}

		public Vector4 GetVector(string name)
		{
			return Get<Vector4>(Shader.PropertyToID(name));
		}

		public void SetMatrix(int nameID, Matrix4x4 value)
		{
			m_properties[nameID] = value;
		}

		public Matrix4x4 GetMatrix(string name)
		{
			return Get<Matrix4x4>(Shader.PropertyToID(name));
		}

		public void EnableKeyword(string keyword)
		{
			m_keywords.Add(keyword);
		}

		public void DisableKeyword(string keyword)
		{
			m_keywords.Remove(keyword);
		}

		public bool IsKeywordEnabled(string keyword)
		{
			return m_keywords.Contains(keyword);
		}
	}
}
