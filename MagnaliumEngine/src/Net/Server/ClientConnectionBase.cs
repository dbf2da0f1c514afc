using System;
using System.Threading.Tasks;

namespace MagnaliumEngine.Net.Server
{
    /// <summary>
    /// The receive loop shared by the transports: each command read is raised until
    /// <see cref="ProcessCommand"/> returns null.
    /// </summary>
    public abstract class ClientConnectionBase : IClientConnection
    {
        public abstract string RemoteIpAddress { get; }
        public abstract bool IsConnected { get; }

        public event Action<CommandToServer> CommandReceived;

        public void HandleConnection(IServer server, IClient client)
        {
            CommandToServer command;

            while ((command = ProcessCommand(server, client)) is not null)
                CommandReceived?.Invoke(command);
        }

        /// <summary>
        /// Reads one command, or returns null when the connection closes.
        /// </summary>
        protected abstract CommandToServer ProcessCommand(IServer server, IClient client);
        public abstract void SendCommand(CommandToClient command);
        public abstract Task Disconnect(string? reason = null);
    }
}
