using MagnaliumEngine.Data;

namespace MagnaliumEngine.Net.Server
{
    /// <summary>
    /// A server, holding the datablocks that are authoritative for its clients.
    /// </summary>
    public interface IServer
    {
        DatablockCollection DatablockCollection { get; }
    }
}
