// Stand-in for the Unity engine API, written from this project's callers (not the real engine).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public struct Ray
	{
		private Vector3 originValue;
		private Vector3 directionValue;

		public Ray(Vector3 origin, Vector3 direction)
		{
			originValue = origin;
			directionValue = direction.normalized;
		}

		public Vector3 origin => originValue;
		public Vector3 direction => directionValue;

		public Vector3 GetPoint(float distance) => originValue + directionValue * distance;
	}

	/// <summary>
	/// The plane of points p with Dot(normal, p) + distance == 0.
	/// </summary>
	public struct Plane
	{
		public Vector3 normal;
		public float distance;

		public Plane(Vector3 inNormal, float d)
		{
			normal = inNormal.normalized;
			distance = d;
		}

		public bool Raycast(Ray ray, out float enter)
		{
			float along = Vector3.Dot(ray.direction, normal);
			float toPlane = -Vector3.Dot(ray.origin, normal) - distance;
			if (MathF.Abs(along) < 1e-6f)
			{
				enter = 0f;
				return false;
			}
			enter = toPlane / along;
			return enter > 0f;
		}
	}

	public struct RaycastHit
	{
		public Transform transform { get; set; }
		public Vector3 point { get; set; }
		public float distance { get; set; }
	}

	/// <summary>
	/// Rays are tested against the bounds of each enabled Collider on an active object in the
	/// layer mask: a MeshCollider's mesh vertices moved by its transform, or a 1-unit box around
	/// the transform when it has no mesh.
	/// </summary>
	public static class Physics
	{
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			hitInfo = default;
			bool hit = false;
			foreach (GameObject gameObject in EngineHost.sceneObjects.ToArray())
			{
				if (!gameObject.activeInHierarchy || (layerMask & (1 << gameObject.layer)) == 0)
					continue;
				foreach (Component component in gameObject.components)
				{
					if (component is not Collider collider || collider.destroyed || !collider.enabled)
						continue;
					GetBounds(collider, out Vector3 min, out Vector3 max);
					if (IntersectBox(ray, min, max, out float distance) && distance <= maxDistance && (!hit || distance < hitInfo.distance))
					{
						hit = true;
						hitInfo = new RaycastHit { transform = gameObject.transform, point = ray.GetPoint(distance), distance = distance };
					}
				}
			}
			return hit;
		}

		private static void GetBounds(Collider collider, out Vector3 min, out Vector3 max)
		{
			Transform transform = collider.transform;
			Vector3[] vertices = (collider as MeshCollider)?.sharedMesh?.vertices ?? new Vector3[0];
			if (vertices.Length == 0)
				vertices = new[] { new Vector3(-0.5f, -0.5f, -0.5f), new Vector3(0.5f, 0.5f, 0.5f) };
			min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
			max = new Vector3(float.MinValue, float.MinValue, float.MinValue);
			foreach (Vector3 vertex in vertices)
			{
				Vector3 p = transform.position + transform.rotation * vertex;
				min = new Vector3(MathF.Min(min.x, p.x), MathF.Min(min.y, p.y), MathF.Min(min.z, p.z));
				max = new Vector3(MathF.Max(max.x, p.x), MathF.Max(max.y, p.y), MathF.Max(max.z, p.z));
			}
		}

		/// <summary>
		/// The slab test: the ray's distances into and out of the box on each axis must overlap.
		/// </summary>
		private static bool IntersectBox(Ray ray, Vector3 min, Vector3 max, out float distance)
		{
			float near = 0f, far = float.MaxValue;
			float[] origin = { ray.origin.x, ray.origin.y, ray.origin.z }, direction = { ray.direction.x, ray.direction.y, ray.direction.z };
			float[] low = { min.x, min.y, min.z }, high = { max.x, max.y, max.z };
			for (int axis = 0; axis < 3; axis++)
			{
				if (MathF.Abs(direction[axis]) < 1e-8f)
				{
					if (origin[axis] < low[axis] || origin[axis] > high[axis])
					{
						distance = 0f;
						return false;
					}
					continue;
				}
				float a = (low[axis] - origin[axis]) / direction[axis], b = (high[axis] - origin[axis]) / direction[axis];
				near = MathF.Max(near, MathF.Min(a, b));
				far = MathF.Min(far, MathF.Max(a, b));
			}
			distance = near;
			return near <= far;
		}
	}

	/// <summary>
	/// Layer names get indices as they are first asked for, after the built-in ones.
	/// </summary>
	public struct LayerMask
	{
		private static readonly List<string> layers = new List<string> { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "" };

		public static int NameToLayer(string layerName)
		{
			lock (layers)
			{
				int index = layers.IndexOf(layerName);
				if (index < 0 && !string.IsNullOrEmpty(layerName) && layers.Count < 32)
				{
					layers.Add(layerName);
					index = layers.Count - 1;
				}
				return index;
			}
		}

		public static int GetMask(params string[] layerNames)
		{
			int mask = 0;
			foreach (string layerName in layerNames)
			{
				int layer = NameToLayer(layerName);
				if (layer >= 0)
					mask |= 1 << layer;
			}
			return mask;
		}
	}
}
