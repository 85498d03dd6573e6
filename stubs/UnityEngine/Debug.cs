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

		public static void LogWarning(object message)
		{
			Application.Write(message?.ToString() ?? "Null", "", LogType.Warning);
		}

		public static void LogError(object message)
		{
			Application.Write(message?.ToString() ?? "Null", Environment.StackTrace, LogType.Error);
		}

		public static void LogException(Exception exception)
		{
			Application.Write(exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "", LogType.Exception);
		}
	}
}
