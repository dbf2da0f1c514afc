// Stand-in for the Unity engine API, written from this project's callers (not the real engine).

namespace UnityEngine.UIElements
{
	/// <summary>
	/// Setting target unregisters from the old element and registers on the new one.
	/// </summary>
	public abstract class Manipulator
	{
		private VisualElement targetElement;

		public VisualElement target
		{
			get => targetElement;
			set
			{
				if (targetElement != null)
					UnregisterCallbacksFromTarget();
				targetElement = value;
				if (targetElement != null)
					RegisterCallbacksOnTarget();
			}
		}

		protected abstract void RegisterCallbacksOnTarget();
		protected abstract void UnregisterCallbacksFromTarget();
	}

	public abstract class MouseManipulator : Manipulator
	{
	}

	public abstract class PointerManipulator : MouseManipulator
	{
	}
}
