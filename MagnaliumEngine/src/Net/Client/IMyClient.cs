using MagnaliumEngine.Data;

namespace MagnaliumEngine.Net.Client
{
    /// <summary>
    /// The client-side owner of a server connection, with the datablocks it has received.
    /// </summary>
    public interface IMyClient
    {
        DatablockCollection DatablockCollection { get; }
    }
}
