using System;
using System.Collections.Concurrent;
using System.Linq;

namespace MagnaliumEngine.Data;

/// <summary>
/// Finds a type by its short name (as written by <c>GetType().Name</c>) among the types that
/// derive from a base type, in every loaded assembly.
/// </summary>
public static class TypeCatalog
{
    static readonly ConcurrentDictionary<(Type, string), Type> types = new();

    /// <returns>The type, or null when no type of that name derives from <typeparamref name="TBase"/>.</returns>
    public static Type GetType<TBase>(string typeName)
    {
        if (types.TryGetValue((typeof(TBase), typeName), out var found))
            return found;

        found = AppDomain.CurrentDomain.GetAssemblies()
            .Where(a => !a.IsDynamic)
            .SelectMany(a => { try { return a.GetTypes(); } catch (System.Reflection.ReflectionTypeLoadException e) { return e.Types.Where(t => t is not null); } })
            .FirstOrDefault(t => t.Name == typeName && typeof(TBase).IsAssignableFrom(t));

        // Only hits are kept, so a type from an assembly loaded later can still be found.
        if (found is not null)
            types[(typeof(TBase), typeName)] = found;

        return found;
    }
}
