// Stand-in for the Unity engine API, written from this project's callers (not the real engine).
using System;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute
	{
	}

	/// <summary>
	/// AddComponent first adds the listed components when the object lacks them.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
	public sealed class RequireComponent : Attribute
	{
		public RequireComponent(Type requiredComponent)
		{
			Types = new[] { requiredComponent };
		}

		public RequireComponent(Type requiredComponent, Type requiredComponent2)
		{
			Types = new[] { requiredComponent, requiredComponent2 };
		}

		public Type[] Types { get; }
	}
}
