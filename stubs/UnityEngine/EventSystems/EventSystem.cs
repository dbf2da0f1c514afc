// Stand-in for the Unity engine API, written from this project's callers (not the real engine).

namespace UnityEngine.EventSystems
{
	/// <summary>
	/// Whether the pointer is over UI is a flag the host sets.
	/// </summary>
	public class EventSystem : MonoBehaviour
	{
		internal static EventSystem currentSystem;

		public static EventSystem current
		{
			get
			{
				if (!currentSystem)
					currentSystem = FindFirstObjectByType<EventSystem>(FindObjectsInactive.Include);
				return currentSystem;
			}
		}

		public bool PointerOverGameObject { get; set; }

		public bool IsPointerOverGameObject() => PointerOverGameObject;

		private void OnEnable() => currentSystem = this;
	}
}
