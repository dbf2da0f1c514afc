// Stand-in for the Unity engine API, written from this project's callers (not the real engine).
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
	public enum PickingMode
	{
		Position,
		Ignore
	}

	/// <summary>
	/// Only position exists here. Unity's ITransform also has rotation, scale and matrix.
	/// </summary>
	public interface ITransform
	{
		Vector3 position { get; set; }
	}

	/// <summary>
	/// A node of the UI tree. Styles are plain data; layout is a stored rectangle (zero unless set),
	/// and worldBound adds the ancestors' positions and transform offsets.
	/// </summary>
	public class VisualElement : Focusable
	{
		private sealed class ElementTransform : ITransform
		{
			public Vector3 position { get; set; }
		}

		/// <summary>
		/// The element's own children, whatever its contentContainer is.
		/// </summary>
		public readonly struct Hierarchy
		{
			private readonly VisualElement owner;

			internal Hierarchy(VisualElement owner)
			{
				this.owner = owner;
			}

			public int childCount => owner.children.Count;
			public VisualElement this[int index] => owner.children[index];
			public void Add(VisualElement child) => Insert(owner.children.Count, child);

			public void Insert(int index, VisualElement child)
			{
				if (child == null)
					throw new ArgumentNullException(nameof(child));
				if (child == owner)
					throw new ArgumentException("Cannot add an element to itself.");
				child.RemoveFromHierarchy();
				owner.children.Insert(Math.Min(index, owner.children.Count), child);
				child.hierarchyParent = owner;
			}

			public void Remove(VisualElement child)
			{
				if (child != null && owner.children.Remove(child))
					child.hierarchyParent = null;
			}

			public void Clear()
			{
				foreach (VisualElement child in owner.children)
					child.hierarchyParent = null;
				owner.children.Clear();
			}

			public IEnumerable<VisualElement> Children() => owner.children.ToArray();
		}

		internal readonly List<VisualElement> children = new List<VisualElement>();
		private readonly List<string> classes = new List<string>();
		private readonly InlineStyle inlineStyle = new InlineStyle();
		private readonly ElementTransform elementTransform = new ElementTransform();
		private VisualElement hierarchyParent;
		private Rect layoutRect;
		private bool enabledSelfValue = true;

		public string name { get; set; }
		public string tooltip { get; set; }
		public PickingMode pickingMode { get; set; }
		public VisualElement parent => hierarchyParent;
		public Hierarchy hierarchy => new Hierarchy(this);
		public virtual VisualElement contentContainer => this;
		public IStyle style => inlineStyle;
		public ITransform transform => elementTransform;

		/// <summary>
		/// The element's rectangle relative to its parent, as the host set it.
		/// </summary>
		public Rect layout
		{
			// Unity computes layout from styles and children with its flexbox engine. Here width
			// and height styles never change it, so it stays zero until the host assigns it.
			get => GetLayout();
			set
			{
				layoutRect = value;
				layoutSet = true;
			}
		}

		internal bool layoutSet;

		internal virtual Rect GetLayout() => layoutRect;

		public Rect worldBound
		{
			get
			{
				Vector2 origin = hierarchyParent?.worldBound.position ?? Vector2.zero;
				Rect local = layout;
				Vector3 offset = elementTransform.position;
				return new Rect(origin.x + local.x + offset.x, origin.y + local.y + offset.y, local.width, local.height);
			}
		}

		public IPanel panel
		{
			get
			{
				VisualElement root = this;
				while (root.hierarchyParent != null)
					root = root.hierarchyParent;
				return (root as PanelRootElement)?.owner;
			}
		}

		public bool enabledSelf => enabledSelfValue;
		public bool enabledInHierarchy => enabledSelfValue && (hierarchyParent == null || hierarchyParent.enabledInHierarchy);

		public void SetEnabled(bool value) => enabledSelfValue = value;

		private VisualElement Content => contentContainer ?? this;

		public int childCount => Content.children.Count;
		public VisualElement this[int index] => Content.children[index];
		public IEnumerable<VisualElement> Children() => Content.children.ToArray();

		public void Add(VisualElement child) => Insert(Content.children.Count, child);

		public void Insert(int index, VisualElement child)
		{
			VisualElement content = Content;
			if (content == this)
				hierarchy.Insert(index, child);
			else
				content.Insert(index, child);
		}

		public void Remove(VisualElement child)
		{
			VisualElement content = Content;
			if (content == this)
				hierarchy.Remove(child);
			else
				content.Remove(child);
		}

		public void Clear()
		{
			VisualElement content = Content;
			if (content == this)
				hierarchy.Clear();
			else
				content.Clear();
		}

		public void RemoveFromHierarchy() => hierarchyParent?.hierarchy.Remove(this);

		public void AddToClassList(string className)
		{
			if (!string.IsNullOrEmpty(className) && !classes.Contains(className))
				classes.Add(className);
		}

		public void RemoveFromClassList(string className) => classes.Remove(className);
		public bool ClassListContains(string cls) => classes.Contains(cls);
		public IEnumerable<string> GetClasses() => classes.ToArray();

		/// <summary>
		/// Dispatches the event with this element as target: trickle-down from the root, at the
		/// target, bubble-up to the root, then the element's built-in response (a Button's
		/// clicked). Input events sent to a disabled element are dropped.
		/// </summary>
		public void SendEvent(EventBase evt)
		{
			if (evt == null || (evt.isInputEvent && !enabledInHierarchy))
				return;
			evt.target = this;
			var ancestors = new List<VisualElement>();
			for (VisualElement ancestor = hierarchyParent; ancestor != null; ancestor = ancestor.hierarchyParent)
				ancestors.Add(ancestor);

			if (evt.tricklesDown)
			{
				evt.propagationPhase = PropagationPhase.TrickleDown;
				for (int i = ancestors.Count - 1; i >= 0 && !evt.isPropagationStopped; i--)
					ancestors[i].InvokeCallbacks(evt, TrickleDown.TrickleDown);
			}
			if (!evt.isPropagationStopped)
			{
				evt.propagationPhase = PropagationPhase.AtTarget;
				InvokeCallbacks(evt, TrickleDown.TrickleDown);
				InvokeCallbacks(evt, TrickleDown.NoTrickleDown);
			}
			if (evt.bubbles)
			{
				evt.propagationPhase = PropagationPhase.BubbleUp;
				for (int i = 0; i < ancestors.Count && !evt.isPropagationStopped; i++)
					ancestors[i].InvokeCallbacks(evt, TrickleDown.NoTrickleDown);
			}

			evt.propagationPhase = PropagationPhase.None;
			evt.currentTarget = null;
			ExecuteDefaultAction(evt);
			// Running default actions on ancestors is this stub's own step. Unity runs
			// ExecuteDefaultAction only on the target, and a Button reacts to clicks on its
			// children through its clickable manipulator.
			for (int i = 0; evt.bubbles && i < ancestors.Count && !evt.defaultHandled; i++)
				ancestors[i].ExecuteDefaultAction(evt);
		}

		internal virtual void ExecuteDefaultAction(EventBase evt)
		{
		}
	}
}
