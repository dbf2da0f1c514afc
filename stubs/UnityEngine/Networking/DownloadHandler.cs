// Stand-in for the Unity engine API, written from this project's callers (not the real engine).
using System;
using System.IO;
using System.Text;

namespace UnityEngine.Networking
{
	public class DownloadHandler
	{
		public byte[] data { get; private set; }
		public string text => data == null ? null : Encoding.UTF8.GetString(data);

		/// <summary>
		/// Takes the response body; returns false when the content cannot be used.
		/// </summary>
		internal virtual bool Receive(byte[] body, bool success)
		{
			data = body;
			return true;
		}
	}

	public sealed class DownloadHandlerBuffer : DownloadHandler
	{
	}

	public sealed class DownloadHandlerTexture : DownloadHandler
	{
		private readonly string url;

		/// <summary>
		/// The texture is named after the URL's path, as a file name names an imported one.
		/// </summary>
		internal DownloadHandlerTexture(string uri)
		{
			url = uri;
		}

		public Texture2D texture { get; private set; }

		internal override bool Receive(byte[] body, bool success)
		{
			base.Receive(body, success);
			if (!success)
				return false;
			texture = Texture2D.FromImageBytes(body);
			if (texture != null && url != null)
				texture.name = new Uri(url).AbsolutePath;
			return texture != null;
		}

		/// <summary>
		/// The downloaded texture, sized from the image header; null when the download failed.
		/// </summary>
		public static Texture2D GetContent(UnityWebRequest www) => (www.downloadHandler as DownloadHandlerTexture)?.texture;
	}

	public sealed class DownloadHandlerAudioClip : DownloadHandler
	{
		private readonly string url;

		public DownloadHandlerAudioClip(string uri, AudioType audioType)
		{
			url = uri;
		}

		public AudioClip audioClip { get; private set; }

		internal override bool Receive(byte[] body, bool success)
		{
			base.Receive(body, success);
			if (!success || body == null || body.Length == 0)
				return false;
			audioClip = new AudioClip { name = Path.GetFileNameWithoutExtension(new Uri(url).AbsolutePath) };
			return true;
		}

		public static AudioClip GetContent(UnityWebRequest www) => (www.downloadHandler as DownloadHandlerAudioClip)?.audioClip;
	}

	public static class UnityWebRequestTexture
	{
		public static UnityWebRequest GetTexture(string uri) => new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerTexture(uri) };
	}

	public static class UnityWebRequestMultimedia
	{
		public static UnityWebRequest GetAudioClip(string uri, AudioType audioType) => new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerAudioClip(uri, audioType) };
	}
}
