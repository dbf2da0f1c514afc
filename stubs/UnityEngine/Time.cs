// Stand-in for the Unity engine API, written from this project's callers (not the real engine).

namespace UnityEngine
{
	/// <summary>
	/// Frame timing, advanced by EngineHost.Tick.
	/// </summary>
	public static class Time
	{
		public static float deltaTime { get; internal set; }
		public static float time { get; internal set; }
		public static int frameCount { get; internal set; }
	}
}
