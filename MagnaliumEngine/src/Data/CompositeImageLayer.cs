using System.IO;

namespace MagnaliumEngine.Data;

/// <summary>
/// One image drawn into a composite image, above the layers with a lower draw order; tinted with
/// Color when Colorize is set.
/// </summary>
public struct CompositeImageLayer
{
    public CompositeImageLayer() { }

    public string ImageName { get; set; } = string.Empty;
    public int DrawOrder { get; set; }
    public bool Colorize { get; set; }
    public ColorRgb24? Color { get; set; }

    public readonly void Serialize(BinaryWriter writer, SerializationContext ctx)
    {
        writer.Write(ImageName);
        writer.Write(DrawOrder);
        writer.Write(Colorize);
    }

    public void Deserialize(BinaryReader reader, SerializationContext ctx)
    {
        ImageName = reader.ReadString();
        DrawOrder = reader.ReadInt32();
        Colorize = reader.ReadBoolean();
    }
}
