// Stand-in for the Unity engine API, written from this project's callers (not the real engine).
using System;

namespace UnityEngine.UIElements
{
	public class TextElement : VisualElement
	{
		private string textValue = "";

		public virtual string text
		{
			get => textValue;
			set => textValue = value ?? "";
		}
	}

	public class Label : TextElement
	{
		public Label()
		{
		}

		public Label(string text)
		{
			this.text = text;
		}
	}

	/// <summary>
	/// A ClickEvent reaching a Button (itself or a child) also raises clicked.
	/// </summary>
	public class Button : TextElement
	{
		public event Action clicked;

		internal override void ExecuteDefaultAction(EventBase evt)
		{
			if (evt is not ClickEvent || evt.defaultHandled || !enabledInHierarchy)
				return;
			evt.defaultHandled = true;
			clicked?.Invoke();
		}
	}
}
