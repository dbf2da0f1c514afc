/*
 * Drives two fights against the server: attacking a rat until it dies and then looting it through
 * the context menu, and walking into a wolf's reach until the player dies and respawns. Each test
 * opens its own session with ClientSession.Enter and disposes it at the end. Game time only
 * advances through ClientSession.TickUntil polls, each with a tick limit. Failure texts carry the
 * session's messages, so a timeout shows what the server said.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;
using VoidKingdoms.Game;
using Xunit;

namespace Tests.Client;

/// <summary>C6 attacking until the target dies, and the player's death and respawn; C9 looting the dead.</summary>
[Collection(ClientCollection.Name)]
public class CombatTests
{
    [Fact]
    public void AttackRat_UntilItDies_ThenLootIt()
    {
        using var session = ClientSession.Enter();
        // Point returns the image it aims at. Casting that image to UnitImage gives the live Unit
        // whose IsAlive the next poll reads.
        var rat = session.Point("Unit rat");
        var unit = ((UnitImage)rat).Unit;
        EngineHost.PressButton("Select");
        // Select on the rat starts the attack. The test then waits, within a limit of 40, for the
        // rat to die, and then for a message naming it.
        Assert.True(ClientSession.TickUntil(() => !unit.IsAlive, 40), "the rat lives: " + string.Join("|", session.Messages()));
        Assert.True(session.WaitForMessage("rat"), string.Join("|", session.Messages()));

        session.WalkTo(9, 12); // out of the way of the camera's view of the rat
        session.Point("Unit rat");
        EngineHost.PressButton("Context");
        Assert.True(ClientSession.TickUntil(() => session.IsOpen("ContextMenu")));
        // The dead rat offers exactly these two options in this order, so option 0 is Loot.
        Assert.Equal(new[] { "Loot rat", "Examine rat" }, session.ContextOptions().Select(b => b.text));
        session.ContextOptions()[0].SendEvent(new ClickEvent());
        // The loot is expected as an IronOre stack of quantity 2 in the active unit's inventory.
        Assert.True(ClientSession.TickUntil(() => PlayGui.Instance.ActiveUnit.Inventory.GetItems().Any(i => i.TypeData.Name == "IronOre" && i.Quantity == 2), 20),
            string.Join("|", session.Messages()));
    }

    [Fact]
    public void PlayerKilledByTheWolf_GetsTheRespawnMenu_AndRespawns()
    {
        using var session = ClientSession.Enter();
        // This Unit is read once and used for every later check of health, life and tile,
        // including after the respawn.
        var player = PlayGui.Instance.ActiveUnit;
        var respawnMenu = session.Q<VisualElement>("PlayGui", "RespawnMenu");
        Assert.Equal(DisplayStyle.None, respawnMenu.style.display.value);

        // Walk up to the wolf (it hunts what it sees within two tiles) and let it bite.
        float nextWalk = 0;
        // Polls until the player has lost any hit point. Through nextWalk, a new walk is ordered
        // at most every 3 seconds of game time, so a walk under way is not restarted on each tick.
        Assert.True(ClientSession.TickUntil(() =>
        {
            if (player.Health.HitPoints < player.Health.MaxHitPoints)
                return true;
            if (Time.time >= nextWalk)
            {
                var wolf = session.Image("Unit wolf")?.GetComponent<UnitImage>().Unit;
                var p = wolf?.Tile?.GridPosition;
                var at = player.Tile.GridPosition;
                // Once the wolf is within one tile on both X and Z, the player stops walking and
                // waits to be bitten.
                if (p != null && System.Math.Abs(p.Value.X - at.X) <= 1 && System.Math.Abs(p.Value.Z - at.Z) <= 1)
                    return false;
                // With no wolf image or tile, the player heads for tile 11,5. Otherwise it heads
                // one step lower in X and one step higher in Z than the wolf: a wolf at 12,6 gives
                // "Tile 11,7 ".
                if (session.TryPoint(p == null ? "Tile 11,5 " : $"Tile {p.Value.X - 1},{p.Value.Z + 1} ", 2))
                    EngineHost.PressButton("Select");
                nextWalk = Time.time + 3;
            }
            return false;
        }, 60), "the wolf never attacked");

        Assert.True(ClientSession.TickUntil(() => !player.IsAlive, 120), "the player survived: " + player.Health.HitPoints);
        Assert.True(ClientSession.TickUntil(() => respawnMenu.style.display.value == DisplayStyle.Flex));
        // The health text must begin with the hit points held at death over 10, for example "0 /
        // 10 (".
        Assert.StartsWith($"{player.Health.HitPoints} / 10 (", session.Q<Label>("PlayGui", "HealthBarText").text); // 0 or below

        session.Click("PlayGui", "RespawnButton");
        Assert.True(ClientSession.TickUntil(() => player.IsAlive && respawnMenu.style.display.value == DisplayStyle.None, 20));
        // After the respawn, the player must stand on tile 8,8.
        Assert.Equal(8, player.Tile.GridPosition.X);
        Assert.Equal(8, player.Tile.GridPosition.Z);
    }
}
