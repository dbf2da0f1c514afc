/*
 * Checks sound and camera behaviour: a punch clip played on the attacking player's image, hover
 * and click clips from an AudioButton, and camera turning and zooming whose size scales with
 * CameraController's rates. Sounds are read back from EngineHost.PlayedSounds, which the test
 * indexes in play order. Camera motion is measured over fixed frames of 1/30 s.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;

namespace Tests.Client;

/// <summary>C15 sounds of server events and of buttons; issue 10 part 2, the camera under the scene.</summary>
[Collection(ClientCollection.Name)]
public class EffectsTests
{
    [Fact]
    public void AttackSound_PlaysOnTheAttackersImage_ButtonsPlayHoverAndClickSounds()
    {
        using var session = ClientSession.Enter();
        var player = session.Image("Unit player");
        var rat = ((UnitImage)session.Point("Unit rat")).Unit;
        EngineHost.PressButton("Select");
        // Some played sounds may have no clip, hence the null-conditional on Clip.
        Assert.True(ClientSession.TickUntil(() => EngineHost.PlayedSounds.Any(s => s.Clip?.name == "punch"), 40), "no punch heard; rat alive: " + rat.IsAlive);
        // The first punch's AudioSource must sit on the player's GameObject, the attacker, not on
        // the rat.
        Assert.Equal(player, EngineHost.PlayedSounds.First(s => s.Clip?.name == "punch").Source.gameObject);

        var button = session.Q<AudioButton>("PlayGui", "SettingsButton");
        // Counting the sounds first lets the assertions look only at those the button events add.
        // The hover sound must be at index before, and the click sound anywhere after it.
        int before = EngineHost.PlayedSounds.Count;
        button.SendEvent(new MouseOverEvent());
        button.SendEvent(new ClickEvent());
        Assert.Equal("button-hover", EngineHost.PlayedSounds[before].Clip.name);
        Assert.Contains("button-click", EngineHost.PlayedSounds.Skip(before + 1).Select(s => s.Clip.name));
    }

    [Fact]
    public void Camera_TurnsWhileArrowHeld_ZoomsOnScroll_FasterAtHigherRates()
    {
        using var session = ClientSession.Enter();
        var camera = session.Scene.Camera.transform;
        var target = session.Image("Unit player").transform;
        // Gives the camera's heading in degrees around the vertical axis, taken from Atan2 of its
        // forward vector's x and z.
        float Heading() { var f = camera.rotation * new Vector3(0, 0, 1); return MathF.Atan2(f.x, f.z) * 180 / MathF.PI; }
        // Holds the left arrow for 10 frames of 1/30 s, a third of a second, then ticks one more
        // frame after the release. Returns the absolute change in heading.
        float Turn()
        {
            float start = Heading();
            EngineHost.HoldKey(KeyCode.LeftArrow);
            for (int i = 0; i < 10; i++)
                EngineHost.Tick(1f / 30f);
            EngineHost.ReleaseKey(KeyCode.LeftArrow);
            EngineHost.Tick(1f / 30f);
            return Math.Abs(Heading() - start);
        }
        float Distance() => (camera.position - target.position).magnitude;
        // Ticks 300 frames (10 seconds) before and after one scroll step, and returns how much
        // nearer the camera came to the player's image.
        float Zoom()
        {
            for (int i = 0; i < 300; i++)
                EngineHost.Tick(1f / 30f);
            float start = Distance();
            EngineHost.Scroll(1);
            for (int i = 0; i < 300; i++)
                EngineHost.Tick(1f / 30f);
            return start - Distance();
        }

        float slowTurn = Turn(), slowZoom = Zoom();
        Assert.InRange(slowTurn, 20, 40);
        Assert.InRange(slowZoom, 0.5f, 2f);
        CameraController.Instance.RotateRate = 2;
        CameraController.Instance.ZoomRate = 2;
        // Doubling both rates must roughly double both amounts, within 10 percent either way: a
        // 30-degree slow turn must become 54 to 66 degrees.
        Assert.InRange(Turn(), slowTurn * 1.8f, slowTurn * 2.2f);
        Assert.InRange(Zoom(), slowZoom * 1.8f, slowZoom * 2.2f);
    }
}
