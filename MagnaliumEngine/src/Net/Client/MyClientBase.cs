/*
 * Base for a client that owns a datablock collection, two serialization contexts and a command
 * manager, and ties them to the server connection given at construction. Each command the
 * connection reports goes through the command manager, and the result is then raised through
 * CommandExecuted. Outgoing commands are passed straight to the connection's asynchronous send.
 */
using MagnaliumEngine.Data;
using System;
using System.Threading.Tasks;

namespace MagnaliumEngine.Net.Client
{
    public abstract class MyClientBase : IMyClient
    {
        public DatablockCollection DatablockCollection => datablockCollection;
        public SerializationContext ReceiveFromServerContext => receiveFromServerContext;
        public SerializationContext TransmitToServerContext => transmitToServerContext;
        public CommandManager Commands => commands;
        public IServerConnection Connection => connection;

        public event Action<CommandExecutionResult> CommandExecuted;

        public MyClientBase(IServerConnection serverConnection)
        {
            datablockCollection = new DatablockCollection();
            // The contexts are given this before the constructor finishes, so at that moment the
            // client's connection field is still unset.
            receiveFromServerContext = SerializationContext.ReceiveFromServer(this);
            transmitToServerContext = SerializationContext.TransmitToServer(this);
            commands = new CommandManager();

            connection = serverConnection;
            // Subscribed here and not removed anywhere in this class, so every command the
            // connection raises for its lifetime reaches this client's manager.
            connection.CommandReceived += OnCommandReceived;
        }

        private void OnCommandReceived(CommandToClient command)
        {
            var result = commands.ExecuteCommand(command);
            CommandExecuted?.Invoke(result);
        }

        public async Task SendCommand(CommandToServer command)
        {
            await connection.SendCommandAsync(command);
        }

        private readonly DatablockCollection datablockCollection;
        private readonly SerializationContext receiveFromServerContext;
        private readonly SerializationContext transmitToServerContext;
        private readonly CommandManager commands;
        private readonly IServerConnection connection;
    }
}
