/*
 * Holds the client's static session state and the calls other scripts use to talk to the game
 * server. The game client and its WebSocket connection are created together on the first read of
 * Client. The settings are read from the JSON file on first use, and both are kept for the rest of
 * the run. Awake registers this object's Command methods and hooks world changes and disconnects.
 * ConnectAsync connects with a login token, and LogOut disconnects, hides the play screens, clears
 * the world and shows the login screen.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using MagnaliumEngine.Data;
using MagnaliumEngine.Net;
using MagnaliumEngine.Net.Client;
using UnityEngine;
using UnityEngine.Audio;
using VoidKingdoms.Game;
using VoidKingdoms.Net.Client;

/// <summary>
/// The client's session: one game client for the whole run, connected to the game server after
/// each login, with the server's addresses read from the settings file.
/// </summary>
public class VKClient : Singleton<VKClient>
{
    [Serializable]
    public class ClientSettings
    {
        public string LoginApiUrl;
        public string RegisterUrl;
        public string HomeUrl;
        public string StaticDataUrl;
        public string AvatarUrl;
        public string GameServerUrl;
    }

    [SerializeField] private string settingsFile = "client-settings.json";
    [SerializeField] private AudioMixer audioMixer;
    [SerializeField] private WorldImageManager worldImageManager;

    private static ClientSettings settings;
    private static WebSocketServerConnection connection;
    private static MyGameClient client;

    /// <summary>
    /// connection is assigned only here, so it stays null until Client is first read. ConnectAsync
    /// and Awake read Client before they touch connection.
    /// </summary>
    public static MyGameClient Client => client ??= new MyGameClient(connection = new WebSocketServerConnection());
    public static EntityId? ControlUnitId => Client.ControlUnitId;
    public static Unit GetControlUnit() => Client.GetControlUnit();
    public static SerializationContext TransmitToServerContext => Client.TransmitToServerContext;
    public static AudioMixer AudioMixer => Instance.audioMixer;

    public static string LoginApiUrl => Settings.LoginApiUrl;
    public static string RegisterUrl => Settings.RegisterUrl;
    public static string HomeUrl => Settings.HomeUrl;

    /// <summary>
    /// The file is read and parsed once, on first use, so later changes to it are not seen.
    /// </summary>
    private static ClientSettings Settings => settings ??= JsonUtility.FromJson<ClientSettings>(File.ReadAllText(Instance.settingsFile));

    public static string GetStaticDataUrl(string relativePath) => Settings.StaticDataUrl + relativePath;

    /// <summary>
    /// The username is escaped so spaces or slashes cannot change the path. For size 64 and user "a
    /// b" the address ends in 64/a%20b.
    /// </summary>
    public static string GetAvatarUrl(int size, string username) => $"{Settings.AvatarUrl}{size}/{Uri.EscapeDataString(username)}";

    /// <summary>
    /// A preview of an avatar not yet saved: the avatar itself goes in the address.
    /// </summary>
    public static string GetAvatarUrl(int size, Sex sex, Avatar avatar)
    {
        using var stream = new MemoryStream();
        // The writer is disposed before ToArray so everything it buffered is in the stream.
        // ToArray still works on a closed MemoryStream.
        using (var writer = new BinaryWriter(stream))
            avatar.Serialize(writer, TransmitToServerContext);
        // The Base64 is made safe for addresses: the padding is trimmed, '+' becomes '-' and '/'
        // becomes '_'.
        var encoded = Convert.ToBase64String(stream.ToArray()).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        return $"{Settings.AvatarUrl}{size}/preview/{(byte)sex}/{encoded}";
    }

    public static Task SendCommand(string name, Action<BinaryWriter> write = null) => Client.SendCommand(new CommandToServer(name, write));

    /// <summary>
    /// Runs a command on the control unit's own behaviours on the server.
    /// </summary>
    public static Task SendUnitCommand(string name, Action<BinaryWriter> write) => SendCommand("UnitCommand", writer =>
    {
        // The command name goes first, then the caller's data; with a null writer only the name is
        // sent.
        writer.Write(name);
        write?.Invoke(writer);
    });

    /// <summary>
    /// Asks the control unit to interact with the target; the writer adds the interaction's own
    /// data.
    /// </summary>
    public static Task SendUnitInteraction(EntityId target, string interaction, Action<BinaryWriter> write = null) => SendCommand("Interact", writer =>
    {
        // The order is the target id, the interaction name, then any extra data, all inside one
        // Interact command.
        target.Serialize(writer);
        writer.Write(interaction);
        write?.Invoke(writer);
    });

    public static async Awaitable ConnectAsync(string tokenKey)
    {
        try
        {
            var gameClient = Client;
            await connection.ConnectAsync(gameClient, new Uri(Settings.GameServerUrl + "?token=" + Uri.EscapeDataString(tokenKey)));
        }
        catch (Exception e)
        {
            Debug.LogError("Could not connect to the game server: " + e.Message);
            // A failed connection falls back to the login screen through LogOut.
            LogOut();
        }
    }

    public static void LogOut()
    {
        _ = connection?.Disconnect();
        Gui.CloseAllMenus();
        SingletonGui<PlayGui>.Hide();
        SingletonGui<QuitGui>.Hide();
        SingletonGui<DialogueGui>.Hide();
        Instance.worldImageManager.SetWorld(null);
        SingletonGui<LoginGui>.Show();
    }

    public static void Quit() => Application.Quit();

    protected override void Awake()
    {
        base.Awake();
        // Client is read here first, so connection exists before the Disconnected handler is
        // attached below.
        Client.Commands.RegisterCommandHandler(this);
        Client.WorldChanged += args => worldImageManager.SetWorld(args.CurrentWorld);
        connection.Disconnected += reason =>
        {
            if (reason != null)
                Gui.AddMessage("Disconnected: " + reason, "error");
        };
    }

    private void Start()
    {
        GameOptions.Instance.LoadPreferences();
    }

    /// <summary>
    /// The server opens a screen, or a menu, by name with its data.
    /// </summary>
    [Command]
    private void OpenGui(BinaryReader reader)
    {
        var name = reader.ReadString();
        // Menus are checked first, so a menu takes precedence over a screen of the same name.
        if (Gui.GetMenu(name) != null)
            Gui.OpenMenu(name, reader);
        else
            Gui.OpenGui(name, reader, Client.ReceiveFromServerContext);
    }

    [Command]
    private void CloseGui(BinaryReader reader)
    {
        var name = reader.ReadString();
        var menu = Gui.GetMenu(name);
        if (menu != null)
            menu.Close();
        else
            Gui.CloseGui(name);
    }
}
