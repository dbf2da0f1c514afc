/*
 * This is an end-to-end check that a client and a server exchange commands over a real WebSocket
 * on the loopback interface. The test takes a free port and serves it with HttpListener. A
 * background task upgrades the first request to a WebSocket, wraps it as a server-side client and
 * runs the server's blocking connection loop on a thread of its own. Both sides register a
 * Handlers instance whose commands complete task sources, so each assertion waits up to ten
 * seconds for a result. The test ends by disconnecting from the client side and waiting for both
 * sides to observe it.
 */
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

namespace Tests.Engine;

public class NetworkTests
{
    static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);
    /// <summary>
    /// Continuations run asynchronously, so a handler that completes a source on a receive thread
    /// does not run the awaiting test code inline on that thread.
    /// </summary>
    static TaskCompletionSource<T> Signal<T>() => new(TaskCreationOptions.RunContinuationsAsynchronously);

    sealed class TestClient(IServerConnection connection) : MyClientBase(connection);

    // Registered on the server ("Hello") and on the client ("Pong", "Big").
    sealed class Handlers
    {
        public readonly TaskCompletionSource<(string, int)> Hello = Signal<(string, int)>();
        public readonly TaskCompletionSource<string> Pong = Signal<string>();
        public readonly TaskCompletionSource<byte[]> Big = Signal<byte[]>();
        [Command("Hello")] void OnHello(BinaryReader r) => Hello.TrySetResult((r.ReadString(), r.ReadInt32()));
        [Command("Pong")] void OnPong(BinaryReader r) => Pong.TrySetResult(r.ReadString());
        [Command("Big")] void OnBig(BinaryReader r) => Big.TrySetResult(r.ReadBytes(r.ReadInt32()));
    }

    [Fact]
    public async Task ClientAndServer_ExchangeCommandsOverAWebSocket()
    {
        // Binding port 0 lets the operating system choose a free port; the probe is then stopped
        // so that HttpListener can take the port.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        using var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();

        var server = new ServerBase(new DatablockCollection());
        var (onServer, onClient) = (new Handlers(), new Handlers());
        server.CommandManager.RegisterCommandHandler(onServer);
        var serverDone = Signal<IClient>();
        server.ClientDisconnected += c => serverDone.TrySetResult(c);
        var accepted = Task.Run(async () =>
        {
            var socket = (await (await listener.GetContextAsync()).AcceptWebSocketAsync(null)).WebSocket;
            var client = new ClientBase(new WebSocketClientConnection(socket), server, "test");
            // HandleClientConnection runs until the client leaves, so it gets a background thread
            // that cannot keep the test process alive.
            new Thread(() => server.HandleClientConnection(client)) { IsBackground = true }.Start(); // blocks
            return client;
        });

        var connection = new WebSocketServerConnection();
        var clientDone = Signal<string>();
        connection.Disconnected += reason => clientDone.TrySetResult(reason);
        var me = new TestClient(connection);
        me.Commands.RegisterCommandHandler(onClient);
        try
        {
            // The connection must be established before the accept task can return the server-side
            // client.
            await connection.ConnectAsync(me, new Uri($"ws://127.0.0.1:{port}/")).WaitAsync(Timeout);
            var serverClient = await accepted.WaitAsync(Timeout);

            var big = Enumerable.Range(0, 10_000).Select(i => (byte)(i * 7)).ToArray(); // several 4096-byte frames
            await me.SendCommand(new MagnaliumEngine.Net.Client.CommandToServer("Big", w => { w.Write(big.Length); w.Write(big); }));
            Assert.Equal(big, await onServer.Big.Task.WaitAsync(Timeout));
            await me.SendCommand(new MagnaliumEngine.Net.Client.CommandToServer("Hello", w => { w.Write("hi"); w.Write(42); }));
            Assert.Equal(("hi", 42), await onServer.Hello.Task.WaitAsync(Timeout));

            serverClient.SendCommand("Pong", (w, ctx) => w.Write("pong"));
            Assert.Equal("pong", await onClient.Pong.Task.WaitAsync(Timeout));

            // The large payload is sent in both directions, so frames are split and reassembled on
            // each side.
            serverClient.SendCommand("Big", (w, ctx) => { w.Write(big.Length); w.Write(big); });
            Assert.Equal(big, await onClient.Big.Task.WaitAsync(Timeout));

            await connection.Disconnect();
            // The server reports the same client object it accepted and removes it from Clients.
            Assert.Same(serverClient, await serverDone.Task.WaitAsync(Timeout));
            Assert.Empty(server.Clients);
            await clientDone.Task.WaitAsync(Timeout);
        }
        finally { listener.Stop(); }
    }
}
