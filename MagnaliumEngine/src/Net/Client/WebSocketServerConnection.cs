using System;
using System.IO;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;

namespace MagnaliumEngine.Net.Client
{
    /// <summary>
    /// The client's WebSocket connection to a server: one binary message per command, the name
    /// string then the payload, as <see cref="Server.WebSocketClientConnection"/> writes them.
    /// </summary>
    public sealed class WebSocketServerConnection : IServerConnection
    {
        private const int BUFFER_SIZE = 4096;

        private ClientWebSocket webSocket = new();
        private readonly SemaphoreSlim sendLock = new(1, 1);
        private IMyClient client;

        public event Action<CommandToClient> CommandReceived;
        public event Action<string> Disconnected;

        /// <summary>
        /// Connects, then runs the receive loop until the connection closes; a closed connection
        /// can connect again. Commands are raised on the context that called this, so a client
        /// with a main-thread context handles them there.
        /// </summary>
        public async Task ConnectAsync(IMyClient myClient, Uri uri, CancellationToken cancellationToken = default)
        {
            client = myClient;
            if (webSocket.State != WebSocketState.None)
                webSocket = new ClientWebSocket();
            await webSocket.ConnectAsync(uri, cancellationToken);
            _ = ReceiveLoop();
        }

        private async Task ReceiveLoop()
        {
            var buffer = new byte[BUFFER_SIZE];
            string reason = null;

            try
            {
                while (webSocket.State == WebSocketState.Open)
                {
                    // A message may arrive in several frames; they are joined before it is read.
                    var ms = new MemoryStream();
                    WebSocketReceiveResult result;
                    do
                    {
                        result = await webSocket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                        if (result.MessageType == WebSocketMessageType.Close)
                        {
                            reason = result.CloseStatusDescription;
                            return;
                        }
                        ms.Write(buffer, 0, result.Count);
                    }
                    while (!result.EndOfMessage);

                    ms.Position = 0;
                    var reader = new BinaryReader(ms);
                    var commandName = reader.ReadString();

                    // A command that fails is logged, and the connection goes on with the next.
                    try
                    {
                        CommandReceived?.Invoke(new CommandToClient(client, commandName, reader));
                    }
                    catch (Exception e)
                    {
                        Debug.LogError($"Command {commandName} from the server failed:\n{e}");
                    }
                }
            }
            catch (Exception e) when (e is WebSocketException or ObjectDisposedException)
            {
                reason = e.Message;
            }
            finally
            {
                Disconnected?.Invoke(reason);
            }
        }

        public async Task SendCommandAsync(CommandToServer command)
        {
            var data = command.ToByteArray();

            // ClientWebSocket allows one send at a time.
            await sendLock.WaitAsync();
            try
            {
                await webSocket.SendAsync(new ArraySegment<byte>(data), WebSocketMessageType.Binary, true, CancellationToken.None);
            }
            finally
            {
                sendLock.Release();
            }
        }

        public async Task Disconnect(string reason = null)
        {
            if (webSocket.State == WebSocketState.Open)
                await webSocket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, reason ?? "Connection closed by client.", CancellationToken.None);
        }
    }
}
