// Stand-in for the Unity engine API, written from this project's callers (not the real engine).

namespace UnityEngine
{
	public enum TextureWrapMode
	{
		Repeat,
		Clamp,
		Mirror,
		MirrorOnce
	}

	public class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
		public TextureWrapMode wrapMode { get; set; }
	}

	public class Texture2D : Texture
	{
		public Texture2D(int width, int height)
		{
			this.width = width;
			this.height = height;
		}

		/// <summary>
		/// A texture sized from PNG or JPEG header bytes; null when the bytes are neither.
		/// </summary>
		internal static Texture2D FromImageBytes(byte[] bytes)
		{
			if (bytes == null)
				return null;
			if (bytes.Length >= 24 && bytes[0] == 0x89 && bytes[1] == (byte)'P' && bytes[2] == (byte)'N' && bytes[3] == (byte)'G')
				return new Texture2D(ReadBigEndian(bytes, 16, 4), ReadBigEndian(bytes, 20, 4));
			if (bytes.Length >= 4 && bytes[0] == 0xFF && bytes[1] == 0xD8)
			{
				int i = 2;
				while (i + 9 < bytes.Length && bytes[i] == 0xFF)
				{
					byte marker = bytes[i + 1];
					int length = ReadBigEndian(bytes, i + 2, 2);
					bool startOfFrame = marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC;
					if (startOfFrame)
						return new Texture2D(ReadBigEndian(bytes, i + 7, 2), ReadBigEndian(bytes, i + 5, 2));
					i += 2 + length;
				}
			}
			return null;
		}

		private static int ReadBigEndian(byte[] bytes, int offset, int count)
		{
			int value = 0;
			for (int i = 0; i < count; i++)
				value = (value << 8) | bytes[offset + i];
			return value;
		}
	}

	public class RenderTexture : Texture
	{
		/// <summary>
		/// depth is ignored here; in Unity it sets the bit count of the depth buffer.
		/// </summary>
		public RenderTexture(int width, int height, int depth)
		{
			this.width = width;
			this.height = height;
		}

		/// <summary>
		/// Each call makes a new texture, and ReleaseTemporary does nothing. In Unity, textures
		/// come from a pool, and ReleaseTemporary returns them to it.
		/// </summary>
		public static RenderTexture GetTemporary(int width, int height) => new RenderTexture(width, height, 0);

		public static void ReleaseTemporary(RenderTexture temp)
		{
		}
	}
}
