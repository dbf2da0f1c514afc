using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace MagnaliumEngine.Data;

public class DataFileManager
{
    /// <summary>
    /// Defines an entry in the data file system.
    /// </summary>
    /// <param name="fileName">The name of the file or directory itself.</param>
    /// <param name="relativePath">The path of the file relative to the file manager root.</param>
    /// <param name="fullPath">The absolute path of the file on the local file system.</param>
    public readonly struct Entry(string fileName, string relativePath, string fullPath)
    {
        public readonly string FileName = fileName;
        /// <summary>
        /// Relative paths are normalised to forward slashes.
        /// </summary>
        public readonly string RelativePath = relativePath.Replace("\\", "/");
        public readonly string FullPath = fullPath;
    }

    readonly string fileDirectoryFullPath;
    string path;

    public DataFileManager(string rootFilePath)
    {
        path = rootFilePath;
        // Resolved once, without a trailing separator, so every containment check compares
        // against the same absolute root.
        fileDirectoryFullPath = Path.TrimEndingDirectorySeparator(Path.GetFullPath(path));
    }

    /// <summary>
    /// Gets the full absolute path to a file.
    /// </summary>
    /// <param name="relativeFilePath">The relative file path specified to the file. Will use the file manager's root path if null.</param>
    public string GetFullPath(string? relativeFilePath)
    {
        // The combined path is normalised before the check, so ".." segments cannot escape the
        // root. A null argument resolves to the root itself.
        var path = Path.GetFullPath(Path.Combine(this.path, relativeFilePath ?? string.Empty));

        // Both sides end in a separator, so a sibling folder whose name starts with the root name
        // does not pass. The comparison ignores case.
        if (!(path + Path.DirectorySeparatorChar).StartsWith(fileDirectoryFullPath + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
            throw new ArgumentException("File must be inside of file manager directory", nameof(relativeFilePath));

        return path.Trim();
    }

    /// <summary>
    /// Retrieves the absolute file paths for files matching the given search criteria.
    /// </summary>
    /// <param name="relativePath">The relative root path to the directory to search for files in. Will use the file manager's root path if null.</param>
    /// <param name="searchPattern">Denotes a specific search pattern that files will be filtered with.</param>
    /// <param name="includeSubfolders">True to also search through subfolders.</param>
    /// <returns>An array of the resulting file paths.</returns>
    public string[] GetFullFilePaths(string? relativePath = null, string searchPattern = "*", bool includeSubfolders = false)
    {
        var fullPath = GetFullPath(relativePath);

        if (!Directory.Exists(fullPath))
            return Array.Empty<string>();

        // A missing directory gives an empty result instead of an exception.
        return Directory.GetFiles(fullPath, searchPattern, includeSubfolders ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly);
    }

    /// <summary>
    /// Retrieves the file entries for files matching the given search criteria.
    /// </summary>
    /// <param name="relativePath">The relative root path to the directory to search for files in. Will use the file manager's root path if null.</param>
    /// <param name="searchPattern">Denotes a specific search pattern that files will be filtered with.</param>
    /// <param name="includeSubfolders">True to also search through subfolders.</param>
    /// <returns>An array of the resulting file entries.</returns>
    public Entry[] GetEntries(string? relativePath = null, string searchPattern = "*", bool includeSubfolders = false)
    {
        var fullPath = GetFullPath(relativePath);

        if (!Directory.Exists(fullPath))
            return Array.Empty<Entry>();

        var filePaths = Directory.GetFiles(fullPath, searchPattern, includeSubfolders ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly);
        var entries = new Entry[filePaths.Length];

        for (var i = 0; i < entries.Length; i++)
        {
            entries[i] = new Entry(
                fileName: Path.GetFileName(filePaths[i]),
                relativePath: filePaths[i].Replace(fileDirectoryFullPath + Path.DirectorySeparatorChar, "", StringComparison.OrdinalIgnoreCase),
                fullPath: filePaths[i]
            );
        }

        return entries;
    }

    /// <summary>
    /// Gets a file entry from an absolute full path.
    /// </summary>
    /// <param name="fullPath">The full absolute path of the file.</param>
    /// <returns>The resulting entry.</returns>
    public Entry GetEntry(string fullPath) => new Entry(
        fileName: Path.GetFileName(fullPath),
        relativePath: fullPath.Replace(fileDirectoryFullPath + Path.DirectorySeparatorChar, "", StringComparison.OrdinalIgnoreCase),
        fullPath: fullPath
    );

    /// <summary>
    /// Retrieves the relative file paths for files matching the given search criteria.
    /// </summary>
    /// <param name="relativePath">The relative root path to the directory to search for files in. Will use the file manager's root path if null.</param>
    /// <param name="searchPattern">Denotes a specific search pattern that files will be filtered with.</param>
    /// <param name="includeSubfolders">True to also search through subfolders.</param>
    /// <returns>An array of the resulting file paths.</returns>
    public string[] GetRelativeFilePaths(string? relativePath = null, string searchPattern = "*", bool includeSubfolders = false)
    {
        var paths = GetFullFilePaths(relativePath, searchPattern, includeSubfolders);

        // Same prefix stripping as GetEntries, then separators become forward slashes. Example:
        // root\Datablocks\A.vkdb becomes Datablocks/A.vkdb.
        return paths.Select(p => p.Replace(fileDirectoryFullPath + Path.DirectorySeparatorChar, "", StringComparison.OrdinalIgnoreCase).Replace(@"\", "/")).ToArray();
    }

    /// <summary>
    /// Retrieves file system info for files matching the given search criteria.
    /// </summary>
    /// <param name="relativePath">The path to the directory to search for files in. Will use the file manager's root path if null.</param>
    /// <param name="searchPattern">Denotes a specific search pattern that files will be filtered with.</param>
    /// <param name="includeSubfolders">True to also search through subfolders.</param>
    /// <returns>An array of the resulting file info.</returns>
    public FileInfo[] GetFileInfo(string? relativePath = null, string searchPattern = "*", bool includeSubfolders = false)
    {
        var paths = GetFullFilePaths(relativePath, searchPattern, includeSubfolders);
        return paths.Select(p => new FileInfo(p)).ToArray();
    }

    /// <summary>
    /// Retrieves the absolute directory paths for directories matching the given search criteria.
    /// </summary>
    /// <param name="relativePath">The relative root path to the directory to search for directories in. Will use the file manager's root path if null.</param>
    /// <param name="searchPattern">Denotes a specific search pattern that directories will be filtered with.</param>
    /// <param name="includeSubfolders">True to also search through subfolders.</param>
    /// <returns>An array of the resulting directory paths.</returns>
    public string[] GetFullDirectoryPaths(string? relativePath = null, string searchPattern = "*", bool includeSubfolders = false)
    {
        var fullPath = GetFullPath(relativePath);

        if (!Directory.Exists(fullPath))
            return Array.Empty<string>();

        return Directory.GetDirectories(fullPath, searchPattern, includeSubfolders ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly);
    }

    /// <summary>
    /// Retrieves the relative directory paths for directories matching the given search criteria.
    /// </summary>
    /// <param name="relativePath">The relative root path to the directory to search for directories in. Will use the file manager's root path if null.</param>
    /// <param name="searchPattern">Denotes a specific search pattern that directories will be filtered with.</param>
    /// <param name="includeSubfolders">True to also search through subfolders.</param>
    /// <returns>An array of the resulting directory paths.</returns>
    public string[] GetRelativeDirectoryPaths(string? relativePath = null, string searchPattern = "*", bool includeSubfolders = false)
    {
        var paths = GetFullDirectoryPaths(relativePath, searchPattern, includeSubfolders);

        return paths.Select(p => p.Replace(fileDirectoryFullPath + Path.DirectorySeparatorChar, "", StringComparison.OrdinalIgnoreCase).Replace(@"\", "/")).ToArray();
    }

    /// <summary>
    /// Retrieves directory system info for directories matching the given search criteria.
    /// </summary>
    /// <param name="relativePath">The path to the directory to search for directories in. Will use the file manager's root path if null.</param>
    /// <param name="searchPattern">Denotes a specific search pattern that directories will be filtered with.</param>
    /// <param name="includeSubfolders">True to also search through subfolders.</param>
    /// <returns>An array of the resulting directory info.</returns>
    public DirectoryInfo[] GetDirectoryInfo(string? relativePath = null, string searchPattern = "*", bool includeSubfolders = false)
    {
        var paths = GetFullDirectoryPaths(relativePath, searchPattern, includeSubfolders);
        return paths.Select(p => new DirectoryInfo(p)).ToArray();
    }

    /// <summary>
    /// Retrieves directory and file system info for files and directories matching the given search criteria.
    /// </summary>
    /// <param name="relativePath">The path to the directory to search for directories and files in. Will use the file manager's root path if null.</param>
    /// <param name="searchPattern">Denotes a specific search pattern that directories and files will be filtered with.</param>
    /// <param name="includeSubfolders">True to also search through subfolders.</param>
    /// <returns>An array of the resulting directory and file info.</returns>
    public FileSystemInfo[] GetFileSystemInfo(string? relativePath = null, string searchPattern = "*", bool includeSubfolders = false) =>
        GetDirectoryInfo(relativePath, searchPattern, includeSubfolders).Union<FileSystemInfo>(GetFileInfo(relativePath, searchPattern, includeSubfolders)).ToArray();

    /// <summary>
    /// Searches for the path to a file of a given name. An asterisk (*) may be used to specify wildcard characters.
    /// </summary>
    /// <param name="fileName">The expected name of the file to search for. An asterisk (*) can be used to search for files the match a certain extension or prefix.</param>
    /// <returns>The path relative to the file manager root.</returns>
    public string? FindRelativePath(string fileName)
    {
        if (string.IsNullOrWhiteSpace(fileName))
            return null;

        // Any folder part of the name narrows the search root, and only the last segment is
        // matched.
        var directoryName = Path.GetDirectoryName(fileName);
        fileName = Path.GetFileName(fileName);

        // Only the given name (or the caller's own wildcards) matches, and subfolders are searched.
        var foundFiles = GetRelativeFilePaths(directoryName, fileName, true);

        if (foundFiles.Length == 0)
            return null;

        if (foundFiles.Length > 1)
            Debug.LogWarning($"Found multiple matches in file name search: {fileName}");

        // With several matches, the first in enumeration order is returned.
        return foundFiles.First();
    }

    /// <summary>
    /// Searches for the path to a file of a given name. An asterisk (*) may be used to specify wildcard characters.
    /// </summary>
    /// <param name="fileName">The expected name of the file to search for. An asterisk (*) can be used to search for files the match a certain extension or prefix.</param>
    /// <returns>The full path.</returns>
    public string? FindFullPath(string fileName)
    {
        var relativePath = FindRelativePath(fileName);
        return relativePath is not null ? GetFullPath(relativePath) : null;
    }

    /// <summary>
    /// Attempts to read the entire content of the file at the given path.
    /// </summary>
    /// <param name="fileName">The relative path to the file.</param>
    /// <returns>The byte data at the specified path, or null if the file doesn't exist.</returns>
    public byte[]? ReadFile(string fileName)
    {
        var filePath = GetFullPath(fileName);

        if (!File.Exists(filePath))
            return null;

        return File.ReadAllBytes(filePath);
    }

    /// <summary>
    /// Attempts to write the raw <paramref name="data"/> to the file at the given <paramref name="fileName"/>.
    /// </summary>
    /// <param name="fileName">The relative path to a file.</param>
    /// <param name="data">The data to write to the file.</param>
    public void WriteFile(string fileName, byte[] data)
    {
        var filePath = GetFullPath(fileName);
        var directory = Path.GetDirectoryName(filePath);

        // Missing parent folders are created so a first save to a new subfolder works.
        if (!Directory.Exists(directory))
            Directory.CreateDirectory(directory!);

        File.WriteAllBytes(filePath, data);
    }

    /// <summary>
    /// Attempts to delete the file at the given <paramref name="fileName"/>, or the directory if no such file exists.
    /// </summary>
    /// <param name="fileName">The relative path to a file or directory.</param>
    public void DeleteFile(string fileName)
    {
        var filePath = GetFullPath(fileName);

        // Any path that is not an existing file is treated as a directory. Directory.Delete
        // without recursion throws if the folder is not empty or does not exist.
        if (!File.Exists(filePath))
        {
            Directory.Delete(filePath);
            return;
        }

        File.Delete(filePath);
    }

    /// <summary>
    /// Creates a new directory with the given name. Fails if the directory already exists.
    /// </summary>
    /// <param name="directoryName">The relative path of the new directory.</param>
    /// <returns>True if the directory was successfully created. Throws an exception if it already exists or lies outside the file manager directory.</returns>
    public bool AddDirectory(string directoryName)
    {
        // Repeats the containment rule from GetFullPath.
        var path = Path.GetFullPath(Path.Combine(this.path, directoryName));

        if (!(path + Path.DirectorySeparatorChar).StartsWith(fileDirectoryFullPath + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
            throw new ArgumentException("Directory must be inside of file manager directory", nameof(directoryName));

        if (Directory.Exists(path))
            throw new ArgumentException($"Directory already exists", nameof(directoryName));

        Directory.CreateDirectory(path);
        return true;
    }

    /// <summary>
    /// Checks if the specified file exists.
    /// </summary>
    /// <param name="fileName">The relative path to a file.</param>
    /// <returns>True if the file exists.</returns>
    public bool FileExists(string fileName)
    {
        var filePath = GetFullPath(fileName);
        return File.Exists(filePath);
    }

    public async Task CreateArchive(Stream stream, string? relativePath = null, string searchPattern = "*", bool includeSubfolders = true)
    {
        // leaveOpen keeps the caller's stream usable. The archive is finalised only on dispose, so
        // the stream is complete only after this method returns.
        using var archive = new System.IO.Compression.ZipArchive(stream, System.IO.Compression.ZipArchiveMode.Create, leaveOpen: true);

        foreach (var fileSystemEntry in GetEntries(relativePath, searchPattern, includeSubfolders))
        {
            // Entry names use the relative path with forward slashes.
            var archiveEntry = archive.CreateEntry(fileSystemEntry.RelativePath);

            using var fileStream = File.OpenRead(fileSystemEntry.FullPath);
            using var entryStream = archiveEntry.Open();

            await fileStream.CopyToAsync(entryStream);
        }
    }
}
