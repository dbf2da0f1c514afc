using System;

namespace MagnaliumEngine.Data;

/// <summary>
/// Marks a base class whose subclasses are looked up by their short name through
/// <see cref="TypeCatalog"/>.
/// </summary>
[AttributeUsage(AttributeTargets.Class, Inherited = false)]
public class TypeCatalogAttribute : Attribute
{
}
