// Stand-in for the Unity engine API, written from this project's callers (not the real engine).
using System;

namespace UnityEngine.UIElements
{
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class UxmlElementAttribute : Attribute
	{
		public UxmlElementAttribute()
		{
		}

		public UxmlElementAttribute(string name)
		{
			this.name = name;
		}

		public string name { get; }
	}

	/// <summary>
	/// Marks a property or field (private ones too) that a UXML attribute may set; the attribute
	/// name is the member name in kebab case unless one is given.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
	public sealed class UxmlAttributeAttribute : Attribute
	{
		public UxmlAttributeAttribute()
		{
		}

		public UxmlAttributeAttribute(string name)
		{
			this.name = name;
		}

		public string name { get; }
	}
}
