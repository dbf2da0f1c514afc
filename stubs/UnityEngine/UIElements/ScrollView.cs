// Stand-in for the Unity engine API, written from this project's callers (not the real engine).
using System;

namespace UnityEngine.UIElements
{
	/// <summary>
	/// Children go into contentContainer, inside contentViewport. The scrollers' high values are
	/// how far the content's layout height (or width) exceeds the viewport's.
	/// </summary>
	public class ScrollView : VisualElement
	{
		private readonly VisualElement content;

		public ScrollView()
		{
			contentViewport = new VisualElement { name = "unity-content-viewport" };
			content = new VisualElement { name = "unity-content-container" };
			contentViewport.hierarchy.Add(content);
			hierarchy.Add(contentViewport);
			horizontalScroller = new Scroller(() => Math.Max(0f, content.layout.width - contentViewport.layout.width)) { name = "unity-horizontal-scroller" };
			verticalScroller = new Scroller(() => Math.Max(0f, content.layout.height - contentViewport.layout.height)) { name = "unity-vertical-scroller" };
			hierarchy.Add(horizontalScroller);
			hierarchy.Add(verticalScroller);
		}

		public override VisualElement contentContainer => content;
		public VisualElement contentViewport { get; }
		public Scroller horizontalScroller { get; }
		public Scroller verticalScroller { get; }

		public Vector2 scrollOffset
		{
			get => new Vector2(horizontalScroller.value, verticalScroller.value);
			set
			{
				horizontalScroller.value = value.x;
				verticalScroller.value = value.y;
			}
		}
	}

	public class Scroller : VisualElement
	{
		private readonly Func<float> range;
		private float high;
		private float current;

		public Scroller()
		{
		}

		internal Scroller(Func<float> range)
		{
			this.range = range;
		}

		public float lowValue { get; set; }

		public float highValue
		{
			get => range?.Invoke() ?? high;
			set => high = value;
		}

		/// <summary>
		/// Kept between lowValue and highValue.
		/// </summary>
		public float value
		{
			get => current;
			set => current = Math.Clamp(value, lowValue, Math.Max(lowValue, highValue));
		}
	}
}
