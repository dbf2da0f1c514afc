/*
 * WebSocket transport for one server-side client connection. ProcessCommand waits until a full
 * message arrives, reads the leading command name and hands the remaining bytes to a
 * CommandToServer through a reader positioned after the name; a close message yields null.
 * SendCommand serializes a command and sends it as one binary message, waiting synchronously for
 * the send to finish. Both directions log name and size when DebugTraffic is set.
 */
using System;
using System.IO;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;

namespace MagnaliumEngine.Net.Server
{
    public sealed class WebSocketClientConnection : ClientConnectionBase
    {
        private const int BUFFER_SIZE = 4096;
        /// <summary>
        /// Off by default; when true, each received and sent command is logged with client id, name
        /// and byte count.
        /// </summary>
        public bool DebugTraffic;

        public WebSocketClientConnection(WebSocket webSocket)
        {
            this.webSocket = webSocket;
            DebugTraffic = false;
        }

        private readonly WebSocket webSocket;

        public WebSocket WebSocket => webSocket;
        public override string RemoteIpAddress => "TODO";
        public override bool IsConnected => WebSocket.State == WebSocketState.Open;

        protected override CommandToServer ProcessCommand(IServer server, IClient client)
        {
            // Receives are repeated until the end of the message, so a message longer than 4096
            // bytes or split over several frames is read whole.
            var buffer = new ArraySegment<byte>(new byte[BUFFER_SIZE]);
            var ms = new MemoryStream();
            var reader = new BinaryReader(ms);

            WebSocketReceiveResult receiveResult;
            do
            {
                receiveResult = webSocket.ReceiveAsync(buffer, CancellationToken.None).GetAwaiter().GetResult();
                // A close message returns null even if earlier frames of the message were already
                // buffered.
                if (receiveResult.MessageType == WebSocketMessageType.Close) return null;
                ms.Write(buffer.Array, buffer.Offset, receiveResult.Count);
            }
            while (!receiveResult.EndOfMessage);
            // Rewind so the reader starts at the command name that OutgoingCommand.ToByteArray
            // places first.
            ms.Position = 0;

            var commandName = reader.ReadString();
            // ms.Length counts the whole message, name included.
            if (DebugTraffic) Debug.Log($"<< (#{client.InstanceId}) {commandName} ({ms.Length} bytes)");

            // The reader stays positioned just after the name, so a handler taking a BinaryReader
            // reads only the payload.
            return new CommandToServer(client, server, commandName, reader);
        }
        
        public override void SendCommand(CommandToClient command)
        {
            var data = command.ToByteArray();
            if (DebugTraffic) Debug.Log($">> (#{command.Client.InstanceId}) {command.Name} ({data.Length} bytes)");

            // A socket that is not open is only logged here; the send below is still attempted.
            if (WebSocket.State != WebSocketState.Open)
            {
                Debug.LogError($"Cannot send command to closed web socket:\n"+
                    $">> (#{command.Client.InstanceId}) {command.Name} ({data.Length} bytes)");
            }

            webSocket.SendAsync(new ArraySegment<byte>(data), WebSocketMessageType.Binary, true, CancellationToken.None).GetAwaiter().GetResult();
        }

        public override async Task Disconnect(string? reason = null)
        {
            await webSocket.CloseAsync(WebSocketCloseStatus.NormalClosure, reason ?? "Connection closed by server.", CancellationToken.None);
        }
    }
}
