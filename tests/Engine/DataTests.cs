/*
 * Tests for file storage under a root folder, zip archiving, and datablock serialization and
 * persistence. TempDir gives each test its own temporary folder and deletes it with its contents
 * on Dispose, so the using declarations clean up even when an assertion fails. The file tests use
 * root-relative paths with forward slashes and check that paths escaping the root are refused. The
 * datablock tests round-trip EngineTestBlock through in-memory streams, and the manager tests
 * reload blocks through a second manager reading the same folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using MagnaliumEngine.Data;
using Xunit;

namespace Tests.Engine;

sealed class TempDir : IDisposable
{
    /// <summary>
    /// A new GUID for each instance keeps tests from sharing a folder.
    /// </summary>
    public readonly string Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "engine-tests-" + Guid.NewGuid());
    public TempDir() => Directory.CreateDirectory(Path);
    public void Dispose() => Directory.Delete(Path, true);
}

public class DataFileTests
{
    /// <summary>
    /// This seeds one file in a subfolder and one at the root; both file tests rely on exactly
    /// these two.
    /// </summary>
    static DataFileManager Files(TempDir dir)
    {
        var files = new DataFileManager(dir.Path);
        files.WriteFile("Datablocks/A.vkdb", [1, 2, 3]); // creates the missing folder
        files.WriteFile("notes.txt", [9]);
        return files;
    }

    [Fact]
    public void Files_WriteReadListFindDelete_WithRootRelativePaths()
    {
        using var dir = new TempDir();
        var files = Files(dir);
        Assert.Equal([1, 2, 3], files.ReadFile("Datablocks/A.vkdb"));
        // A null folder, the pattern "*" and recursion list every file. Order sorts the paths
        // because the order of enumeration is not fixed.
        Assert.Equal(new[] { "Datablocks/A.vkdb", "notes.txt" }, files.GetRelativeFilePaths(null, "*", true).Order());
        // Listing a single folder still returns paths relative to the root, not to that folder.
        Assert.Equal(new[] { "Datablocks/A.vkdb" }, files.GetRelativeFilePaths("Datablocks"));
        Assert.Equal("Datablocks/A.vkdb", Assert.Single(files.GetEntries("Datablocks")).RelativePath);
        files.WriteFile("BA.vkdb", [0]); // found first, but only ends with the name
        Assert.Equal("Datablocks/A.vkdb", files.FindRelativePath("A.vkdb"));

        Assert.True(files.AddDirectory("Empty"));
        // Adding a directory that already exists throws rather than returning false.
        Assert.Throws<ArgumentException>(() => files.AddDirectory("Empty"));
        files.DeleteFile("Datablocks/A.vkdb");
        // DeleteFile also removes an empty directory.
        files.DeleteFile("Empty");
        Assert.False(files.FileExists("Datablocks/A.vkdb"));
        // Datablocks stays listed after its only file is deleted.
        Assert.Equal(new[] { "Datablocks" }, files.GetRelativeDirectoryPaths());
    }

    [Fact]
    public async Task Archive_StoresFilesUnderRelativeNames()
    {
        using var dir = new TempDir();
        using var stream = new MemoryStream();
        await Files(dir).CreateArchive(stream);
        stream.Position = 0;
        using var zip = new ZipArchive(stream, ZipArchiveMode.Read);
        // Entry names are root-relative with forward slashes, matching what GetRelativeFilePaths
        // returns.
        Assert.Equal(new[] { "Datablocks/A.vkdb", "notes.txt" }, zip.Entries.Select(e => e.FullName).Order());
        var content = new MemoryStream();
        zip.GetEntry("Datablocks/A.vkdb")!.Open().CopyTo(content);
        Assert.Equal([1, 2, 3], content.ToArray());
    }

    [Fact]
    public void PathsOutsideTheRoot_AreRefused()
    {
        using var dir = new TempDir(); // the root is a subfolder, so an escape still lands in dir
        var files = new DataFileManager(Path.Combine(dir.Path, "root"));
        Assert.Throws<ArgumentException>(() => files.WriteFile("../x", new byte[1]));
        Assert.Throws<ArgumentException>(() => files.AddDirectory("../x"));
        Assert.Throws<ArgumentException>(() => files.WriteFile("../rootx/y", new byte[1])); // a sibling sharing the root's name
        Assert.Throws<ArgumentException>(() => files.AddDirectory("../rootx"));
        // None of the refused calls may have created anything beside the root.
        Assert.False(Path.Exists(Path.Combine(dir.Path, "x")) || Path.Exists(Path.Combine(dir.Path, "rootx")));
    }
}

// Public with a parameterless ctor: DatablockManager.LoadAll finds it by short name and creates it.
public class EngineTestBlock : Datablock
{
    public int Value;
    public EngineTestBlock? Other;
    /// <summary>
    /// This records the version that OnDeserialize received, so a test can check it matches the
    /// written one.
    /// </summary>
    public uint ReadVersion;
    public bool SkipReading; // like an old reader meeting a newer layout
    /// <summary>
    /// This value is written into the header and passed back to OnDeserialize.
    /// </summary>
    public override uint Version => 3;

    protected override void OnSerialize(BinaryWriter w, SerializationContext ctx)
    {
        w.Write(Value);
        w.Write(Other is not null);
        // The presence flag written just before tells the reader whether a reference follows.
        if (Other is not null) SerializeReference(Other, w, ctx);
    }

    protected override void OnDeserialize(BinaryReader r, SerializationContext ctx, uint version)
    {
        // Returning without reading the body leaves Deserialize to move the stream to the end of
        // the record.
        if (SkipReading) return;
        (ReadVersion, Value) = (version, r.ReadInt32());
        if (r.ReadBoolean()) Other = DeserializeReference<EngineTestBlock>(r, ctx);
    }
}

public class DatablockTests
{
    /// <summary>
    /// Blocks are serialized back to back into one stream, which is then rewound so reading starts
    /// at the first header.
    /// </summary>
    static BinaryReader Write(SerializationContext ctx, params Datablock[] blocks)
    {
        var writer = new BinaryWriter(new MemoryStream());
        foreach (var block in blocks) block.Serialize(writer, ctx);
        writer.BaseStream.Position = 0;
        return new BinaryReader(writer.BaseStream);
    }

    [Fact]
    public void Datablock_RoundTripsWithHeaderNameVersionAndSize()
    {
        var ctx = SerializationContext.Copy;
        var block = new EngineTestBlock { Name = "Iron", Value = 42 };
        var reader = Write(ctx, block);
        // GetSize predicts the length of the whole record, header included, so for a single block
        // it equals the stream length.
        Assert.Equal(reader.BaseStream.Length, block.GetSize(ctx));
        var header = new DatablockHeader();
        header.Deserialize(reader);
        // The header can be read on its own, without knowing the block type; its Size covers the
        // whole record.
        Assert.Equal(("Iron", 3u, reader.BaseStream.Length), (header.Name, header.Version, header.Size!.Value));

        reader.BaseStream.Position = 0;
        var copy = new EngineTestBlock();
        copy.Deserialize(reader, ctx);
        Assert.Equal(("Iron", 42, 3u), (copy.Name, copy.Value, copy.ReadVersion));
    }

    [Fact]
    public void Deserialize_SkipsUnreadBytesToTheRecordEnd_AndANamelessBlockIsRefused()
    {
        var ctx = SerializationContext.Copy;
        var reader = Write(ctx, new EngineTestBlock { Name = "A", Value = 1 }, new EngineTestBlock { Name = "B", Value = 2 });
        // This reads nothing of the first record, yet the stream must end up at the start of the
        // second record for the next read to get B.
        new EngineTestBlock { SkipReading = true }.Deserialize(reader, ctx);
        var second = new EngineTestBlock();
        second.Deserialize(reader, ctx);
        Assert.Equal(("B", 2), (second.Name, second.Value));
        // A name of only whitespace is refused while writing, with InvalidDataException.
        Assert.Throws<InvalidDataException>(() => Write(ctx, new EngineTestBlock { Name = " " }));
    }

    [Fact]
    public void Collection_StoreFetchRemove_RaiseEvents()
    {
        var collection = new DatablockCollection();
        var events = new List<string>();
        collection.DatablockStored += (t, d) => events.Add($"stored {t.Name} {d.Name}");
        collection.DatablockRemoved += (t, d) => events.Add($"removed {t.Name} {d.Name}");
        var iron = new EngineTestBlock { Name = "Iron" };
        collection.Store(iron);
        Assert.Same(iron, collection.Fetch<EngineTestBlock>("Iron"));
        Assert.True(collection.Remove<EngineTestBlock>("Iron"));
        // Removing a block that is not there returns false and raises no second event.
        Assert.False(collection.Remove<EngineTestBlock>("Iron"));
        Assert.Equal(new[] { "stored EngineTestBlock Iron", "removed EngineTestBlock Iron" }, events);
    }

    [Fact]
    public void Manager_SavesOneFilePerType_AndANewManagerLoadsItBack()
    {
        using var dir = new TempDir();
        var files = new DataFileManager(dir.Path);
        var manager = new DatablockManager(files);
        manager.Store(new EngineTestBlock { Name = "Iron", Value = 7 });
        manager.Store(new EngineTestBlock { Name = "Gold", Value = 9 });
        // Both blocks of one type go into a single file named after the type.
        Assert.Equal(new[] { "Datablocks/EngineTestBlock.vkdb" }, files.GetRelativeFilePaths("Datablocks"));
        files.WriteFile("Datablocks/Broken.vkdb", [1, 2, 3]); // skipped, must not stop the load

        // A new manager over a new file manager has nothing cached, so the values must come from
        // disk.
        var reloaded = new DatablockManager(new DataFileManager(dir.Path));
        reloaded.LoadAll();
        Assert.Equal((7, 9), (reloaded.Fetch<EngineTestBlock>("Iron")!.Value, reloaded.Fetch<EngineTestBlock>("Gold")!.Value));
    }

    [Fact]
    public void References_ResolveOnlyThroughTheContextCollection()
    {
        var bar = new EngineTestBlock { Name = "Bar", Other = new() { Name = "Ore" } };
        var copy = SerializationContext.Copy; // new collection per access, so keep one
        var read = new EngineTestBlock();
        read.Deserialize(Write(copy, bar), copy);
        // Under the Copy context, the reference comes back as the very same Ore instance.
        Assert.Same(bar.Other, read.Other);

        var file = SerializationContext.WriteToFile(new DatablockCollection()); // stores nothing
        var reader = Write(file, bar);
        // The file context's collection does not hold Ore, so the reference cannot resolve and
        // reading throws.
        Assert.Throws<InvalidDataException>(() => new EngineTestBlock().Deserialize(reader, file));
    }
}
