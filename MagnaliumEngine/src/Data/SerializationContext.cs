using MagnaliumEngine.Net.Client;
using MagnaliumEngine.Net.Server;

namespace MagnaliumEngine.Data;

/// <summary>
/// Tells a serialization what it is for and which datablock collection resolves datablock
/// references by name.
/// </summary>
public class SerializationContext
{
    public SerializationContextType Type { get; private set; }
    public DatablockCollection DatablockCollection { get; private set; }

    SerializationContext(SerializationContextType type, DatablockCollection datablockCollection)
    {
        Type = type;
        DatablockCollection = datablockCollection;
    }

    /// <summary>
    /// A new context with an empty collection on each access: references written with it are
    /// stored in that collection so the same context reads them back.
    /// </summary>
    public static SerializationContext Copy => new(SerializationContextType.CopyInMemory, new DatablockCollection());

    public static SerializationContext WriteToFile(DatablockCollection collection) => new(SerializationContextType.WriteToFile, collection);
    public static SerializationContext ReceiveFromServer(IMyClient client) => new(SerializationContextType.ReceiveFromServer, client.DatablockCollection);
    public static SerializationContext TransmitToServer(IMyClient client) => new(SerializationContextType.TransmitToServer, client.DatablockCollection);
    public static SerializationContext TransmitToClient(IServer server, IClient client) => new(SerializationContextType.TransmitToClient, server.DatablockCollection);
    public static SerializationContext ReceiveFromClient(IServer server, IClient client) => new(SerializationContextType.ReceiveFromClient, server.DatablockCollection);
}
