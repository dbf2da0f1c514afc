// Stand-in for the Unity engine API, written from this project's callers (not the real engine).

namespace UnityEngine
{
	/// <summary>
	/// OpenURL and Quit are recorded in EngineHost (OpenedUrls, QuitRequested).
	/// </summary>
	public static class Application
	{
		public static bool isPlaying => true;
		public static bool isFocused => true;

		public static void OpenURL(string url)
		{
			EngineHost.RecordUrl(url);
			Debug.Log("Application.OpenURL: " + url);
		}

		public static void Quit() => EngineHost.QuitRequested = true;
	}
}
