// Stand-in for the Unity engine API, written from this project's callers (not the real engine).
using System;

namespace UnityEngine
{
	public enum LogType
	{
		Error,
		Assert,
		Warning,
		Log,
		Exception
	}

	/// <summary>
	/// Messages are kept in EngineHost.Logs and, when EngineHost.EchoLog is set, written to Console.Error.
	/// </summary>
	public static class Debug
	{
		public static void Log(object message) => EngineHost.AddLog(LogType.Log, message?.ToString() ?? "Null");
		public static void LogWarning(object message) => EngineHost.AddLog(LogType.Warning, message?.ToString() ?? "Null");
		public static void LogError(object message) => EngineHost.AddLog(LogType.Error, message?.ToString() ?? "Null");
		public static void LogException(Exception exception) => EngineHost.AddLog(LogType.Exception, exception.ToString());
	}
}
