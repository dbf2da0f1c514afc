// Stand-in for the Unity engine API, written from this project's callers (not the real engine).

namespace UnityEngine
{
	public class Renderer : Component
	{
		private Material materialValue;

		public bool enabled { get; set; } = true;

		/// <summary>
		/// Created on first read when none was set.
		/// </summary>
		public Material material
		{
			get => materialValue ??= new Material(null);
			set => materialValue = value;
		}

		public Material sharedMaterial => materialValue;
	}

	public class MeshRenderer : Renderer
	{
	}

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite { get; set; }
		public Color color { get; set; } = Color.white;
	}

	public class TrailRenderer : Renderer
	{
		public Gradient colorGradient { get; set; }

		public void Clear()
		{
		}
	}

	public class Gradient
	{
		public GradientColorKey[] colorKeys { get; set; } = new GradientColorKey[0];
	}

	public struct GradientColorKey
	{
		public Color color;
		public float time;

		public GradientColorKey(Color col, float time)
		{
			color = col;
			this.time = time;
		}
	}
}
