/*
 * Server core holding the datablock collection, a file-writing serialization context and one
 * command manager shared by all clients. HandleClientConnection runs one client's whole session:
 * it adds the client to the list, routes that client's commands through the command manager and
 * raises the connect event. Whichever way the session ends, it then disconnects and removes the
 * client and raises the disconnect event.
 */
using MagnaliumEngine.Data;
using System;
using System.Collections.Generic;

namespace MagnaliumEngine.Net.Server
{
    public class ServerBase : IServer
    {
        public CommandManager CommandManager => commandManager;
        public IReadOnlyList<IClient> Clients => clients;

        public DatablockCollection DatablockCollection => datablockCollection;
        public SerializationContext WriteToFileSerializationContext => writeToFileSerializationContext;

        public event Action<IClient> ClientConnected;
        public event Action<IClient> ClientDisconnected;
        public event Action<CommandExecutionResult> CommandExecuted;

        public ServerBase(DatablockCollection datablockCollection)
        {
            this.datablockCollection = datablockCollection;
            writeToFileSerializationContext = SerializationContext.WriteToFile(datablockCollection);

            commandManager = new CommandManager();
            clients = new List<IClient>();
        }

        public void HandleClientConnection(IClient client)
        {
            try
            {
                // Adds and removes take a lock on the list itself.
                lock (clients) clients.Add(client);
                client.CommandReceived += OnCommandReceived;
                ClientConnected?.Invoke(client);
                // The cleanup in finally runs once this call returns or throws.
                client.HandleConnection(this);
            }
            catch (Exception ex)
            {
                Debug.LogError($"Exception while handling client connection:\n{ex}");
                // On error the client is disconnected with this reason before the finally block
                // calls Disconnect again.
                client.Disconnect("Disconnected due to server error.");
            }
            finally
            {
                // Cleanup order: disconnect, drop from the list, detach the command handler, then
                // notify listeners.
                client.Disconnect("Connection closed.");
                lock (clients) clients.Remove(client);
                client.CommandReceived -= OnCommandReceived;
                ClientDisconnected?.Invoke(client);
            }
        }

        private void OnCommandReceived(CommandToServer command)
        {
            // Commands from every client go through this one manager, so a handler can tell
            // senders apart only through the command's Client property.
            var result = CommandManager.ExecuteCommand(command);
            CommandExecuted?.Invoke(result);
        }

        private readonly DatablockCollection datablockCollection;
        private readonly SerializationContext writeToFileSerializationContext;
        private readonly CommandManager commandManager;
        private readonly List<IClient> clients;
    }
}
