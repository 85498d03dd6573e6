// Stand-in for UnityEngine.Application (Unity engine): the data folder (GAME_DATA_PATH, else a temporary folder), the platform, the network (the server stand-in's connection), the log event.
using System;
using System.IO;

namespace UnityEngine
{
	public enum LogType
	{
		Error = 0,
		Warning = 2,
		Log = 3,
		Exception = 4
	}

	public enum RuntimePlatform
	{
		LinuxPlayer = 13,
		tvOS = 31
	}

	public enum SystemLanguage
	{
		English = 10,
		ChineseSimplified = 40,
		ChineseTraditional = 41
	}

	public enum NetworkReachability
	{
		NotReachable = 0,
		ReachableViaLocalAreaNetwork = 2
	}

	public static class Application
	{
		/// <summary>The device is on a local network while the game's server stand-in is on line (ZalnoviaBackend.Connected), else on none.</summary>
		public static NetworkReachability internetReachability
		{
			get { return ZalnoviaBackend.Connected ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable; }
		}

		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		static string s_persistentDataPath;

		public static event LogCallback logMessageReceived;

		internal static void Write(string message, string stackTrace, LogType type)
		{
			string prefix = type == LogType.Log ? "" : type + ": ";
			Console.WriteLine(prefix + message);
			logMessageReceived?.Invoke(message, stackTrace, type);
		}

		/// <summary>The folder named by GAME_DATA_PATH, else a temporary folder made once a run.</summary>
		public static string persistentDataPath
		{
			get
			{
				if (s_persistentDataPath == null)
				{
					string path = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
					if (string.IsNullOrEmpty(path))
					{
						path = Path.Combine(Path.GetTempPath(), "game-data-" + Guid.NewGuid().ToString("N"));
					}
					Directory.CreateDirectory(path);
					s_persistentDataPath = path;
				}
				return s_persistentDataPath;
			}
		}

		public static bool isPlaying
		{
			get { return true; }
		}

		public static bool isEditor
		{
			get { return false; }
		}

		public static RuntimePlatform platform
		{
			get { return RuntimePlatform.LinuxPlayer; }
		}

		public static SystemLanguage systemLanguage
		{
			get { return SystemLanguage.English; }
		}

		public static string version { get; } = "1.0";
		public static int targetFrameRate { get; set; } = -1;
		public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.BelowNormal;

		public static void OpenURL(string url)
		{
			Debug.Log("OpenURL " + url);
		}

		public static void Quit()
		{
			Debug.Log("Application.Quit");
		}
	}
}
