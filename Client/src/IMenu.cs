using System.IO;
using MagnaliumEngine.Data;

/// <summary>
/// A menu under the Gui root's "Menus" child; its name is its GameObject's name.
/// </summary>
public interface IMenu
{
    string name { get; }

    void Open(BinaryReader reader = null, SerializationContext ctx = null);
    void Close();
    bool IsOpen();
}
