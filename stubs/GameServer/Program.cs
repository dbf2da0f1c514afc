// Stand-in for the game's server (login API, static data, avatars and the game over WebSocket),
// run with `dotnet run --project stubs/GameServer [settings.json]`. It serves 127.0.0.1 only, on
// the port from its settings file, and keeps its data in the data folder named there.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using MagnaliumEngine;
using MagnaliumEngine.Data;
using MagnaliumEngine.Net.Server;
using VoidKingdoms.Game;

namespace GameServer
{
    public class Settings
    {
        public int Port { get; set; } = 5080;
        public string DataFolder { get; set; } = "data";
        public int TickMilliseconds { get; set; } = 100;
        public List<SettingsAccount> Accounts { get; set; } = new List<SettingsAccount>();
    }

    public static class Program
    {
        static Settings settings;
        static GameHost host;
        static DataFileManager files;
        static readonly Dictionary<string, SettingsAccount> tokens = new Dictionary<string, SettingsAccount>();

        public static void Main(string[] args)
        {
            var settingsPath = args.FirstOrDefault() ?? (File.Exists("stubs/GameServer/settings.json") ? "stubs/GameServer/settings.json" : "settings.json");
            settings = JsonSerializer.Deserialize<Settings>(File.ReadAllText(settingsPath));
            var dataFolder = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(settingsPath)), settings.DataFolder);
            Directory.CreateDirectory(dataFolder);

            Debug.MessageLogged += (sender, message) =>
            {
                if (!message.IsVerbose)
                    Console.WriteLine($"[{message.Type}] {message.Text}");
            };

            files = new DataFileManager(dataFolder);
            var datablocks = new DatablockManager(files);
            if (files.GetRelativeFilePaths(DatablockManager.DatablockDirectoryName, "*" + DatablockManager.DatablockFileExtension).Length == 0)
            {
                // First start: the stand-in's content is written once, and read back from then on.
                datablocks.SuppressSave = true;
                foreach (var datablock in DefaultData.Create())
                    datablocks.Store(datablock);
                datablocks.SuppressSave = false;
                datablocks.SaveAll();
            }
            datablocks.LoadAll();

            host = new GameHost(datablocks, files);
            new Thread(() => host.Run(settings.TickMilliseconds, CancellationToken.None)) { IsBackground = true, Name = "Tick" }.Start();

            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{settings.Port}/");
            listener.Start();
            Console.WriteLine($"Game server stand-in listening on http://127.0.0.1:{settings.Port}/ (data: {dataFolder})");

            while (true)
            {
                var context = listener.GetContext();
                Task.Run(() => Serve(context));
            }
        }

        static void Serve(HttpListenerContext context)
        {
            var path = context.Request.Url.AbsolutePath.Trim('/');
            var parts = path.Split('/').Select(Uri.UnescapeDataString).ToArray();

            try
            {
                if (parts[0] == "game" && context.Request.IsWebSocketRequest)
                    Play(context);
                else if (parts[0] == "api" && parts.Length == 3 && parts[1] == "login" && context.Request.HttpMethod == "POST")
                    Login(context, parts[2]);
                else if (parts[0] == "static" && parts.Length > 1)
                    StaticFile(context, string.Join("/", parts.Skip(1)));
                else if (parts[0] == "avatar" && parts.Length == 3 && int.TryParse(parts[1], out var size))
                    Respond(context, 200, "image/png", CharacterAvatar(parts[2], size));
                else if (parts[0] == "avatar" && parts.Length == 5 && parts[2] == "preview" && int.TryParse(parts[1], out size))
                    Respond(context, 200, "image/png", PreviewAvatar((Sex)byte.Parse(parts[3]), parts[4], size));
                else
                    Respond(context, 404, "text/plain", Encoding.UTF8.GetBytes("Not found"));
            }
            catch (Exception e)
            {
                Debug.LogError($"{context.Request.HttpMethod} /{path}: {e.Message}");
                try { Respond(context, 500, "text/plain", Encoding.UTF8.GetBytes(e.Message)); } catch { }
            }
        }

        static void Respond(HttpListenerContext context, int status, string contentType, byte[] body)
        {
            context.Response.StatusCode = status;
            context.Response.ContentType = contentType;
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body);
            context.Response.Close();
        }

        /// <summary>
        /// Answers with the JSON the client's login screen reads; the token opens the game.
        /// </summary>
        static void Login(HttpListenerContext context, string username)
        {
            using var body = new StreamReader(context.Request.InputStream);
            var form = body.ReadToEnd().Split('&').Select(p => p.Split('=', 2))
                .ToDictionary(p => WebUtility.UrlDecode(p[0]), p => p.Length > 1 ? WebUtility.UrlDecode(p[1]) : string.Empty);
            form.TryGetValue("password", out var password);

            var account = settings.Accounts.FirstOrDefault(a => a.Username == username);
            object result;
            if (account == null || !account.VerifyPassword(password))
                result = new { Success = false, Message = "Invalid username or password.", Token = (object)null };
            else
            {
                var key = Guid.NewGuid().ToString("N");
                lock (tokens)
                    tokens[key] = account;
                result = new { Success = true, Message = "Welcome, " + account.Username + "!", Token = new { Key = key, Name = account.Username, Expires = DateTime.UtcNow.AddHours(1).Ticks } };
            }

            Respond(context, 200, "application/json", JsonSerializer.SerializeToUtf8Bytes(result));
        }

        /// <summary>
        /// A file from the data folder's Static folder; missing pictures, models and sounds are
        /// blank placeholders.
        /// </summary>
        static void StaticFile(HttpListenerContext context, string relativePath)
        {
            var fileName = "Static/" + relativePath;
            if (files.FileExists(fileName))
                Respond(context, 200, "application/octet-stream", files.ReadFile(fileName));
            else if (relativePath.EndsWith(".png") || relativePath.EndsWith(".jpg"))
                Respond(context, 200, "image/png", PngRenderer.Blank(64, 64));
            else if (relativePath.EndsWith(".glb"))
                Respond(context, 200, "model/gltf-binary", BlankModel());
            else if (relativePath.EndsWith(".ogg"))
                Respond(context, 200, "audio/ogg", File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "placeholders", "silence.ogg")));
            else
                Respond(context, 404, "text/plain", Encoding.UTF8.GetBytes("Not found"));
        }

        /// <summary>
        /// A glTF binary holding one empty scene.
        /// </summary>
        static byte[] BlankModel()
        {
            var json = Encoding.UTF8.GetBytes("{\"asset\":{\"version\":\"2.0\"},\"scene\":0,\"scenes\":[{\"nodes\":[]}]}");
            var padded = (json.Length + 3) / 4 * 4;
            using var ms = new MemoryStream();
            using var writer = new BinaryWriter(ms);
            writer.Write(0x46546C67u); // "glTF"
            writer.Write(2u);
            writer.Write((uint)(12 + 8 + padded));
            writer.Write((uint)padded);
            writer.Write(0x4E4F534Au); // "JSON"
            writer.Write(json);
            for (int i = json.Length; i < padded; i++)
                writer.Write((byte)' ');
            return ms.ToArray();
        }

        static byte[] CharacterAvatar(string characterName, int size)
        {
            lock (host.Sync)
            {
                var character = host.Characters.Fetch(characterName) ?? throw new FileNotFoundException("No character named " + characterName);
                return host.AvatarRenderer.GetImageBytes(character.Sex, character.Avatar, size);
            }
        }

        /// <summary>
        /// The avatar is the client's serialized Avatar in URL-safe base64.
        /// </summary>
        static byte[] PreviewAvatar(Sex sex, string encodedAvatar, int size)
        {
            var bytes = Convert.FromBase64String(encodedAvatar.Replace('-', '+').Replace('_', '/').PadRight((encodedAvatar.Length + 3) / 4 * 4, '='));
            var avatar = new Avatar();
            avatar.Deserialize(new BinaryReader(new MemoryStream(bytes)), null);
            lock (host.Sync)
                return host.AvatarRenderer.GetImageBytes(sex, avatar, size);
        }

        static void Play(HttpListenerContext context)
        {
            SettingsAccount account = null;
            var key = context.Request.QueryString["token"];
            lock (tokens)
                if (key != null)
                    tokens.TryGetValue(key, out account);

            bool playing;
            lock (host.Sync)
                playing = account != null && host.IsPlaying(account);
            if (account == null || playing)
            {
                Respond(context, 403, "text/plain", Encoding.UTF8.GetBytes("Not logged in."));
                return;
            }

            var webSocket = context.AcceptWebSocketAsync(null).GetAwaiter().GetResult().WebSocket;
            var client = new GameClient(new WebSocketClientConnection(webSocket), host, account);
            host.HandleClientConnection(client);
        }
    }
}
