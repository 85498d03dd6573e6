// Stand-in for UnityEngine.Screen, Input, KeyCode, SystemInfo and QualitySettings (Unity engine): a screen of a fixed size, an input with no device pressed (a test may move an axis or press a key), the host's system figures, the quality settings as set.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace UnityEngine
{
	public static class Screen
	{
		public static int width { get; } = 1024;
		public static int height { get; } = 768;
	}

	public struct Touch
	{
		public int fingerId { get; set; }
		public int tapCount { get; set; }
	}

	/// <summary>The keys that the game reads, with Unity's values.</summary>
	public enum KeyCode
	{
		Escape = 27
	}

	/// <summary>No keyboard, mouse, touch or pad is pressed: the axes are 0 (unless a test moves one), no key or button is down (unless a test presses a key), no touch is on the screen.</summary>
	public static class Input
	{
		/// <summary>The axes that a test moves, as a mouse or pad would (internal).</summary>
		internal static readonly System.Collections.Generic.Dictionary<string, float> s_axes = new System.Collections.Generic.Dictionary<string, float>();

		/// <summary>The key that a test presses (internal): it is down in the frame that runs next, whose end lets it go.</summary>
		internal static KeyCode? s_keyDown;

		public static Vector3 mousePosition
		{
			get { return Vector3.zero; }
		}

		public static Touch[] touches
		{
			get { return new Touch[0]; }
		}

		public static float GetAxis(string axisName)
		{
			float value;
			return s_axes.TryGetValue(axisName, out value) ? value : 0f;
		}

		/// <summary>Whether the key went down in this frame.</summary>
		public static bool GetKeyDown(KeyCode key)
		{
			return s_keyDown == key;
		}

		public static bool GetMouseButton(int button)
		{
			return false;
		}

		public static string[] GetJoystickNames()
		{
			return new string[0];
		}
	}

	/// <summary>The figures of the machine that runs the stand-in; it has no graphics device, as Unity run without graphics.</summary>
	public static class SystemInfo
	{
		/// <summary>The machine's own identifier (/etc/machine-id), else its name.</summary>
		public static string deviceUniqueIdentifier
		{
			get
			{
				const string k_machineId = "/etc/machine-id";
				return File.Exists(k_machineId) ? File.ReadAllText(k_machineId).Trim() : Environment.MachineName;
			}
		}

		public static string deviceModel
		{
			get
			{
				const string k_product = "/sys/class/dmi/id/product_name";
				return File.Exists(k_product) ? File.ReadAllText(k_product).Trim() : Environment.MachineName;
			}
		}

		public static string operatingSystem
		{
			get { return RuntimeInformation.OSDescription; }
		}

		public static string processorType
		{
			get { return RuntimeInformation.ProcessArchitecture.ToString(); }
		}

		public static int processorCount
		{
			get { return Environment.ProcessorCount; }
		}

		public static int systemMemorySize
		{
			get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); }
		}

		public static string graphicsDeviceName
		{
			get { return "Null Device"; }
		}

		public static int graphicsMemorySize
		{
			get { return 0; }
		}

		public static int graphicsShaderLevel
		{
			get { return 0; }
		}
	}

	/// <summary>The project's three quality levels (low, medium, high), the highest at start as on a desktop player.</summary>
	public static class QualitySettings
	{
		const int k_levels = 3;
		static int s_level = k_levels - 1;

		public static int vSyncCount { get; set; } = 1;

		public static int GetQualityLevel()
		{
			return s_level;
		}

		public static void SetQualityLevel(int index)
		{
			s_level = Mathf.Clamp(index, 0, k_levels - 1);
		}
	}
}
