using System;
using System.Threading.Tasks;

namespace MagnaliumEngine.Net.Server
{
    /// <summary>
    /// The transport of one server-side client.
    /// </summary>
    public interface IClientConnection
    {
        bool IsConnected { get; }

        event Action<CommandToServer> CommandReceived;

        /// <summary>
        /// Runs the receive loop until the connection closes.
        /// </summary>
        void HandleConnection(IServer server, IClient client);
        void SendCommand(CommandToClient command);
        Task Disconnect(string? reason = null);
    }
}
