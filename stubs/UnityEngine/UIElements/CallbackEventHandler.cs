// Stand-in for the Unity engine API, written from this project's callers (not the real engine).
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
	public delegate void EventCallback<in TEventType>(TEventType evt);

	public enum TrickleDown
	{
		NoTrickleDown,
		TrickleDown
	}

	/// <summary>
	/// Holds event callbacks, each registered for the trickle-down or the bubble-up phase.
	/// </summary>
	public abstract class CallbackEventHandler
	{
		private sealed class Registration
		{
			public Type EventType;
			public Delegate Callback;
			public Action<EventBase> Invoke;
			public TrickleDown Phase;
		}

		private List<Registration> registrations;

		public void RegisterCallback<TEventType>(EventCallback<TEventType> callback, TrickleDown useTrickleDown = TrickleDown.NoTrickleDown) where TEventType : EventBase<TEventType>, new()
		{
			registrations ??= new List<Registration>();
			if (registrations.Exists(r => r.EventType == typeof(TEventType) && r.Phase == useTrickleDown && r.Callback.Equals(callback)))
				return;
			registrations.Add(new Registration
			{
				EventType = typeof(TEventType),
				Callback = callback,
				Invoke = evt => callback((TEventType)evt),
				Phase = useTrickleDown
			});
		}

		public void UnregisterCallback<TEventType>(EventCallback<TEventType> callback, TrickleDown useTrickleDown = TrickleDown.NoTrickleDown) where TEventType : EventBase<TEventType>, new()
			=> registrations?.RemoveAll(r => r.EventType == typeof(TEventType) && r.Phase == useTrickleDown && r.Callback.Equals(callback));

		internal void InvokeCallbacks(EventBase evt, TrickleDown phase)
		{
			if (registrations == null)
				return;
			foreach (Registration registration in registrations.ToArray())
			{
				if (registration.EventType != evt.GetType() || registration.Phase != phase || !registrations.Contains(registration))
					continue;
				evt.currentTarget = this as VisualElement;
				try
				{
					registration.Invoke(evt);
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
			}
		}
	}

	public abstract class Focusable : CallbackEventHandler
	{
		public FocusController focusController => (this as VisualElement)?.panel?.focusController;

		/// <summary>
		/// Unity also checks that the element can take focus and sends blur and focus events; this
		/// stub only records the element.
		/// </summary>
		public void Focus()
		{
			FocusController controller = focusController;
			if (controller != null)
				controller.focusedElement = this;
		}
	}

	public class FocusController
	{
		public Focusable focusedElement { get; internal set; }
	}
}
