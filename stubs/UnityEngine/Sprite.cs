// Stand-in for the Unity engine API, written from this project's callers (not the real engine).
using System.Collections.Generic;

namespace UnityEngine
{
	public enum SpriteMeshType
	{
		FullRect,
		Tight
	}

	public class Sprite : Object
	{
		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }
		public Vector2 pivot { get; private set; }
		public float pixelsPerUnit { get; private set; }

		/// <summary>
		/// pivot is normalised (0..1 of the rect); the stored pivot is in pixels, as in the engine.
		/// </summary>
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border, bool generateFallbackPhysicsShape)
		{
			return new Sprite
			{
				name = texture != null ? texture.name : "",
				texture = texture,
				rect = rect,
				pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height),
				pixelsPerUnit = pixelsPerUnit
			};
		}

		/// <summary>
		/// The outline of the sprite rectangle in units around the pivot.
		/// </summary>
		public int GetPhysicsShape(int shapeIdx, List<Vector2> physicsShape)
		{
			physicsShape.Clear();
			float ppu = pixelsPerUnit > 0 ? pixelsPerUnit : 1f;
			float left = -pivot.x / ppu, bottom = -pivot.y / ppu;
			float right = (rect.width - pivot.x) / ppu, top = (rect.height - pivot.y) / ppu;
			physicsShape.Add(new Vector2(left, bottom));
			physicsShape.Add(new Vector2(left, top));
			physicsShape.Add(new Vector2(right, top));
			physicsShape.Add(new Vector2(right, bottom));
			return physicsShape.Count;
		}
	}
}
