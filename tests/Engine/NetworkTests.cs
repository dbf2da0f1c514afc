using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using MagnaliumEngine.Data;
using MagnaliumEngine.Net;
using MagnaliumEngine.Net.Client;
using MagnaliumEngine.Net.Server;
using Xunit;
using ToServer = MagnaliumEngine.Net.Client.CommandToServer;

namespace Tests.Engine;

public class NetworkTests
{
    static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);

    static TaskCompletionSource<T> Signal<T>() => new(TaskCreationOptions.RunContinuationsAsynchronously);

    sealed class TestClient(IServerConnection connection) : MyClientBase(connection);

    sealed class ServerHandler
    {
        public readonly TaskCompletionSource<(string, int)> Received = Signal<(string, int)>();
        [Command] void Hello(BinaryReader reader) => Received.TrySetResult((reader.ReadString(), reader.ReadInt32()));
    }

    sealed class ClientHandler
    {
        public readonly TaskCompletionSource<string> Reply = Signal<string>();
        public readonly TaskCompletionSource<byte[]> Big = Signal<byte[]>();
        [Command] void Pong(BinaryReader reader) => Reply.TrySetResult(reader.ReadString());
        [Command("Big")] void OnBig(BinaryReader reader) => Big.TrySetResult(reader.ReadBytes(reader.ReadInt32()));
    }

    static int FreePort()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    [Fact]
    public async Task ClientAndServer_ExchangeCommandsOverAWebSocket()
    {
        var port = FreePort();
        using var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();

        var server = new ServerBase(new DatablockCollection());
        var serverHandler = new ServerHandler();
        server.CommandManager.RegisterCommandHandler(serverHandler);
        var serverDone = Signal<IClient>();
        server.ClientDisconnected += c => serverDone.TrySetResult(c);
        var accepted = Task.Run(async () =>
        {
            var socket = (await (await listener.GetContextAsync()).AcceptWebSocketAsync(null)).WebSocket;
            var client = new ClientBase(new WebSocketClientConnection(socket), server, "test");
            new Thread(() => server.HandleClientConnection(client)) { IsBackground = true }.Start();
            return client;
        });

        var connection = new WebSocketServerConnection();
        var clientDone = Signal<string>();
        connection.Disconnected += reason => clientDone.TrySetResult(reason);
        var me = new TestClient(connection);
        var clientHandler = new ClientHandler();
        me.Commands.RegisterCommandHandler(clientHandler);
        try
        {
            await connection.ConnectAsync(me, new Uri($"ws://127.0.0.1:{port}/")).WaitAsync(Timeout);
            var serverClient = await accepted.WaitAsync(Timeout);

            await me.SendCommand(new ToServer("Hello", w => { w.Write("hi"); w.Write(42); })).WaitAsync(Timeout);
            Assert.Equal(("hi", 42), await serverHandler.Received.Task.WaitAsync(Timeout));

            serverClient.SendCommand("Pong", (w, ctx) => w.Write("pong"));
            Assert.Equal("pong", await clientHandler.Reply.Task.WaitAsync(Timeout));

            var big = Enumerable.Range(0, 10_000).Select(i => (byte)(i * 7)).ToArray(); // several 4096-byte frames
            serverClient.SendCommand("Big", (w, ctx) => { w.Write(big.Length); w.Write(big); });
            Assert.Equal(big, await clientHandler.Big.Task.WaitAsync(Timeout));

            await connection.Disconnect();
            Assert.Same(serverClient, await serverDone.Task.WaitAsync(Timeout));
            Assert.Empty(server.Clients);
            await clientDone.Task.WaitAsync(Timeout);
        }
        finally
        {
            listener.Stop();
        }
    }
}
