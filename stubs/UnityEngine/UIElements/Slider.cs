// Stand-in for the Unity engine API, written from this project's callers (not the real engine).
using System;

namespace UnityEngine.UIElements
{
	public enum SliderDirection
	{
		Horizontal,
		Vertical
	}

	/// <summary>
	/// The value is kept within the low and high values.
	/// </summary>
	public class Slider : BaseField<float>
	{
		private float low;
		private float high;

		public Slider() : this(null)
		{
		}

		public Slider(string label, float start = 0f, float end = 10f, SliderDirection direction = SliderDirection.Horizontal, float pageSize = 0f) : base(label)
		{
			low = start;
			high = end;
			this.direction = direction;
			this.pageSize = pageSize;
			SetValueWithoutNotify(start);
		}

		public float lowValue
		{
			get => low;
			set
			{
				low = value;
				SetValueWithoutNotify(this.value);
			}
		}

		public float highValue
		{
			get => high;
			set
			{
				high = value;
				SetValueWithoutNotify(this.value);
			}
		}

		public SliderDirection direction { get; set; }
		public float pageSize { get; set; }
		public bool fill { get; set; }
		public bool showInputField { get; set; }

		internal override float CoerceValue(float newValue) => Math.Clamp(newValue, Math.Min(low, high), Math.Max(low, high));
	}
}
