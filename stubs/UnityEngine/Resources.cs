// Stand-in for UnityEngine.Resources and TextAsset (Unity engine): prefabs and data from the plain data files embedded under Resources/, blank placeholders for art.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		readonly byte[] m_bytes;

		internal TextAsset(byte[] bytes)
		{
			m_bytes = bytes;
		}

		public string text
		{
			get { return Encoding.UTF8.GetString(m_bytes); }
		}

		public byte[] bytes
		{
			get { return m_bytes; }
		}

		public override string ToString()
		{
			return text;
		}
	}

	public class ResourceRequest : AsyncOperation
	{
		readonly string m_path;
		readonly Type m_type;
		Object m_asset;
		bool m_loaded;

		internal ResourceRequest(string path, Type type)
		{
			m_path = path;
			m_type = type;
		}

		public Object asset
		{
			get
			{
				if (!m_loaded)
				{
					m_loaded = true;
					m_asset = Resources.Load(m_path, m_type);
				}
				return m_asset;
			}
		}

		protected override void Complete()
		{
			_ = asset;
		}
	}

	public static class Resources
	{
		const string k_prefix = "Resources/";
		static readonly Dictionary<string, Object> s_loaded = new Dictionary<string, Object>();
		static Dictionary<string, (Assembly, string)> s_index;
		static int s_indexedAssemblies;

		public static Object Load(string path)
		{
			return Load(path, typeof(Object));
		}

		public static T Load<T>(string path) where T : Object
		{
			return Load(path, typeof(T)) as T;
		}

		public static Object Load(string path, Type systemTypeInstance)
		{
			if (string.IsNullOrEmpty(path))
			{
				return null;
			}
			Type type = systemTypeInstance ?? typeof(Object);
			Object asset = LoadData(path, type);
			if (asset is GameObject go && type != typeof(GameObject) && typeof(Component).IsAssignableFrom(type))
			{
				return go.GetComponent(type);
			}
			if (asset != null && type.IsInstanceOfType(asset))
			{
				return asset;
			}
			// A missing art type, such as a texture or sprite, gives a blank object named after
			// the file, kept once per type and path, where Unity's Load gives null for a path it
			// cannot find.
			if (asset == null && IsArt(type))
			{
				string key = type.FullName + ":" + path;
				if (!s_loaded.TryGetValue(key, out asset))
				{
					asset = (Object)Activator.CreateInstance(type, true);
					asset.name = Path.GetFileName(path);
					s_loaded[key] = asset;
				}
				return asset;
			}
			return null;
		}

		/// <summary>Art that the stand-in makes blank: anything that is no prefab, script, data or text.</summary>
		static bool IsArt(Type type)
		{
			return !type.IsAbstract && type != typeof(Object) && type != typeof(GameObject) && type != typeof(TextAsset)
				&& !typeof(Component).IsAssignableFrom(type) && !typeof(ScriptableObject).IsAssignableFrom(type);
		}

		public static ResourceRequest LoadAsync(string path)
		{
			return new ResourceRequest(path, typeof(Object));
		}

		public static ResourceRequest LoadAsync<T>(string path) where T : Object
		{
			return new ResourceRequest(path, typeof(T));
		}

		/// <summary>
		/// Does nothing in this stub; Unity frees the asset's memory.
		/// </summary>
		public static void UnloadAsset(Object assetToUnload)
		{
		}

		/// <summary>
		/// Frees nothing and gives a new operation, where Unity unloads the assets that nothing
		/// refers to.
		/// </summary>
		public static AsyncOperation UnloadUnusedAssets()
		{
			return new AsyncOperation();
		}

		static Object LoadData(string path, Type type)
		{
			if (s_loaded.TryGetValue(path, out Object loaded))
			{
				return loaded;
			}
			Index();
			string json = Read(path, ".json");
			Object asset = null;
			if (json != null && type != typeof(TextAsset))
			{
				asset = DataLoader.Load(json, Path.GetFileName(path));
			}
			else
			{
				foreach (string extension in new[] { ".txt", ".json", ".csv", ".bytes", ".xml" })
				{
					byte[] bytes = ReadBytes(path, extension);
					if (bytes != null)
					{
						asset = new TextAsset(bytes) { name = Path.GetFileName(path) };
						break;
					}
				}
				if (asset == null)
				{
					return null;
				}
				s_loaded[path + ":text"] = asset;
				return asset;
			}
			s_loaded[path] = asset;
			return asset;
		}

		static void Index()
		{
			Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
			if (s_index != null && assemblies.Length == s_indexedAssemblies)
			{
				return;
			}
			s_indexedAssemblies = assemblies.Length;
			s_index = new Dictionary<string, (Assembly, string)>(StringComparer.OrdinalIgnoreCase);
			foreach (Assembly assembly in assemblies)
			{
				if (assembly.IsDynamic)
				{
					continue;
				}
				foreach (string name in assembly.GetManifestResourceNames())
				{
					if (name.StartsWith(k_prefix))
					{
						s_index[name.Replace('\\', '/')] = (assembly, name);
					}
				}
			}
		}

		static byte[] ReadBytes(string path, string extension)
		{
			if (!s_index.TryGetValue(k_prefix + path + extension, out (Assembly assembly, string name) entry))
			{
				return null;
			}
			using (Stream stream = entry.assembly.GetManifestResourceStream(entry.name))
			using (MemoryStream memory = new MemoryStream())
			{
				stream.CopyTo(memory);
				return memory.ToArray();
			}
		}

		static string Read(string path, string extension)
		{
			byte[] bytes = ReadBytes(path, extension);
			return bytes == null ? null : Encoding.UTF8.GetString(bytes);
		}
	}
}
