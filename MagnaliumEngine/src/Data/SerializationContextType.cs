namespace MagnaliumEngine.Data;

/// <summary>
/// What a serialization is for.
/// </summary>
public enum SerializationContextType
{
    CopyInMemory,
    WriteToFile,
    ReceiveFromServer,
    TransmitToServer,
    TransmitToClient,
    ReceiveFromClient,
}
