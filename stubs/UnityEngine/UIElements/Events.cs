// Stand-in for the Unity engine API, written from this project's callers (not the real engine).

namespace UnityEngine.UIElements
{
	public enum PropagationPhase
	{
		None,
		TrickleDown,
		AtTarget,
		BubbleUp
	}

	/// <summary>
	/// Events are made with new (or GetPooled) and sent with VisualElement.SendEvent.
	/// </summary>
	public abstract class EventBase
	{
		public VisualElement target { get; internal set; }
		public VisualElement currentTarget { get; internal set; }
		public PropagationPhase propagationPhase { get; internal set; }
		public bool bubbles { get; protected set; } = true;
		public bool tricklesDown { get; protected set; } = true;
		public bool isPropagationStopped { get; private set; }

		/// <summary>
		/// Pointer, mouse and key events; disabled elements do not receive them.
		/// </summary>
		internal bool isInputEvent;

		/// <summary>
		/// Set once an element's built-in response (a Button's click) has run.
		/// </summary>
		internal bool defaultHandled;

		public void StopPropagation() => isPropagationStopped = true;
	}

	public abstract class EventBase<T> : EventBase where T : EventBase<T>, new()
	{
		public static T GetPooled() => new T();
	}

	public abstract class PointerEventBase<T> : EventBase<T> where T : PointerEventBase<T>, new()
	{
		protected PointerEventBase()
		{
			isInputEvent = true;
		}

		public Vector3 position { get; set; }
		public int pointerId { get; set; }
		public int button { get; set; }
	}

	public sealed class PointerDownEvent : PointerEventBase<PointerDownEvent>
	{
	}

	public sealed class PointerMoveEvent : PointerEventBase<PointerMoveEvent>
	{
	}

	public sealed class PointerUpEvent : PointerEventBase<PointerUpEvent>
	{
	}

	public sealed class ClickEvent : PointerEventBase<ClickEvent>
	{
	}

	public sealed class PointerCaptureOutEvent : EventBase<PointerCaptureOutEvent>
	{
		public int pointerId { get; set; }
	}

	public abstract class MouseEventBase<T> : EventBase<T> where T : MouseEventBase<T>, new()
	{
		protected MouseEventBase()
		{
			isInputEvent = true;
		}

		public Vector2 mousePosition { get; set; }
		public int button { get; set; }
	}

	public sealed class MouseDownEvent : MouseEventBase<MouseDownEvent>
	{
	}

	public sealed class MouseOverEvent : MouseEventBase<MouseOverEvent>
	{
	}

	/// <summary>
	/// Reaches only the element that was left.
	/// </summary>
	public sealed class MouseLeaveEvent : MouseEventBase<MouseLeaveEvent>
	{
		public MouseLeaveEvent()
		{
			bubbles = false;
			tricklesDown = false;
		}
	}

	public sealed class KeyDownEvent : EventBase<KeyDownEvent>
	{
		public KeyDownEvent()
		{
			isInputEvent = true;
		}

		public KeyCode keyCode { get; set; }
		public char character { get; set; }
	}

	public sealed class ChangeEvent<T> : EventBase<ChangeEvent<T>>
	{
		public T previousValue { get; set; }
		public T newValue { get; set; }

		public static ChangeEvent<T> GetPooled(T previousValue, T newValue) => new ChangeEvent<T> { previousValue = previousValue, newValue = newValue };
	}
}
