// Stand-in for the Unity engine API, written from this project's callers (not the real engine).
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
	/// <summary>
	/// Queries walk the whole hierarchy depth first, the starting element included, and match
	/// type, name and class together.
	/// </summary>
	public static class UQueryExtensions
	{
		public static T Q<T>(this VisualElement e, string name = null, string className = null) where T : VisualElement
		{
			foreach (VisualElement element in Walk(e))
			{
				if (element is T match && Matches(element, name, className))
					return match;
			}
			return null;
		}

		public static VisualElement Q(this VisualElement e, string name = null, string className = null) => e.Q<VisualElement>(name, className);

		public static UQueryBuilder<T> Query<T>(this VisualElement e, string name = null, string className = null) where T : VisualElement
			=> new UQueryBuilder<T>(e, name, className, null);

		internal static IEnumerable<VisualElement> Walk(VisualElement root)
		{
			yield return root;
			foreach (VisualElement child in root.children.ToArray())
			{
				foreach (VisualElement descendant in Walk(child))
					yield return descendant;
			}
		}

		internal static bool Matches(VisualElement element, string name, string className)
			=> (name == null || element.name == name) && (className == null || element.ClassListContains(className));
	}

	/// <summary>
	/// Only Where, ToList and First exist here. Unity's builder also offers Last, AtIndex, ForEach,
	/// Name, Class and more.
	/// </summary>
	public readonly struct UQueryBuilder<T> where T : VisualElement
	{
		private readonly VisualElement root;
		private readonly string name;
		private readonly string className;
		private readonly List<Func<T, bool>> filters;

		internal UQueryBuilder(VisualElement root, string name, string className, List<Func<T, bool>> filters)
		{
			this.root = root;
			this.name = name;
			this.className = className;
			this.filters = filters;
		}

		public UQueryBuilder<T> Where(Func<T, bool> selectorPredicate)
		{
			var more = filters == null ? new List<Func<T, bool>>() : new List<Func<T, bool>>(filters);
			more.Add(selectorPredicate);
			return new UQueryBuilder<T>(root, name, className, more);
		}

		public List<T> ToList()
		{
			var result = new List<T>();
			if (root == null)
				return result;
			foreach (VisualElement element in UQueryExtensions.Walk(root))
			{
				if (element is T match && UQueryExtensions.Matches(element, name, className) && (filters == null || filters.TrueForAll(f => f(match))))
					result.Add(match);
			}
			return result;
		}

		public T First()
		{
			List<T> all = ToList();
			return all.Count > 0 ? all[0] : null;
		}
	}
}
