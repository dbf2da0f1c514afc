// Stand-in for the Unity engine API, written from this project's callers (not the real engine).

namespace UnityEngine
{
	public class PhysicsMaterial : Object
	{
	}

	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
		public PhysicsMaterial sharedMaterial { get; set; }
	}

	public class MeshCollider : Collider
	{
		public Mesh sharedMesh { get; set; }
	}

	public class Collider2D : Behaviour
	{
		/// <summary>
		/// Where the 2-D physics world has the collider: its transform's position at the last
		/// physics step of EngineHost.Tick, as transforms are not synced in between.
		/// </summary>
		internal Vector3 bodyPosition;

		/// <summary>
		/// A mesh whose vertices are the collider's points placed at its position in the physics
		/// world (x and y; the physics world is flat).
		/// </summary>
		public Mesh CreateMesh(bool useBodyPosition, bool useBodyRotation)
		{
			Vector2[] points = (this as PolygonCollider2D)?.points ?? new Vector2[0];
			var vertices = new Vector3[points.Length];
			Vector3 offset = useBodyPosition ? new Vector3(bodyPosition.x, bodyPosition.y, 0f) : Vector3.zero;
			for (int i = 0; i < points.Length; i++)
				vertices[i] = new Vector3(points[i].x, points[i].y, 0f) + offset;
			return new Mesh { vertices = vertices };
		}
	}

	public class PolygonCollider2D : Collider2D
	{
		public Vector2[] points { get; set; } = new Vector2[0];
	}
}
