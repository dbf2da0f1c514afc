/*
 * Groups serializable items into named lists and keeps each list free of items that are equal by
 * Equals. Reading through GetCollection never creates a key, but AddCollection and AddToCollection
 * do. Serialize writes the list count and then each key, item count and items. Deserialize clears
 * everything first and rebuilds through AddToCollection, so equal items that were written to one
 * list collapse into one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace MagnaliumEngine.Data;

/// <summary>
/// Defines some collection of data within multiple collections that can be indexed and queried.
/// </summary>
public class IndexedCollection<T> : ISerializable where T : ISerializable
{
    readonly Dictionary<string, List<T>> collections = new();

    public IReadOnlyDictionary<string, IReadOnlyList<T>> GetCollections() =>
        collections.ToDictionary(kvp => kvp.Key, kvp => (IReadOnlyList<T>)kvp.Value);

    List<T>? GetCollection(string key, bool createIfMissing)
    {
        if (collections.ContainsKey(key))
            return collections[key];
        else if (createIfMissing)
            return collections[key] = new();

        return null;
    }

    /// <summary>
    /// A missing key yields a new empty list that is not stored.
    /// </summary>
    public IReadOnlyList<T> GetCollection(string key) => GetCollection(key, false) ?? new List<T>();
    /// <summary>
    /// An existing list is kept together with its items.
    /// </summary>
    public void AddCollection(string key) => GetCollection(key, true);
    public bool RemoveCollection(string key) => collections.Remove(key);

    public void AddToCollection(string key, T item)
    {
        var collection = GetCollection(key, true)!;

        // List.Contains is a linear scan using Equals, so each add costs time in proportion to the
        // list length.
        if (collection.Contains(item))
            return;

        collection.Add(item);
    }

    public bool RemoveFromCollection(string key, T item)
    {
        var collection = GetCollection(key, false);
        // Returns false for a missing key. Removing the last item leaves its key in place with an
        // empty list.
        return collection?.Remove(item) ?? false;
    }

    public void Clear() => collections.Clear();

    public void Serialize(BinaryWriter writer, SerializationContext ctx)
    {
        writer.Write(collections.Count);

        foreach (var kvp in collections)
        {
            writer.Write(kvp.Key);
            writer.Write(kvp.Value.Count);

            foreach (var item in kvp.Value)
                item.Serialize(writer, ctx);
        }
    }

    public void Deserialize(BinaryReader reader, SerializationContext ctx)
    {
        Clear();

        var collectionCount = reader.ReadInt32();

        for (var i = 0; i < collectionCount; i++)
        {
            var key = reader.ReadString();
            var itemCount = reader.ReadInt32();

            for (var j = 0; j < itemCount; j++)
            {
                // T needs a parameterless constructor; value types also satisfy this call.
                var item = (T)Activator.CreateInstance(typeof(T))!;
                item.Deserialize(reader, ctx);

                AddToCollection(key, item);
            }
        }
    }
}
