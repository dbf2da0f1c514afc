using System;
using System.IO;

namespace MagnaliumEngine.Data;

/// <summary>
/// Defines the header information for a serialized datablock.
/// </summary>
public class DatablockHeader
{
    private string name = string.Empty;
    private uint version = 0;
    /// <summary>
    /// Recorded at the start of the header so Size includes the header itself.
    /// </summary>
    private long? startPosition;
    /// <summary>
    /// Position of the size placeholder, revisited by UpdateSize.
    /// </summary>
    private long? sizePosition;
    private long? size;

    /// <summary>
    /// The name of this datablock.
    /// </summary>
    public string Name => name;

    /// <summary>
    /// This datablocks version.
    /// </summary>
    public uint Version => version;

    /// <summary>
    /// The size, in bytes, of the datablock.
    /// </summary>
    public long? Size => size;

    /// <summary>
    /// The start position in the stream the datablock resides.
    /// </summary>
    public long? StartPosition => startPosition;

    /// <summary>
    /// The end position in the stream the datablock resides.
    /// </summary>
    public long? EndPosition => startPosition + size;

    public DatablockHeader() { }

    public DatablockHeader(Datablock datablock)
    {
        name = datablock.Name;
        version = datablock.Version;
    }

    public void Serialize(BinaryWriter writer)
    {
        // Taken before the name check, so a failed write still leaves the start marked.
        startPosition = writer.BaseStream.Position;

        if (string.IsNullOrWhiteSpace(name))
            throw new InvalidDataException("Cannot serialize a datablock header with no name");

        writer.Write(name);
        writer.Write(version);
        sizePosition = writer.BaseStream.Position;

        // Will be overwritten by UpdateSize
        writer.Write(0L);
    }

    /// <summary>
    /// Requires a seekable stream and a prior Serialize call on this instance; the writer position
    /// is restored afterwards.
    /// </summary>
    public void UpdateSize(BinaryWriter writer)
    {
        var pos = writer.BaseStream.Position;

        if (startPosition is null || sizePosition is null)
            throw new InvalidDataException("Cannot calculate size with no start or size positions marked");

        size = writer.BaseStream.Position - startPosition.Value;

        writer.BaseStream.Position = sizePosition.Value;
        writer.Write(size.Value);
        writer.BaseStream.Position = pos;
    }

    public void Deserialize(BinaryReader reader)
    {
        startPosition = reader.BaseStream.Position;

        name = reader.ReadString();
        version = reader.ReadUInt32();
        sizePosition = reader.BaseStream.Position;
        size = reader.ReadInt64();

        // Smallest possible header: a length-prefixed name of at least one byte plus one content
        // byte, the uint version and the long size. Example: 2 + 4 + 8 = 14 bytes.
        if (Size < 2 + sizeof(uint) + sizeof(long))
            throw new InvalidDataException("Invalid datablock size");
    }
}
