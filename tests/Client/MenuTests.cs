/*
 * Checks the menus reached from the play screen: the options menu through the settings and quit
 * screens, the debug overlay toggled by F3, and the quit menu opened by Escape. Most key presses
 * and clicks are followed by one tick of 1/30 s before the screens are read. session.Build
 * rebuilds the scene to show which settings outlast it.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;

namespace Tests.Client;

/// <summary>C11 options, C12 debug overlay, C13 quit menu: Gui's keys and PlayGui's toolbar.</summary>
[Collection(ClientCollection.Name)]
public class MenuTests
{
    [Fact]
    public void Options_ChangedRotationRate_IsAppliedAndKeptForTheNextStart()
    {
        using var session = ClientSession.Enter();
        session.Click("PlayGui", "SettingsButton");
        // A tick follows each click before the next screen is used.
        EngineHost.Tick(1f / 30f);
        session.Click("QuitGui", "OptionsButton");
        EngineHost.Tick(1f / 30f);
        Assert.True(session.IsOpen("OptionsMenu"));
        var slider = session.Q<VisualElement>("OptionsMenu", "OptionsContainer").Query<Slider>().ToList().Single(s => s.label == "Rotation Rate");
        // The rotation rate starts at 1.
        Assert.Equal(1f, slider.value);

        // Setting the slider's value must change the camera's rate at once, before the menu
        // closes.
        slider.value = 2.5f;
        Assert.Equal(2.5f, CameraController.Instance.RotateRate);
        session.Click("OptionsMenu", "CloseButton");
        Assert.False(session.IsOpen("OptionsMenu"));

        // Rebuilding the scene in the same session stands for the next start, and the rate must
        // survive it.
        session.Build();
        Assert.Equal(2.5f, CameraController.Instance.RotateRate);
    }

    [Fact]
    public void F3_TogglesTheDebugOverlay_WithWorldAndControlUnit()
    {
        using var session = ClientSession.Enter();
        EngineHost.PressKey(KeyCode.F3);
        EngineHost.Tick(1f / 30f);
        Assert.True(session.IsOpen("DebugGui"));
        // The text must match exactly, including its CRLF line break: world Void Nexus on a 16x16
        // grid.
        Assert.Equal("World: Void Nexus\r\nGrid Size: 16x16", session.Q<Label>("DebugGui", "WorldInfoLabel").text);
        // Polled, because the control-unit line only has to appear some time after the overlay
        // opens.
        Assert.True(ClientSession.TickUntil(() => session.Q<Label>("DebugGui", "ControlUnitInfoLabel").text.StartsWith("Control Unit: player")));
        Assert.Contains("Ghosted Objects:", session.Q<Label>("DebugGui", "WorldUpdateStatsLabel").text);

        EngineHost.PressKey(KeyCode.F3);
        EngineHost.Tick(1f / 30f);
        Assert.False(session.IsOpen("DebugGui"));
    }

    [Fact]
    public void Escape_OpensQuitMenu_ResumeWebsiteAndLogOut()
    {
        using var session = ClientSession.Enter();
        EngineHost.PressKey(KeyCode.Escape);
        EngineHost.Tick(1f / 30f);
        Assert.True(session.IsOpen("QuitGui"));
        Assert.False(session.IsOpen("PlayGui"));
        session.Click("QuitGui", "ResumeButton");
        Assert.False(session.IsOpen("QuitGui"));
        Assert.True(session.IsOpen("PlayGui"));

        EngineHost.PressKey(KeyCode.Escape);
        EngineHost.Tick(1f / 30f);
        session.Click("QuitGui", "WebsiteButton");
        // The website button must open exactly one URL, the client's HomeUrl.
        Assert.Equal(VKClient.HomeUrl, Assert.Single(EngineHost.OpenedUrls));
        session.Click("QuitGui", "LogOutButton");
        EngineHost.Tick(1f / 30f);
        Assert.True(session.IsOpen("LoginGui"));
        Assert.False(session.IsOpen("QuitGui") || session.IsOpen("PlayGui"));
        // After logging out, no world images are left in the scene.
        Assert.Empty(session.Images());
    }
}
