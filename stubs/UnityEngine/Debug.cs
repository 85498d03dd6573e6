// Stand-in for UnityEngine.Debug (Unity engine): the log goes to the console and to Application.logMessageReceived.
using System;

namespace UnityEngine
{
	public static class Debug
	{
		public static bool isDebugBuild
		{
			get { return true; }
		}

		public static void Log(object message)
		{
			Application.Write(message?.ToString() ?? "Null", "", LogType.Log);
		}

		public static void Log(object message, Object context)
		{
			Log(message);
		}

		public static void LogFormat(string format, params object[] args)
		{
			Log(string.Format(format, args));
		}

		public static void LogWarning(object message)
		{
			Application.Write(message?.ToString() ?? "Null", "", LogType.Warning);
		}

		public static void LogWarning(object message, Object context)
		{
			LogWarning(message);
		}

		public static void LogWarningFormat(string format, params object[] args)
		{
			LogWarning(string.Format(format, args));
		}

		public static void LogError(object message)
		{
			Application.Write(message?.ToString() ?? "Null", Environment.StackTrace, LogType.Error);
		}

		public static void LogError(object message, Object context)
		{
			LogError(message);
		}

		public static void LogErrorFormat(string format, params object[] args)
		{
			LogError(string.Format(format, args));
		}

		public static void LogException(Exception exception)
		{
			Application.Write(exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "", LogType.Exception);
		}

		public static void LogException(Exception exception, Object context)
		{
			LogException(exception);
		}

		public static void Assert(bool condition)
		{
			if (!condition)
			{
				Application.Write("Assertion failed", Environment.StackTrace, LogType.Assert);
			}
		}

		public static void Assert(bool condition, object message)
		{
			if (!condition)
			{
				Application.Write("Assertion failed: " + message, Environment.StackTrace, LogType.Assert);
			}
		}

		public static void DrawLine(Vector3 start, Vector3 end)
		{
		}

		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0f)
		{
		}

		public static void DrawRay(Vector3 start, Vector3 dir)
		{
		}

		public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration = 0f)
		{
		}

		public static void Break()
		{
		}
	}
}
