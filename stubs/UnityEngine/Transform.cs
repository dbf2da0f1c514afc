// Stand-in for the Unity engine API, written from this project's callers (not the real engine).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Position and rotation relative to the parent; enumerating a Transform yields its children.
	/// </summary>
	public class Transform : Component, IEnumerable
	{
		internal readonly List<Transform> children = new List<Transform>();
		private Transform parentTransform;
		private Vector3 localPositionValue;
		private Quaternion localRotationValue = Quaternion.identity;

		internal Transform()
		{
		}

		/// <summary>
		/// Setting the parent keeps the world position and rotation, and updates activation.
		/// </summary>
		public Transform parent
		{
			get => parentTransform;
			set
			{
				SetParentInternal(value, true);
				go.RefreshActivation();
			}
		}

		public Vector3 position
		{
			get => parentTransform is null ? localPositionValue : parentTransform.position + parentTransform.rotation * localPositionValue;
			set => localPositionValue = parentTransform is null ? value : Quaternion.Inverse(parentTransform.rotation) * (value - parentTransform.position);
		}

		public Quaternion rotation
		{
			get => parentTransform is null ? localRotationValue : parentTransform.rotation * localRotationValue;
			set => localRotationValue = parentTransform is null ? value : Quaternion.Inverse(parentTransform.rotation) * value;
		}

		public void GetPositionAndRotation(out Vector3 position, out Quaternion rotation)
		{
			position = this.position;
			rotation = this.rotation;
		}

		public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
		{
			this.position = position;
			this.rotation = rotation;
		}

		/// <summary>
		/// Finds a direct child by name, or a descendant by a path such as "Menus/Options".
		/// </summary>
		public Transform Find(string n)
		{
			Transform current = this;
			foreach (string part in n.Split('/'))
			{
				Transform next = null;
				foreach (Transform child in current.children)
				{
					if (child.name == part)
					{
						next = child;
						break;
					}
				}
				if (next is null)
					return null;
				current = next;
			}
			return current;
		}

		public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

		internal void SetParentInternal(Transform newParent, bool worldPositionStays)
		{
			if (newParent == parentTransform)
				return;
			for (Transform ancestor = newParent; ancestor is not null; ancestor = ancestor.parentTransform)
			{
				if (ancestor == this)
				{
					Debug.LogError($"Cannot make '{name}' a child of its own descendant.");
					return;
				}
			}

			Vector3 worldPosition = position;
			Quaternion worldRotation = rotation;
			parentTransform?.children.Remove(this);
			parentTransform = newParent;
			newParent?.children.Add(this);
			if (worldPositionStays)
			{
				position = worldPosition;
				rotation = worldRotation;
			}
		}

		internal void CopyLocal(Transform other)
		{
			localPositionValue = other.localPositionValue;
			localRotationValue = other.localRotationValue;
		}
	}
}
