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
	/// No colliders are simulated, so every raycast misses.
	/// </summary>
	public static class Physics
	{
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			hitInfo = default;
			return false;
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
