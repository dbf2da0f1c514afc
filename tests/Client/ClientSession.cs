using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;
using UnityPlayer;
using Xunit;

namespace Tests.Client;

/// <summary>
/// A game server stand-in and the client's scene built as the player builds it; Enter logs in as
/// player/player, presses Continue on the character screen and waits for the world. Disposing
/// stops the server and resets the engine stand-in.
/// </summary>
public sealed class ClientSession : IDisposable
{
    public TestServer Server { get; private set; } = new TestServer();
    public string Prefs { get; } = Path.Combine(Path.GetTempPath(), "vk-prefs-" + Guid.NewGuid().ToString("N") + ".json");
    public SceneBuilder.Scene Scene { get; private set; }

    public static ClientSession Enter()
    {
        var session = new ClientSession();
        session.LogIn();
        session.Click("CreateCharacterMenuGui", "ContinueButton");
        Assert.True(TickUntil(() => session.IsOpen("PlayGui") && PlayGui.Instance.ActiveUnit != null && session.Image("Unit player") != null), "never entered the world");
        return session;
    }

    /// <summary>
    /// Builds the scene (again, keeping the preferences file) and logs in up to the character screen.
    /// A login that stalls is tried once more against a fresh server stand-in; a second stall fails
    /// with what the login screen, the client's log and the server showed.
    /// </summary>
    public void LogIn()
    {
        for (int attempt = 1; ; attempt++)
        {
            Build();
            Q<TextField>("LoginGui", "UsernameInput").value = "player";
            Q<TextField>("LoginGui", "PasswordInput").value = "player";
            Click("LoginGui", "LoginButton");
            if (TickUntil(() => IsOpen("CreateCharacterMenuGui")))
                return;
            Assert.True(attempt < 2, $"no character screen: {Q<Label>("LoginGui", "LoginMessage").text}\n"
                + string.Join("\n", EngineHost.Logs.Where(l => l.Type != LogType.Log).Select(l => l.Message)) + "\nserver:\n" + Server.Output);
            Server.Dispose();
            Server = new TestServer();
        }
    }

    public void Build()
    {
        EngineHost.Reset();
        EngineHost.EchoLog = false;
        Scene = SceneBuilder.Build(Path.Combine(AppContext.BaseDirectory, "UI"), Server.ClientSettingsFile, Prefs);
        EngineHost.Tick(1f / 30f);
    }

    public void Dispose()
    {
        EngineHost.Reset();
        EngineHost.PlayerPrefsPath = null;
        Server.Dispose();
        File.Delete(Prefs);
    }

    private Transform Screen(string screen) => Scene.Gui.transform.Find(screen) ?? Scene.Menus.transform.Find(screen);

    public bool IsOpen(string screen) => Screen(screen).gameObject.activeSelf;

    public T Q<T>(string screen, string name = null) where T : VisualElement
        => Screen(screen).GetComponent<UIDocument>().rootVisualElement.Q<T>(name);

    public void Click(string screen, string name) => Q<VisualElement>(screen, name).SendEvent(new ClickEvent());

    public static bool TickUntil(Func<bool> condition, double seconds = 15)
    {
        var clock = Stopwatch.StartNew();
        while (!condition())
        {
            if (clock.Elapsed > TimeSpan.FromSeconds(seconds))
                return false;
            EngineHost.Tick(1f / 30f);
            System.Threading.Thread.Sleep(5);
        }
        return true;
    }

    public IEnumerable<GameObject> Images() =>
        Scene.WorldImages.transform.Cast<Transform>().SelectMany(manager => manager.Cast<Transform>()).Select(t => t.gameObject).Where(g => g.activeInHierarchy);

    /// <summary>The active world image whose name starts with the text, or null.</summary>
    public GameObject Image(string name) => Images().FirstOrDefault(g => g.name.StartsWith(name, StringComparison.OrdinalIgnoreCase));

    /// <summary>Aims the mouse at the middle of the world image, as the player's `point` command does, until it is highlighted.</summary>
    public ISelectable Point(string name)
    {
        Assert.True(TryPoint(name, 15), $"could not point at {name}: {SelectionManager.Instance.CurrentHighlighted?.Name} highlighted");
        return Image(name).GetComponent<ISelectable>();
    }

    public bool TryPoint(string name, double seconds) => TickUntil(() =>
    {
        GameObject target = Image(name);
        if (target == null)
            return false;
        Vector3[] vertices = target.GetComponent<MeshCollider>()?.sharedMesh?.vertices ?? new Vector3[0];
        Vector3 sum = Vector3.zero;
        foreach (Vector3 vertex in vertices)
            sum += target.transform.rotation * vertex;
        EngineHost.SetMousePosition(Scene.Camera.WorldToScreenPoint(target.transform.position + (vertices.Length > 0 ? sum / vertices.Length : Vector3.zero)));
        return SelectionManager.Instance.CurrentHighlighted == target.GetComponent<ISelectable>();
    }, seconds);

    /// <summary>Selects the tile (the player walks there) and waits until the player stands on it.</summary>
    public void WalkTo(int x, int z)
    {
        Point($"Tile {x},{z} ");
        EngineHost.PressButton("Select");
        Assert.True(TickUntil(() => PlayGui.Instance.ActiveUnit.Tile is { } tile && tile.GridPosition.X == x && tile.GridPosition.Z == z, 20), $"could not walk to {x},{z}");
    }

    /// <summary>Presses the Context button on the image and picks the option starting with the text.</summary>
    public void Choose(string image, string option)
    {
        Point(image);
        EngineHost.PressButton("Context");
        Assert.True(TickUntil(() => IsOpen("ContextMenu")));
        ContextOptions().First(b => b.text.StartsWith(option)).SendEvent(new ClickEvent());
    }

    public List<Button> ContextOptions() => Q<VisualElement>("ContextMenu", "OptionsContainer").Query<Button>().ToList();

    public List<string> Messages() => Q<VisualElement>("PlayGui", "MessageList").Query<Label>().ToList().Select(l => l.text).ToList();

    public bool WaitForMessage(string text, double seconds = 15) => TickUntil(() => Messages().Any(m => m.Contains(text)), seconds);
}
