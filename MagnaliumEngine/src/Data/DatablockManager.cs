/*
 * Persists a datablock collection as one file per datablock type in the Datablocks folder of a
 * DataFileManager. Each file holds the type name, a block count and then each block with its
 * header: Save writes this layout and LoadDatablockFile reads it back. The constructor subscribes
 * to the store and remove events, so each Store or Remove rewrites the whole file for that type
 * unless SuppressSave is set. Loading fills the per-type dictionaries directly, so it raises no
 * events and triggers no saves.
 */
using System;
using System.IO;
using System.Linq;

namespace MagnaliumEngine.Data;

/// <summary>
/// Provides management operations to read, write, and allocate datablocks.
/// </summary>
public class DatablockManager : DatablockCollection
{
    public const string DatablockDirectoryName = "Datablocks";
    public const string DatablockFileExtension = ".vkdb";

    readonly DataFileManager dataFileManager;

    public DatablockManager(DataFileManager dataFileManager)
    {
        this.dataFileManager = dataFileManager;

        DatablockStored += OnDatablockStored;
        DatablockRemoved += OnDatablockRemoved;
    }

    /// <summary>
    /// Only skips the event-driven saves; explicit Save and SaveAll still write, so a batch of
    /// changes can be made with this set and then saved once.
    /// </summary>
    public bool SuppressSave { get; set; }

    void OnDatablockStored(Type datablockType, Datablock datablock)
    {
        if (SuppressSave)
            return;

        Save(datablockType);
    }

    void OnDatablockRemoved(Type datablockType, Datablock datablock)
    {
        if (SuppressSave)
            return;

        Save(datablockType);
    }

    public void LoadAll()
    {
        // Only the top level of the folder is searched, because subfolders are off by default. A
        // file that fails to load is logged and skipped, and the remaining files still load.
        var files = dataFileManager.GetRelativeFilePaths(DatablockDirectoryName, $"*{DatablockFileExtension}");

        foreach (var file in files)
        {
            try
            {
                LoadDatablockFile(file);
            }
            catch (Exception e)
            {
                Debug.LogError($"Error reading datablocks file: {file}\r\n{e}");
            }
        }
    }

    public void LoadDatablockFile(string relativeFilePath)
    {
        var data = dataFileManager.ReadFile(relativeFilePath);

        if (data is null || data.Length == 0)
            throw new InvalidDataException($"Invalid datablock file: '{relativeFilePath}'");

        Debug.LogVerbose($"Loading datablock file: {relativeFilePath} ({data.Length} bytes)");

        using var stream = new MemoryStream(data);
        using var reader = new BinaryReader(stream);

        // The first string is the short type name written by Save. An unknown name throws before
        // any block is read.
        var datablockTypeName = reader.ReadString();
        var datablockType = TypeCatalog.GetType<Datablock>(datablockTypeName) ?? throw new InvalidDataException($"Datablock type not found: {datablockTypeName}");

        var dict = GetDatablockDictionary(datablockType, true)!;

        var datablockCount = reader.ReadInt32();

        for (var i = 0; i < datablockCount; i++)
        {
            // Each concrete type needs a parameterless constructor that Activator can call,
            // otherwise this throws.
            var datablock = (Datablock)Activator.CreateInstance(datablockType)!;
            datablock.Deserialize(reader, StorageContext);

            // A block whose name is already present, whether from an earlier file or from memory,
            // is replaced.
            dict[datablock.Name] = datablock;
        }
    }

    public void Save(Type datablockType)
    {
        var dict = GetDatablockDictionary(datablockType, false);

        if (dict is null)
            return;

        var storageCtx = StorageContext;

        using var stream = new MemoryStream();
        using var writer = new BinaryWriter(stream);

        // The file name uses the same short type name, so a type named Item is written to
        // Datablocks/Item.vkdb.
        writer.Write(datablockType.Name);
        writer.Write(dict.Count());

        foreach (var datablock in dict.Values)
            datablock.Serialize(writer, storageCtx);

        // WriteFile creates the Datablocks folder if it does not exist.
        dataFileManager.WriteFile($"{DatablockDirectoryName}/{datablockType.Name}{DatablockFileExtension}", stream.ToArray());
    }

    public void SaveAll()
    {
        // Types returns a snapshot, so writing files during the loop does not disturb the
        // enumeration.
        foreach (var type in Types.Keys)
            Save(type);
    }
}
