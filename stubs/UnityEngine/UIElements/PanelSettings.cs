// Stand-in for the Unity engine API, written from this project's callers (not the real engine).
using System;

namespace UnityEngine.UIElements
{
	public interface IPanel
	{
		VisualElement visualTree { get; }
		FocusController focusController { get; }
	}

	/// <summary>
	/// Documents sharing a PanelSettings share one panel; its visual tree is the screen size
	/// divided by scale.
	/// </summary>
	public class PanelSettings : ScriptableObject
	{
		private Panel panel;

		public float scale { get; set; } = 1f;

		internal Panel Panel => panel ??= new Panel(this);
	}

	internal sealed class Panel : IPanel
	{
		public Panel(PanelSettings settings)
		{
			visualTree = new PanelRootElement(this, () =>
			{
				float scale = settings.scale > 0f ? settings.scale : 1f;
				return new Rect(0f, 0f, Screen.width / scale, Screen.height / scale);
			}) { name = "PanelRoot" };
		}

		public VisualElement visualTree { get; }
		public FocusController focusController { get; } = new FocusController();
	}

	/// <summary>
	/// An element that fills a given area unless the host set its layout: the panel's visual
	/// tree, and each document's root.
	/// </summary>
	internal sealed class PanelRootElement : VisualElement
	{
		private readonly Func<Rect> area;

		public PanelRootElement(Panel owner, Func<Rect> area)
		{
			this.owner = owner;
			this.area = area;
		}

		public Panel owner { get; }

		internal override Rect GetLayout() => layoutSet ? base.GetLayout() : area();
	}
}
