// Stand-in for the Unity engine API, written from this project's callers (not the real engine).
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
	public interface INotifyValueChanged<T>
	{
		T value { get; set; }
		void SetValueWithoutNotify(T newValue);
	}

	/// <summary>
	/// A labelled value; setting a different value (from code too) sends ChangeEvent.
	/// </summary>
	public abstract class BaseField<TValueType> : VisualElement, INotifyValueChanged<TValueType>
	{
		private TValueType fieldValue;

		protected BaseField(string label)
		{
			this.label = label;
		}

		public string label { get; set; }

		public virtual TValueType value
		{
			get => fieldValue;
			set
			{
				TValueType newValue = CoerceValue(value);
				if (EqualityComparer<TValueType>.Default.Equals(fieldValue, newValue))
					return;
				TValueType previous = fieldValue;
				fieldValue = newValue;
				SendEvent(ChangeEvent<TValueType>.GetPooled(previous, newValue));
			}
		}

		public virtual void SetValueWithoutNotify(TValueType newValue) => fieldValue = CoerceValue(newValue);

		internal virtual TValueType CoerceValue(TValueType newValue) => newValue;
	}

	public class TextField : BaseField<string>
	{
		public TextField() : this(null)
		{
		}

		public TextField(string label) : base(label)
		{
			SetValueWithoutNotify("");
		}

		public string text
		{
			get => value;
			set => this.value = value;
		}

		[UxmlAttribute("password")]
		public bool isPasswordField { get; set; }

		internal override string CoerceValue(string newValue) => newValue ?? "";
	}

	/// <summary>
	/// A click flips the value.
	/// </summary>
	public class Toggle : BaseField<bool>
	{
		public Toggle() : this(null)
		{
		}

		public Toggle(string label) : base(label)
		{
		}

		internal override void ExecuteDefaultAction(EventBase evt)
		{
			if (evt is not ClickEvent || evt.defaultHandled || !enabledInHierarchy)
				return;
			evt.defaultHandled = true;
			value = !value;
		}
	}
}
