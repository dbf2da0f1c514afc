using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using System.Threading;
using GameServer;

namespace Tests.Client;

/// <summary>
/// The game server stand-in as a child process on a free port with a fresh data folder, and a
/// client settings file pointing at it. Disposing stops it and deletes the folder.
/// </summary>
public sealed class TestServer : IDisposable
{
    private readonly Process process;
    private readonly System.Text.StringBuilder output = new();

    /// <summary>What the server has printed so far.</summary>
    public string Output { get { lock (output) return output.ToString(); } }

    public string Folder { get; } = Path.Combine(Path.GetTempPath(), "vk-client-" + Guid.NewGuid().ToString("N"));
    public string ClientSettingsFile => Path.Combine(Folder, "client-settings.json");

    public TestServer()
    {
        Directory.CreateDirectory(Folder);
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();

        var settings = new Settings { Port = port, DataFolder = "data", Accounts = { new SettingsAccount { Username = "player", Password = "player" } } };
        File.WriteAllText(Path.Combine(Folder, "settings.json"), JsonSerializer.Serialize(settings));
        string web = $"http://127.0.0.1:{port}/";
        File.WriteAllText(ClientSettingsFile, JsonSerializer.Serialize(new
        {
            LoginApiUrl = web + "api/login/{0}", RegisterUrl = web + "register", HomeUrl = web, StaticDataUrl = web + "static/",
            AvatarUrl = web + "avatar/", GameServerUrl = $"ws://127.0.0.1:{port}/game"
        }));

        var start = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet") { RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = Folder };
        start.ArgumentList.Add(typeof(Settings).Assembly.Location);
        start.ArgumentList.Add(Path.Combine(Folder, "settings.json"));
        process = Process.Start(start);
        process.OutputDataReceived += (_, e) => { lock (output) output.AppendLine(e.Data); };
        process.ErrorDataReceived += (_, e) => { lock (output) output.AppendLine(e.Data); };
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();

        // Ready once it says it listens (a probe connection could reach another listener on a reused port).
        var deadline = DateTime.UtcNow.AddSeconds(30);
        while (!Output.Contains("listening on"))
        {
            if (DateTime.UtcNow > deadline || process.HasExited)
                throw new InvalidOperationException("the server stand-in did not start:\n" + Output);
            Thread.Sleep(50);
        }
    }

    public void Dispose()
    {
        try { process.Kill(entireProcessTree: true); process.WaitForExit(5000); } catch (InvalidOperationException) { }
        process.Dispose();
        try { Directory.Delete(Folder, recursive: true); } catch (IOException) { }
    }
}
