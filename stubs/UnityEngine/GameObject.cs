// Stand-in for the Unity engine API, written from this project's callers (not the real engine).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// A scene object: a Transform plus components. Activation changes call Awake, OnEnable and
	/// OnDisable on its behaviours at once.
	/// </summary>
	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		private bool activeSelfValue;

		public Transform transform { get; }
		/// <summary>
		/// Any int is stored as the layer in this stub, while Unity accepts only 0 to 31 and logs
		/// an error for other values.
		/// </summary>
		public int layer { get; set; }

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name) : this(name, true)
		{
		}

		private GameObject(string name, bool active)
		{
			this.name = name;
			activeSelfValue = active;
			transform = new Transform();
			transform.go = this;
			components.Add(transform);
			EngineHost.sceneObjects.Add(this);
		}

		public bool activeSelf => activeSelfValue;

		public bool activeInHierarchy => !destroyed && activeSelfValue && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);

		public void SetActive(bool value)
		{
			// A destroyed object silently ignores the call in this stub, whereas Unity throws a
			// MissingReferenceException when a destroyed GameObject is used.
			if (destroyed || activeSelfValue == value)
				return;
			activeSelfValue = value;
			RefreshActivation();
		}

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

		public Component AddComponent(Type componentType)
		{
			if (destroyed || componentType == null || !typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract || componentType == typeof(Transform))
			{
				Debug.LogError($"AddComponent failed for type '{componentType}' on '{name}'.");
				return null;
			}

			foreach (RequireComponent require in componentType.GetCustomAttributes<RequireComponent>(true))
			{
				foreach (Type required in require.Types)
				{
					if (required != null && !required.IsAbstract && GetComponent(required) == null)
						AddComponent(required);
				}
			}

			var component = (Component)Activator.CreateInstance(componentType, true);
			component.go = this;
			components.Add(component);
			(component as MonoBehaviour)?.RefreshState();
			return component;
		}

		public Component GetComponent(Type type)
		{
			foreach (Component component in components)
			{
				if (!component.destroyed && type.IsInstanceOfType(component))
					return component;
			}
			return null;
		}

		public T GetComponent<T>()
		{
			foreach (Component component in components)
			{
				if (!component.destroyed && component is T found)
					return found;
			}
			return default;
		}

		public bool TryGetComponent<T>(out T component)
		{
			component = GetComponent<T>();
			return component != null;
		}

		public T GetComponentInChildren<T>(bool includeInactive = false)
		{
			foreach (GameObject gameObject in SelfAndDescendants(includeInactive))
			{
				T found = gameObject.GetComponent<T>();
				if (found != null)
					return found;
			}
			return default;
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			var result = new List<T>();
			foreach (GameObject gameObject in SelfAndDescendants(includeInactive))
			{
				foreach (Component component in gameObject.components)
				{
					if (!component.destroyed && component is T found)
						result.Add(found);
				}
			}
			return result.ToArray();
		}

		public T GetComponentInParent<T>(bool includeInactive = false)
		{
			for (Transform current = transform; current is not null; current = current.parent)
			{
				if (!includeInactive && !current.gameObject.activeInHierarchy)
					continue;
				T found = current.gameObject.GetComponent<T>();
				if (found != null)
					return found;
			}
			return default;
		}

		private IEnumerable<GameObject> SelfAndDescendants(bool includeInactive)
		{
			if (destroyed || (!includeInactive && !activeInHierarchy))
				yield break;
			yield return this;
			foreach (Transform child in transform.children.ToArray())
			{
				foreach (GameObject descendant in child.gameObject.SelfAndDescendants(includeInactive))
					yield return descendant;
			}
		}

		/// <summary>
		/// Brings every behaviour below this object in line with its active state.
		/// </summary>
		internal void RefreshActivation()
		{
			foreach (Component component in components.ToArray())
				(component as MonoBehaviour)?.RefreshState();
			foreach (Transform child in transform.children.ToArray())
				child.gameObject.RefreshActivation();
		}

		internal void DestroyTree()
		{
			if (destroyed)
				return;
			foreach (Transform child in transform.children.ToArray())
				child.gameObject.DestroyTree();
			foreach (Component component in components.ToArray())
			{
				if (component is not Transform)
					component.DestroyComponent();
			}
			transform.SetParentInternal(null, false);
			destroyed = true;
			transform.destroyed = true;
			EngineHost.sceneObjects.Remove(this);
		}

		/// <summary>
		/// Copies a hierarchy: components are shallow field copies whose references to objects
		/// inside the copied hierarchy are pointed at the copies.
		/// </summary>
		internal static GameObject CloneTree(GameObject original, Transform parent)
		{
			var map = new Dictionary<Object, Object>();
			GameObject root = CloneShell(original, map);
			root.name = original.name + "(Clone)";
			foreach (Object copy in map.Values)
			{
				if (copy is Component component && copy is not Transform)
					RemapReferences(component, map);
			}
			if (parent is not null)
				root.transform.SetParentInternal(parent, false);
			root.RefreshActivation();
			return root;
		}

		private static GameObject CloneShell(GameObject original, Dictionary<Object, Object> map)
		{
			var copy = new GameObject(original.name, original.activeSelfValue) { layer = original.layer };
			map[original] = copy;
			map[original.transform] = copy.transform;
			copy.transform.CopyLocal(original.transform);
			foreach (Component component in original.components)
			{
				if (component is Transform || component.destroyed)
					continue;
				Component componentCopy = component.CloneComponent(copy);
				copy.components.Add(componentCopy);
				map[component] = componentCopy;
			}
			foreach (Transform child in original.transform.children)
				CloneShell(child.gameObject, map).transform.SetParentInternal(copy.transform, false);
			return copy;
		}

		private static void RemapReferences(Component component, Dictionary<Object, Object> map)
		{
			for (Type type = component.GetType(); type != null && type != typeof(Component); type = type.BaseType)
			{
				foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					// Only fields whose declared type is an Object are redirected to the copies,
					// so references held in arrays or lists keep pointing at the originals, unlike
					// Unity, which also remaps references inside serialized collections.
					if (!typeof(Object).IsAssignableFrom(field.FieldType))
						continue;
					if (field.GetValue(component) is Object value && map.TryGetValue(value, out Object mapped))
						field.SetValue(component, mapped);
				}
			}
		}
	}
}
