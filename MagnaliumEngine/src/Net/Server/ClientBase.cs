/*
 * Server-side representation of one connected client. It wraps a connection, relays the commands
 * that connection reports through its own CommandReceived event while HandleConnection runs, and
 * builds outgoing commands whose payload writers also get this client's transmit serialization
 * context. Each instance takes a sequential id from a static counter, and its two serialization
 * contexts are created on first use.
 */
using MagnaliumEngine.Data;
using System;
using System.IO;
using System.Net.WebSockets;
using System.Threading.Tasks;

namespace MagnaliumEngine.Net.Server
{
    public class ClientBase : IClient
    {
        public ClientBase(IClientConnection connection, IServer server, string version)
        {
            this.connection = connection;
            this.server = server;
            this.version = version;
            // Ids start at 0 and increase by one for each instance created in the process.
            InstanceId = nextInstanceId++;
        }
        private static int nextInstanceId = 0;

        /// <summary>
        /// Created on first access and reused afterwards, so the context is built only after the
        /// constructor has stored server.
        /// </summary>
        public SerializationContext TransmitToClientContext => transmitToClientContext ??= SerializationContext.TransmitToClient(server, this);
        private SerializationContext transmitToClientContext;
        public SerializationContext ReceiveFromClientContext => receiveFromClientContext ??= SerializationContext.ReceiveFromClient(server, this);
        private SerializationContext receiveFromClientContext;
        
        public int InstanceId { get; private set; }
        public string Version => version;

        protected IClientConnection Connection => connection;
        public bool IsConnected => Connection.IsConnected;
        public IServer Server => server;

        public event Action<CommandToServer> CommandReceived;
        public event Action<string>? Disconnected;
        private readonly IClientConnection connection;
        private readonly IServer server;
        private readonly string version;

        public void HandleConnection(IServer netServer)
        {
            // The relay is attached only for the duration of the connection's HandleConnection
            // call and detached once that call returns.
            Connection.CommandReceived += OnCommandReceived;
            Connection.HandleConnection(netServer, this);
            Connection.CommandReceived -= OnCommandReceived;
        }

        private void OnCommandReceived(CommandToServer command)
        {
            CommandReceived?.Invoke(command);
        }

        /// <summary>
        /// The caller's writer is wrapped so it also receives TransmitToClientContext; the wrapper
        /// exists even when dataWriter is null, so the command then gets an empty payload array,
        /// which ToByteArray skips.
        /// </summary>
        public void SendCommand(string commandName, Action<BinaryWriter, SerializationContext> dataWriter = null)
            => Connection.SendCommand(new CommandToClient(this, commandName, writer => dataWriter?.Invoke(writer, TransmitToClientContext)));

        /// <summary>
        /// Payload is the message string followed by the tags string, each length-prefixed by
        /// BinaryWriter.
        /// </summary>
        public void SendMessage(string message, string tags) => SendCommand("Msg", (writer, ctx) => { writer.Write(message); writer.Write(tags); });

        public async Task Disconnect(string reason = null)
        {
            await Connection.Disconnect(reason);
            // Raised after the connection's close completes, with the same reason, which may be
            // null.
            Disconnected?.Invoke(reason);
        }
    }

    public sealed class CommandToClient : OutgoingCommand
    {
        public CommandToClient(IClient client, string name, Action<BinaryWriter> dataWriter = null)
            : base(name, dataWriter)
            => Client = client;

        public IClient Client { get; private set; }
    }

    public sealed class CommandToServer : IncomingCommand
    {
        public CommandToServer(IClient client, IServer server, string commandName, BinaryReader reader)
            : base(commandName, reader)
        {
            this.client = client;
            this.server = server;
        }

        public IClient Client => client;
        public IServer Server => server;

        private readonly IClient client;
        private readonly IServer server;
    }
}
