// Stand-in for the Unity engine API, written from this project's callers (not the real engine).

namespace UnityEngine
{
	public struct DisplayInfo
	{
		public int width;
		public int height;
		public string name;
	}

	/// <summary>
	/// The window size; a host changes it through SetResolution.
	/// </summary>
	public static class Screen
	{
		public static int width { get; private set; } = 1280;
		public static int height { get; private set; } = 720;
		public static bool fullScreen { get; set; }
		public static DisplayInfo mainWindowDisplayInfo { get; } = new DisplayInfo { width = 1920, height = 1080, name = "Display 1" };

		public static void SetResolution(int width, int height, bool fullscreen)
		{
			Screen.width = width;
			Screen.height = height;
			fullScreen = fullscreen;
		}
	}

	public enum CursorMode
	{
		Auto,
		ForceSoftware
	}

	/// <summary>
	/// The cursor texture is recorded in EngineHost.CursorTexture.
	/// </summary>
	public static class Cursor
	{
		public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) => EngineHost.CursorTexture = texture;
	}
}
