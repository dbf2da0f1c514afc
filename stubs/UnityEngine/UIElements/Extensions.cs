// Stand-in for the Unity engine API, written from this project's callers (not the real engine).
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
	public static class VisualElementExtensions
	{
		/// <summary>
		/// Unity applies the element's whole world transform, scale included; this stub adds only
		/// worldBound's position.
		/// </summary>
		public static Vector2 LocalToWorld(this VisualElement ele, Vector2 p) => ele.worldBound.position + p;
		public static Vector2 WorldToLocal(this VisualElement ele, Vector2 p) => p - ele.worldBound.position;
	}

	/// <summary>
	/// One capturing element per pointer id; losing capture sends PointerCaptureOutEvent to it.
	/// </summary>
	public static class PointerCaptureHelper
	{
		internal static readonly Dictionary<int, VisualElement> captures = new Dictionary<int, VisualElement>();

		public static void CapturePointer(this VisualElement handler, int pointerId)
		{
			if (captures.TryGetValue(pointerId, out VisualElement previous) && previous == handler)
				return;
			captures[pointerId] = handler;
			// Unity also sends PointerCaptureEvent to the new captor; this stub does not.
			previous?.SendEvent(new PointerCaptureOutEvent { pointerId = pointerId });
		}

		public static VisualElement GetCapturingElement(this IPanel panel, int pointerId) => captures.TryGetValue(pointerId, out VisualElement current) && current.panel == panel ? current : null;

		public static bool HasPointerCapture(this VisualElement handler, int pointerId) => captures.TryGetValue(pointerId, out VisualElement current) && current == handler;

		public static void ReleasePointer(this VisualElement handler, int pointerId)
		{
			if (!handler.HasPointerCapture(pointerId))
				return;
			captures.Remove(pointerId);
			handler.SendEvent(new PointerCaptureOutEvent { pointerId = pointerId });
		}
	}

	public static class INotifyValueChangedExtensions
	{
		public static bool RegisterValueChangedCallback<T>(this INotifyValueChanged<T> control, EventCallback<ChangeEvent<T>> callback)
		{
			if (control is not CallbackEventHandler handler)
				return false;
			handler.RegisterCallback(callback);
			return true;
		}
	}
}
