// Stand-in for the Unity engine API, written from this project's callers (not the real engine).

namespace UnityEngine
{
	/// <summary>
	/// Nothing is drawn.
	/// </summary>
	public static class Graphics
	{
		public static void SetRenderTarget(RenderTexture rt)
		{
		}

		public static void Blit(Texture source, RenderTexture dest, Material mat)
		{
		}
	}

	public static class GL
	{
		public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor)
		{
		}
	}
}
