using System.IO;
using MagnaliumEngine.Data;

/// <summary>
/// A screen under the Gui root that the server can open by name with data.
/// </summary>
public interface IGui
{
    void Open(BinaryReader reader, SerializationContext ctx);
    void Close();
    void OnEscape();
}
