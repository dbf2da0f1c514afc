// Stand-in for the Unity engine API, written from this project's callers (not the real engine).
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// A property bag: unknown floats read as 0, unknown colours as black.
	/// </summary>
	public class Material : Object
	{
		private Dictionary<string, float> floats = new Dictionary<string, float>();
		private Dictionary<string, Color> colors = new Dictionary<string, Color>();
		private HashSet<string> keywords = new HashSet<string>();

		public Material(Shader shader)
		{
			this.shader = shader;
			name = shader != null ? shader.name : "";
		}

		public Shader shader { get; set; }
		public Texture mainTexture { get; set; }

		public Color color
		{
			get => GetColor("_Color");
			set => SetColor("_Color", value);
		}

		public float GetFloat(string name) => floats.TryGetValue(name, out float value) ? value : 0f;
		public void SetFloat(string name, float value) => floats[name] = value;
		public void SetInt(string name, int value) => floats[name] = value;
		public Color GetColor(string name) => colors.TryGetValue(name, out Color value) ? value : Color.black;
		public void SetColor(string name, Color value) => colors[name] = value;
		public void EnableKeyword(string keyword) => keywords.Add(keyword);
		public bool IsKeywordEnabled(string keyword) => keywords.Contains(keyword);
		/// <summary>
		/// Always true with no effect, unlike Unity, which sets the pass up for drawing.
		/// </summary>
		public bool SetPass(int pass) => true;

		internal override Object CloneShallow()
		{
			var copy = (Material)base.CloneShallow();
			copy.floats = new Dictionary<string, float>(floats);
			copy.colors = new Dictionary<string, Color>(colors);
			copy.keywords = new HashSet<string>(keywords);
			return copy;
		}
	}

	public class Shader : Object
	{
		private static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();

		/// <summary>
		/// The same Shader object for the same name.
		/// </summary>
		public static Shader Find(string name)
		{
			// Any name gives a shader, unlike Unity, which returns null when none is found.
			lock (shaders)
			{
				if (!shaders.TryGetValue(name, out Shader shader))
					shaders[name] = shader = new Shader { name = name };
				return shader;
			}
		}
	}
}
