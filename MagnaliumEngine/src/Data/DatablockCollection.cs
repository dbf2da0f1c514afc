/*
 * Keeps datablocks in memory grouped first by their runtime type and then by name, so blocks of
 * different types may share a name, while storing a second block of the same type and name
 * replaces the first. Store, Fetch, FetchAll, Remove and Contains all go through one per-type
 * dictionary lookup, and within this class only Store creates a missing per-type dictionary. Store
 * and a successful Remove raise their events after the dictionary has changed, so a handler sees
 * the new state.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MagnaliumEngine.Data;

public class DatablockCollection
{
    /// <summary>
    /// Builds a new outer dictionary on every read, so types stored later do not appear in it,
    /// while the inner dictionaries are the live ones cast to read-only and still reflect later
    /// changes within a type.
    /// </summary>
    public IReadOnlyDictionary<Type, IReadOnlyDictionary<string, Datablock>> Types =>
        datablockDictionaries.ToDictionary(kvp => kvp.Key, kvp => (IReadOnlyDictionary<string, Datablock>)kvp.Value);

    /// <summary>
    /// Evaluated on every access, so a caller that needs one context across a loop should hold it
    /// in a local.
    /// </summary>
    public SerializationContext StorageContext => SerializationContext.WriteToFile(this);

    public event Action<Type, Datablock>? DatablockStored;
    public event Action<Type, Datablock>? DatablockRemoved;

    readonly Dictionary<Type, Dictionary<string, Datablock>> datablockDictionaries = new();

    protected Dictionary<string, Datablock>? GetDatablockDictionary(Type datablockType, bool createIfMissing)
    {
        if (datablockDictionaries.ContainsKey(datablockType))
            return datablockDictionaries[datablockType];

        else if (createIfMissing)
            return datablockDictionaries[datablockType] = new();

        else
            return null;
    }

    public void Store(Datablock datablock)
    {
        if (datablock.Name is null)
            throw new ArgumentException("Cannot store datablocks with null names", nameof(datablock));

        // The key is the exact runtime type, not a base type, so a block of a derived type is not
        // found by Fetch or Contains for its base type.
        var datablockType = datablock.GetType();
        var dict = GetDatablockDictionary(datablockType, true)!;
        // Assigning through the indexer overwrites a block with the same name without error, and
        // the stored event fires in both cases.
        dict[datablock.Name] = datablock;

        DatablockStored?.Invoke(datablockType, datablock);
    }

    public Datablock? Fetch(Type datablockType, string datablockName)
    {
        // Passing false creates no empty per-type dictionary for a type never stored.
        var dict = GetDatablockDictionary(datablockType, false);

        if (dict is null)
            return null;

        return dict.TryGetValue(datablockName, out var datablock) ? datablock : null;
    }

    public Datablock[] FetchAll(Type datablockType, Func<Datablock, bool>? predicate = null)
    {
        var dict = GetDatablockDictionary(datablockType, false);

        if (dict is null || dict.Count == 0)
            return Array.Empty<Datablock>();

        else
        {
            var result = new List<Datablock>();
            // A null predicate becomes one that accepts every block.
            result.AddRange(dict.Values.Where(predicate ?? (d => true)));

            return result.ToArray();
        }
    }
    public T? Fetch<T>(string datablockName) where T : Datablock =>
        Fetch(typeof(T), datablockName) as T;

    /// <summary>
    /// When the predicate is null, the null-conditional call yields null and the ?? turns it into
    /// true, so every block is kept.
    /// </summary>
    public T[] FetchAll<T>(Func<T, bool>? predicate = null) where T : Datablock =>
        FetchAll(typeof(T), d => predicate?.Invoke((T)d) ?? true).OfType<T>().ToArray();

    public bool Remove(Type datablockType, string datablockName)
    {
        var dict = GetDatablockDictionary(datablockType, false);

        // TryGetValue comes first so that the removed block can be passed to the removal event.
        if (dict is null || !dict.TryGetValue(datablockName, out var datablock))
            return false;

        var removed = dict.Remove(datablockName);

        if (removed)
            DatablockRemoved?.Invoke(datablockType, datablock);

        return removed;
    }

    public bool Remove<T>(string datablockName) where T : Datablock =>
        Remove(typeof(T), datablockName);

    public bool Contains(Type datablockType, string datablockName)
    {
        var dict = GetDatablockDictionary(datablockType, false);

        return dict is not null && dict.ContainsKey(datablockName);
    }

    public bool Contains<T>(string datablockName) where T : Datablock =>
        Contains(typeof(T), datablockName);
}
