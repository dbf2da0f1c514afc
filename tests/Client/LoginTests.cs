/*
 * Checks the login screen against a server process from TestServer, and separately the Singleton
 * base class. Start resets the engine host and can store a remembered username in a temporary
 * PlayerPrefs file. It then builds the scene from the UI folder and ticks one frame before the
 * test reads any screen. Dispose resets the host and deletes that file. Q finds a named element
 * inside one screen's UIDocument under the scene's Gui object.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.UIElements;
using UnityPlayer;
using VoidKingdoms;
using Xunit;

namespace Tests.Client;

/// <summary>C1 start and log in, through LoginGui and its view in the scene the player builds.</summary>
[Collection(ClientCollection.Name)]
public class LoginTests : IDisposable
{
    /// <summary>
    /// A GUID in the file name gives each test instance its own prefs file.
    /// </summary>
    private readonly string prefs = Path.Combine(Path.GetTempPath(), "vk-prefs-" + Guid.NewGuid().ToString("N") + ".json");

    public void Dispose()
    {
        // The host is reset here as well as in Start, so no test leaves its state to the next one.
        EngineHost.Reset();
        EngineHost.PlayerPrefsPath = null;
        File.Delete(prefs);
    }

    private SceneBuilder.Scene Start(string clientSettings, string rememberedUsername)
    {
        EngineHost.Reset();
        EngineHost.EchoLog = false;
        if (rememberedUsername != null)
        {
            // The prefs path is set before SetString, so the remembered name is written to this
            // test's file.
            EngineHost.PlayerPrefsPath = prefs;
            PlayerPrefs.SetString("login-username", rememberedUsername);
        }
        // The same prefs path is passed even when no name was stored.
        var scene = SceneBuilder.Build(Path.Combine(AppContext.BaseDirectory, "UI"), clientSettings, prefs);
        EngineHost.Tick(1f / 30f);
        return scene;
    }

    private static T Q<T>(SceneBuilder.Scene scene, string screen, string name) where T : VisualElement
        => scene.Gui.transform.Find(screen).GetComponent<UIDocument>().rootVisualElement.Q<T>(name);

    [Fact]
    public void LoginScreen_ShowsVersionAndName_RefusesWrongPassword_ThenReturnLogsInAndConnects()
    {
        using var server = new TestServer();
        var scene = Start(server.ClientSettingsFile, "player");
        var username = Q<TextField>(scene, "LoginGui", "UsernameInput");
        var password = Q<TextField>(scene, "LoginGui", "PasswordInput");
        var message = Q<Label>(scene, "LoginGui", "LoginMessage");
        Assert.Equal(ApplicationVersion.String, Q<Label>(scene, "LoginGui", "VersionLabel").text);
        Assert.Equal("player", username.value);

        password.value = "wrong";
        Q<Button>(scene, "LoginGui", "LoginButton").SendEvent(new ClickEvent());
        // Right after the click the fields are disabled while the request is under way.
        Assert.False(password.enabledSelf);
        // Waits until the message moves past "Logging in...". After that, every input must be
        // enabled again.
        Assert.True(ClientSession.TickUntil(() => message.text != "Logging in..."));
        Assert.Equal("Invalid username or password.", message.text);
        Assert.True(username.enabledSelf && password.enabledSelf && Q<Button>(scene, "LoginGui", "LoginButton").enabledSelf);

        password.value = "player";
        // Pressing Return in the password field must submit the form just as the button does.
        password.SendEvent(new KeyDownEvent { keyCode = KeyCode.Return });
        var characterMenu = scene.Menus.transform.Find("CreateCharacterMenuGui").gameObject;
        Assert.True(ClientSession.TickUntil(() => characterMenu.activeSelf), message.text);
        Assert.False(scene.Gui.transform.Find("LoginGui").gameObject.activeSelf);
        // Logs out and ticks one frame before the using block disposes the server.
        VKClient.LogOut();
        EngineHost.Tick(1f / 30f);
    }

    [Fact]
    public void EmptyFields_AskForUsernameAndPassword_WithoutSendingAnything()
    {
        // Uses the client-settings.json shipped beside the tests. No server is started, because an
        // empty form must send nothing.
        var scene = Start(Path.Combine(AppContext.BaseDirectory, "client-settings.json"), null);
        Assert.Equal("", Q<TextField>(scene, "LoginGui", "UsernameInput").value);

        Q<Button>(scene, "LoginGui", "LoginButton").SendEvent(new ClickEvent());
        EngineHost.Tick(1f / 30f);

        Assert.Equal("Please enter a username and password.", Q<Label>(scene, "LoginGui", "LoginMessage").text);
        Assert.True(Q<Button>(scene, "LoginGui", "LoginButton").enabledSelf);
    }

    /// <summary>
    /// An empty subclass, so these checks get a Singleton type of their own.
    /// </summary>
    private class Probe : Singleton<Probe> { }

    [Fact]
    public void Singleton_MadeAgainAfterTheFirstWasDestroyed_IsTheNewOne()
    {
        EngineHost.Reset();
        EngineHost.EchoLog = false;
        var first = new GameObject("first").AddComponent<Probe>();
        Assert.Same(first, Probe.Instance);
        UnityEngine.Object.Destroy(first.gameObject);

        var second = new GameObject("second").AddComponent<Probe>();
        // A destroyed Object converts to false, so this checks that adding the second component
        // did not destroy it.
        Assert.True(second, "the new instance destroyed itself");
        Assert.Same(second, Probe.Instance);
        UnityEngine.Object.Destroy(second.gameObject);

        // A component added to an inactive object must also become Instance.
        var hidden = new GameObject("third");
        hidden.SetActive(false);
        var third = hidden.AddComponent<Probe>();
        Assert.Same(third, Probe.Instance);
    }
}
