using MagnaliumEngine.Data;
using System;
using System.IO;
using System.Threading.Tasks;

namespace MagnaliumEngine.Net.Server
{
    /// <summary>
    /// The server's view of one connected client.
    /// </summary>
    public interface IClient
    {
        int InstanceId { get; }
        IServer Server { get; }

        event Action<CommandToServer> CommandReceived;

        /// <summary>
        /// Blocks for the life of the connection.
        /// </summary>
        void HandleConnection(IServer server);
        Task Disconnect(string reason = null);
        void SendCommand(string commandName, Action<BinaryWriter, SerializationContext> dataWriter = null);
        void SendMessage(string message, string tags);
    }
}
