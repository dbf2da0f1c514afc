// Stand-in for the Unity engine API, written from this project's callers (not the real engine).

namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject go;

		public GameObject gameObject => go;
		public Transform transform => go?.transform;

		/// <summary>
		/// A component shares its GameObject's name.
		/// </summary>
		public override string name
		{
			get => go is not null ? go.name : base.name;
			set
			{
				if (go is not null)
					go.name = value;
				else
					base.name = value;
			}
		}

		public T GetComponent<T>() => go.GetComponent<T>();
		public bool TryGetComponent<T>(out T component) => go.TryGetComponent(out component);
		public T GetComponentInChildren<T>() => go.GetComponentInChildren<T>(false);
		public T GetComponentInChildren<T>(bool includeInactive) => go.GetComponentInChildren<T>(includeInactive);
		public T[] GetComponentsInChildren<T>() => go.GetComponentsInChildren<T>(false);
		public T[] GetComponentsInChildren<T>(bool includeInactive) => go.GetComponentsInChildren<T>(includeInactive);
		public T GetComponentInParent<T>() => go.GetComponentInParent<T>(false);

		internal virtual void DestroyComponent()
		{
			destroyed = true;
			go?.components.Remove(this);
		}

		internal Component CloneComponent(GameObject owner)
		{
			var copy = (Component)CloneShallow();
			copy.go = owner;
			copy.ResetAfterClone();
			return copy;
		}

		/// <summary>
		/// Clears per-instance engine state that a copy must not share.
		/// </summary>
		internal virtual void ResetAfterClone()
		{
		}
	}

	public class Behaviour : Component
	{
		private bool enabledValue = true;

		public bool enabled
		{
			get => enabledValue;
			set
			{
				if (enabledValue == value)
					return;
				enabledValue = value;
				(this as MonoBehaviour)?.RefreshState();
			}
		}

		public bool isActiveAndEnabled => enabledValue && go is not null && go.activeInHierarchy;
	}
}
