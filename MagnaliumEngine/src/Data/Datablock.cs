using System;
using System.IO;
using System.Linq;
using System.Numerics;

namespace MagnaliumEngine.Data;

/// <summary>
/// Defines a collection of data that remains persisted on disk and replicated between the client and server.
/// <para>
/// This type should not be continually serialized or instantiated, but treated as if it were read-only.
/// </para>
/// </summary>
[TypeCatalog]
public abstract class Datablock : ISerializable
{
    /// <summary>
    /// Unique identifier for this datablock that is scoped to other datablocks of the same type.
    /// </summary>
    public string Name = "Datablock";

    /// <summary>
    /// Written into every header and handed to OnDeserialize, so a subclass can read records saved
    /// under an older layout.
    /// </summary>
    public virtual uint Version => 0;

    protected Datablock() { }

    protected abstract void OnSerialize(BinaryWriter writer, SerializationContext ctx);
    /// <summary>
    /// The version passed in is the one read from the stored header, which can differ from the
    /// current Version.
    /// </summary>
    protected abstract void OnDeserialize(BinaryReader reader, SerializationContext ctx, uint version);

    /// <summary>
    /// Gets the size, in bytes, of this datablock when serialized.
    /// </summary>
    /// <param name="ctx">The serialization context.</param>
    /// <returns>The serialized size in bytes.</returns>
    public long GetSize(SerializationContext ctx)
    {
        // Serializes into a throwaway stream just to measure it, so the cost is a full
        // serialization on every call.
        using var stream = new MemoryStream();
        using var writer = new BinaryWriter(stream);
        Serialize(writer, ctx);

        return stream.Length;
    }

    /// <summary>
    /// Serializes this datablock, its name, and its version to the supplied <paramref name="writer"/>.
    /// </summary>
    /// <param name="writer">The writer to serialize to.</param>
    /// <param name="ctx">The serialization context.</param>
    /// <remarks>
    /// Must be paired with <see cref="Deserialize(BinaryReader, SerializationContext)"/>.
    /// </remarks>
    public void Serialize(BinaryWriter writer, SerializationContext ctx)
    {
        var header = new DatablockHeader(this);
        header.Serialize(writer);

        OnSerialize(writer, ctx);

        // Must run after OnSerialize: the size covers everything from the header start to the
        // current writer position.
        header.UpdateSize(writer);

        Debug.LogVerbose($"Serialized datablock: {header.Name}, v{header.Version}, {header.Size} bytes");
    }

    /// <summary>
    /// Deserializes and updates this datablock using the supplied <paramref name="reader"/>.
    /// </summary>
    /// <param name="reader">The reader to deserialize from.</param>
    /// <param name="ctx">The serialization context.</param>
    public void Deserialize(BinaryReader reader, SerializationContext ctx)
    {
        var header = new DatablockHeader();
        header.Deserialize(reader);

        Debug.LogVerbose($"Deserializing datablock: {header.Name}, v{header.Version}, {header.Size} bytes");

        Name = header.Name ?? string.Empty;
        OnDeserialize(reader, ctx, header.Version);

        // EndPosition is null when the header held no size; otherwise the reader is moved to the
        // recorded end, which skips trailing bytes and also rewinds if OnDeserialize read past the
        // end.
        if (header.EndPosition is not null && reader.BaseStream.Position != header.EndPosition)
        {
            Debug.LogWarning("Unexpected end of datablock...");

            var currentPos = reader.BaseStream.Position;
            reader.BaseStream.Position = header.EndPosition.Value;
            // Negative when OnDeserialize overran the record.
            var delta = reader.BaseStream.Position - currentPos;

            // Skip as needed
            Debug.LogWarning($"Did not read to end of datablock {Name}, skipping {delta} bytes");
        }
    }

    /// <summary>
    /// Only the name is written; the reader resolves it against the collection in its own context.
    /// </summary>
    public static void SerializeReference<T>(T datablock, BinaryWriter writer, SerializationContext ctx) where T : Datablock
    {
        writer.Write(datablock.Name);

        // When copying in memory, the referenced datablock is stored so the matching
        // DeserializeReference can find it by name.
        if (ctx.Type == SerializationContextType.CopyInMemory && !ctx.DatablockCollection.Contains<T>(datablock.Name))
            ctx.DatablockCollection.Store(datablock);
    }

    public static T DeserializeReference<T>(BinaryReader reader, SerializationContext ctx) where T : Datablock
    {
        var name = reader.ReadString();

        // A missing reference is a hard failure rather than a null field.
        return ctx.DatablockCollection.Fetch<T>(name) ?? throw new InvalidDataException($"Could not find {typeof(T).Name} datablock named {name}");
    }
}
