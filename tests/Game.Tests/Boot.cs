using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// Starts the real game as a launch does and as the host does it: the boot object built from its data
/// (Resources/Game) and frames stepped until the boot queue has routed BOOT_GameStarted.
/// </summary>
public static class Boot
{
	private const string k_bootObject = "Game";
	private const int k_frameLimit = 600;

	/// <summary>
	/// A first launch on a new install: the files that the game keeps on the device are gone.
	/// </summary>
	public static Game Start(params string[] commandLine)
	{
		return Launch(true, commandLine);
	}

	/// <summary>
	/// A later launch on the same device: the save and prefs of the run before are read back.
	/// </summary>
	public static Game Restart(params string[] commandLine)
	{
		return Launch(false, commandLine);
	}

	/// <summary>
	/// A launch is a new process: the objects of the run before end, the router starts without its events and
	/// subscriptions (a persistent event lasts for one run; subscribe after the start), the ad services' events without
	/// their listeners, and input let through. The command line is the
	/// process's, where ZalnoviaCore reads it, for the time of the boot.
	/// </summary>
	private static Game Launch(bool newInstall, string[] commandLine)
	{
		foreach (GameObject go in UnityEngine.Object.FindObjectsOfType<GameObject>())
		{
			UnityEngine.Object.DestroyImmediate(go);
		}
		typeof(EventRouter).GetField("s_global", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		foreach (FieldInfo listeners in typeof(ZalnoviaAds).GetFields(BindingFlags.NonPublic | BindingFlags.Static).Concat(typeof(FuseSDK).GetFields(BindingFlags.NonPublic | BindingFlags.Static)))
		{
			listeners.SetValue(null, null);
		}
		GestureController.EnableInput(true);
		if (newInstall)
		{
			PlayerPrefs.DeleteAll();
			DirectoryInfo data = new DirectoryInfo(Application.persistentDataPath);
			foreach (FileSystemInfo entry in data.GetFileSystemInfos())
			{
				if (entry is DirectoryInfo folder)
				{
					folder.Delete(true);
				}
				else
				{
					entry.Delete();
				}
			}
		}

		FieldInfo processArgs = typeof(Environment).GetField("s_commandLineArgs", BindingFlags.NonPublic | BindingFlags.Static);
		string[] args = Environment.GetCommandLineArgs();
		processArgs.SetValue(null, new[] { args[0] }.Concat(commandLine).ToArray());
		try
		{
			bool started = false;
			EventRouter.Global.Subscribe(BootCodes.BOOT_GameStarted, () => started = true);
			UnityEngine.Object.Instantiate(Resources.Load<GameObject>(k_bootObject));
			for (int i = 0; i < k_frameLimit && !started; ++i)
			{
				Engine.Step(1.0f / 30.0f);
			}
			Assert.True(started, "The boot queue did not reach BOOT_GameStarted");
		}
		finally
		{
			processArgs.SetValue(null, args);
		}
		return ZalnoviaSingleton<Game>.Get;
	}
}
