using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using UnityEngine;

/// <summary>
/// Keeps the current save of type T: on the device, as a JSON file under Application.persistentDataPath named after
/// the save, and on the game's server. The file holds the save and the revision of the server's copy that it was
/// last synced with. When the server holds a newer revision than that, saving to the server brings a conflict, kept
/// until ResolveConflict takes the local or the server's save.
/// </summary>
public class ZalnoviaSaveManager<T> where T : ZalnoviaSave, new()
{
	public enum ConflictResolution
	{
		TakeLocal,
		TakeServer
	}

	const string k_serverEndPoint = "api/user/save";
	const int k_serverRetries = 3;

	static ZalnoviaSaveManager<T> s_instance;

	static readonly JsonSerializerSettings s_settings = new JsonSerializerSettings
	{
		ContractResolver = new SerializedFieldsResolver(),
		ObjectCreationHandling = ObjectCreationHandling.Replace
	};

	T m_current;
	string m_name;
	int m_revision;
	Task m_pendingWrite = Task.CompletedTask;
	T m_serverSave;
	int m_serverRevision;
	bool m_serverSavePending;

	/// <summary>
	/// Makes the manager that keeps the saves of type T.
	/// </summary>
	public static void Create<TManager>() where TManager : ZalnoviaSaveManager<T>, new()
	{
		s_instance = new TManager();
	}

	public static T Current
	{
		get { return s_instance.m_current; }
	}

	public static bool HasSave(string name)
	{
		s_instance.m_pendingWrite.Wait();
		return File.Exists(BuildPath(name));
	}

	/// <summary>
	/// Makes the save in the named file current; false (and the current save kept) when it cannot be read.
	/// </summary>
	public static bool LoadlLocal(string name)
	{
		ZalnoviaSaveManager<T> manager = s_instance;
		manager.m_pendingWrite.Wait();
		try
		{
			JObject file = JObject.Parse(File.ReadAllText(BuildPath(name)));
			T save = file["save"].ToObject<T>(JsonSerializer.Create(s_settings));
			if (save == null)
			{
				throw new InvalidDataException("no save");
			}
			manager.m_current = save;
			manager.m_revision = (int)file["revision"];
			manager.m_name = name;
			return true;
		}
		catch (Exception e)
		{
			ZalnoviaCore.LogError("ZalnoviaSaveManager: save '" + name + "' could not be loaded: " + e.Message);
			return false;
		}
	}

	/// <summary>
	/// Makes a new save current under the name and writes it.
	/// </summary>
	public static void ResetLocal(string name)
	{
		ZalnoviaSaveManager<T> manager = s_instance;
		manager.m_current = new T();
		manager.m_name = name;
		manager.m_revision = 0;
		SaveLocal();
	}

	public static void SaveLocal()
	{
		ZalnoviaSaveManager<T> manager = s_instance;
		string path = BuildPath(manager.m_name);
		string text = manager.Serialize();
		manager.m_pendingWrite.Wait();
		File.WriteAllText(path, text);
	}

	/// <summary>
	/// Takes the save as it is now and writes it in the background; the writes keep their order, and the manager's
	/// next read or write waits for them.
	/// </summary>
	public static void SaveLocalAsync()
	{
		ZalnoviaSaveManager<T> manager = s_instance;
		string path = BuildPath(manager.m_name);
		string text = manager.Serialize();
		manager.m_pendingWrite = manager.m_pendingWrite.ContinueWith(previous => File.WriteAllText(path, text));
	}

	/// <summary>
	/// Sends the current save to the server with the revision it was last synced with. The server answers the new
	/// revision, or a conflict with its own save and revision. Signed out, the save waits for SavePendingServer.
	/// </summary>
	public static void SaveServer()
	{
		ZalnoviaSaveManager<T> manager = s_instance;
		manager.m_serverSavePending = !ZalnoviaSingleton<ZalnoviaBackend>.Get.IsLoggedIn;
		if (manager.m_serverSavePending)
		{
			return;
		}
		Dictionary<string, object> payload = new Dictionary<string, object>
		{
			{ "name", manager.m_name },
			{ "revision", manager.m_revision },
			{ "save", JsonConvert.SerializeObject(manager.m_current, s_settings) }
		};
		ZalnoviaSingleton<ZalnoviaBackend>.Get.Execute(k_serverEndPoint, payload, manager.OnServerSaved, manager.OnServerSaveFailed, k_serverRetries);
	}

	/// <summary>
	/// Sends the save that SaveServer kept back while signed out; called once signed in.
	/// </summary>
	public static void SavePendingServer()
	{
		if (s_instance.m_serverSavePending)
		{
			SaveServer();
		}
	}

	/// <summary>
	/// Ends a conflict: TakeServer makes the server's save current and writes it; TakeLocal sends the local save to
	/// the server over the server's revision.
	/// </summary>
	public static void ResolveConflict(ConflictResolution resolution)
	{
		ZalnoviaSaveManager<T> manager = s_instance;
		if (manager.m_serverSave == null)
		{
			ZalnoviaCore.LogWarning("ZalnoviaSaveManager: no conflict to resolve");
			return;
		}
		manager.m_revision = manager.m_serverRevision;
		if (resolution == ConflictResolution.TakeServer)
		{
			manager.m_current = manager.m_serverSave;
		}
		manager.m_serverSave = null;
		SaveLocal();
		if (resolution == ConflictResolution.TakeLocal)
		{
			SaveServer();
		}
	}

	void OnServerSaved(IDictionary<string, object> response)
	{
		ResponseHelper answer = new ResponseHelper(response);
		if (answer.ContainsKey("conflict"))
		{
			ResponseHelper conflict = new ResponseHelper(answer.GetDictionary("conflict"));
			m_serverSave = JsonConvert.DeserializeObject<T>(conflict.GetString("save"), s_settings);
			m_serverRevision = conflict.GetInt("revision");
			ZalnoviaCore.LogWarning("ZalnoviaSaveManager: the server holds another save (revision " + m_serverRevision + ")");
			OnConflict(m_current, m_serverSave);
			return;
		}
		m_revision = answer.GetInt("revision", m_revision);
		SaveLocal();
	}

	/// <summary>
	/// Called when the server answers a save with its own: the local and the server's save, kept until ResolveConflict.
	/// </summary>
	protected virtual void OnConflict(T local, T server)
	{
	}

	void OnServerSaveFailed(int status, string message)
	{
		ZalnoviaCore.LogWarning("ZalnoviaSaveManager: save not sent to the server (" + status + "): " + message);
	}

	string Serialize()
	{
		JObject file = new JObject
		{
			{ "revision", m_revision },
			{ "save", JObject.FromObject(m_current, JsonSerializer.Create(s_settings)) }
		};
		return file.ToString(Formatting.None);
	}

	static string BuildPath(string name)
	{
		return Path.Combine(Application.persistentDataPath, name + ".json");
	}

	/// <summary>
	/// Serializes the fields that Unity would: public ones and those marked [SerializeField], not [NonSerialized],
	/// of the type and its bases; no properties.
	/// </summary>
	class SerializedFieldsResolver : DefaultContractResolver
	{
		protected override List<MemberInfo> GetSerializableMembers(Type objectType)
		{
			List<MemberInfo> members = new List<MemberInfo>();
			for (Type type = objectType; type != null && type != typeof(object); type = type.BaseType)
			{
				members.AddRange(type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.Where(f => (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !f.IsDefined(typeof(NonSerializedAttribute), false)));
			}
			return members;
		}

		protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
		{
			JsonProperty property = base.CreateProperty(member, memberSerialization);
			property.Readable = true;
			property.Writable = true;
			return property;
		}
	}
}
