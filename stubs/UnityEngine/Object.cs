// Stand-in for the Unity engine API, written from this project's callers (not the real engine).
using System;

namespace UnityEngine
{
	public enum FindObjectsInactive
	{
		Exclude,
		Include
	}

	/// <summary>
	/// Base of engine objects. A destroyed object compares equal to null and converts to false.
	/// </summary>
	public class Object
	{
		private string objectName = "";
		internal bool destroyed;

		public virtual string name { get => objectName; set => objectName = value ?? ""; }

		public static bool operator ==(Object a, Object b)
		{
			bool aNull = a is null || a.destroyed;
			bool bNull = b is null || b.destroyed;
			if (aNull || bNull)
				return aNull && bNull;
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) => !(a == b);

		public static implicit operator bool(Object obj) => obj is not null && !obj.destroyed;

		public override bool Equals(object other) => other is Object o ? this == o : other is null && destroyed;

		public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);

		public override string ToString() => $"{name} ({GetType().FullName})";

		public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null);

		public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Clone(original, parent);

		private static Object Clone(Object original, Transform parent)
		{
			if (original == null)
				throw new ArgumentException("The Object you want to instantiate is null.");

			switch (original)
			{
				case GameObject gameObject:
					return GameObject.CloneTree(gameObject, parent);
				case Component component:
					GameObject copy = GameObject.CloneTree(component.gameObject, parent);
					return copy.components[component.gameObject.components.IndexOf(component)];
				default:
					Object clone = original.CloneShallow();
					clone.name = original.name + "(Clone)";
					return clone;
			}
		}

		/// <summary>
		/// A field-by-field copy; types holding mutable collections override it.
		/// </summary>
		internal virtual Object CloneShallow()
		{
			var clone = (Object)MemberwiseClone();
			clone.destroyed = false;
			return clone;
		}

		public static void Destroy(Object obj)
		{
			if (obj == null)
				return;

			// Destruction takes effect at once here, whereas Unity defers Destroy until after the
			// current Update loop.
			switch (obj)
			{
				case GameObject gameObject:
					gameObject.DestroyTree();
					break;
				case Transform:
					Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
					break;
				case Component component:
					component.DestroyComponent();
					break;
				default:
					obj.destroyed = true;
					break;
			}
		}

		/// <summary>
		/// Searches every GameObject in creation order; T may be any class or interface.
		/// </summary>
		public static T FindFirstObjectByType<T>(FindObjectsInactive findObjectsInactive)
		{
			foreach (GameObject gameObject in EngineHost.sceneObjects)
			{
				if (gameObject.destroyed || (findObjectsInactive == FindObjectsInactive.Exclude && !gameObject.activeInHierarchy))
					continue;
				foreach (Component component in gameObject.components)
				{
					if (!component.destroyed && component is T found)
						return found;
				}
			}
			return default;
		}
	}
}
