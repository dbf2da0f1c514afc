// Stand-in for the Unity engine API, written from this project's callers (not the real engine).
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
	/// <summary>
	/// index is the position of value in choices (-1 when absent); setting it picks that choice,
	/// or null when out of range.
	/// </summary>
	public class DropdownField : BaseField<string>
	{
		public DropdownField() : this(null)
		{
		}

		public DropdownField(string label) : base(label)
		{
		}

		public List<string> choices { get; set; } = new List<string>();

		public int index
		{
			get => choices?.IndexOf(value) ?? -1;
			set => this.value = choices != null && value >= 0 && value < choices.Count ? choices[value] : null;
		}
	}
}
