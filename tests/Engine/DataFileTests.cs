using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using MagnaliumEngine.Data;
using Xunit;

namespace Tests.Engine;

sealed class TempDir : IDisposable
{
    public readonly string Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "engine-tests-" + Guid.NewGuid());
    public TempDir() => Directory.CreateDirectory(Path);
    public void Dispose() { if (Directory.Exists(Path)) Directory.Delete(Path, true); }
}

public class DataFileTests
{
    [Fact]
    public void Files_WriteReadListFindDelete_WithRootRelativePaths()
    {
        using var dir = new TempDir();
        var files = new DataFileManager(dir.Path);
        files.WriteFile("Datablocks/A.vkdb", new byte[] { 1, 2, 3 }); // creates the missing folder
        files.WriteFile("notes.txt", new byte[] { 9 });

        Assert.Equal(new byte[] { 1, 2, 3 }, files.ReadFile("Datablocks/A.vkdb"));
        Assert.Null(files.ReadFile("missing.txt"));
        Assert.Equal(new[] { "Datablocks/A.vkdb", "notes.txt" },
            files.GetRelativeFilePaths(null, "*", true).OrderBy(p => p, StringComparer.Ordinal));
        Assert.Equal(new[] { "Datablocks/A.vkdb" }, files.GetRelativeFilePaths("Datablocks"));
        var entry = Assert.Single(files.GetEntries("Datablocks"));
        Assert.Equal("Datablocks/A.vkdb", entry.RelativePath);
        Assert.Equal("Datablocks/A.vkdb", files.FindRelativePath("A.vkdb"));
        Assert.Null(files.FindRelativePath("B.vkdb"));

        Assert.True(files.AddDirectory("Empty"));
        Assert.Throws<ArgumentException>(() => files.AddDirectory("Empty"));
        files.DeleteFile("Datablocks/A.vkdb");
        files.DeleteFile("Empty");
        Assert.False(files.FileExists("Datablocks/A.vkdb"));
        Assert.Equal(new[] { "Datablocks" }, files.GetRelativeDirectoryPaths());
    }

    [Fact]
    public async Task Archive_StoresFilesUnderRelativeNames()
    {
        using var dir = new TempDir();
        var files = new DataFileManager(dir.Path);
        files.WriteFile("Datablocks/A.vkdb", new byte[] { 1, 2, 3 });
        files.WriteFile("notes.txt", new byte[] { 9 });

        using var stream = new MemoryStream();
        await files.CreateArchive(stream);
        stream.Position = 0;
        using var zip = new ZipArchive(stream, ZipArchiveMode.Read);
        Assert.Equal(new[] { "Datablocks/A.vkdb", "notes.txt" },
            zip.Entries.Select(e => e.FullName).OrderBy(n => n, StringComparer.Ordinal));
        using var content = new MemoryStream();
        using (var entry = zip.GetEntry("Datablocks/A.vkdb")!.Open()) entry.CopyTo(content);
        Assert.Equal(new byte[] { 1, 2, 3 }, content.ToArray());
    }

    [Fact]
    public void PathsOutsideTheRoot_AreRefused()
    {
        using var dir = new TempDir(); // the root is a subfolder, so an escape would still land in dir
        var files = new DataFileManager(Path.Combine(dir.Path, "root"));
        Assert.Throws<ArgumentException>(() => files.WriteFile("../x", new byte[1]));
        Assert.Throws<ArgumentException>(() => files.AddDirectory("../x"));
        Assert.False(Path.Exists(Path.Combine(dir.Path, "x")));
    }
}
