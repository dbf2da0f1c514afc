using System.IO;

namespace MagnaliumEngine.Data;

/// <summary>
/// An object that writes itself to a stream and reads itself back in the same order.
/// </summary>
public interface ISerializable
{
    void Serialize(BinaryWriter writer, SerializationContext ctx);
    void Deserialize(BinaryReader reader, SerializationContext ctx);
}
