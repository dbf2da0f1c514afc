/*
 * Checks that world images answer the player: examining a unit, an item and a feature through
 * their context menus, walking to a tile from its menu, and taking an item with the primary Select
 * action. Each check waits on what the server sends back, either a message in PlayGui's list or a
 * change to the player's unit and inventory. Failure texts list the messages received.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;

namespace Tests.Client;

/// <summary>C4, C5, C7, C9: the world images' context menus and primary actions, and the server's answers in PlayGui's message list.</summary>
[Collection(ClientCollection.Name)]
public class WorldTests
{
    [Fact]
    public void Examine_UnitItemAndFeature_ShowsServerMessages()
    {
        using var session = ClientSession.Enter();
        // Choose picks the named option from the image's context menu. Each expected message is
        // the server's examine text for that object.
        session.Choose("Unit rat", "Examine rat");
        Assert.True(session.WaitForMessage("A small rat."), string.Join("|", session.Messages()));
        session.Choose("Item 2 iron ores", "Examine 2 iron ores");
        Assert.True(session.WaitForMessage("A lump of iron ore."), string.Join("|", session.Messages()));
        session.Choose("Feature StarForge", "Examine StarForge");
        Assert.True(session.WaitForMessage("A forge burning with starlight."), string.Join("|", session.Messages()));
    }

    [Fact]
    public void TileContextMenu_OffersWalk_AndWalkingMovesThePlayer()
    {
        using var session = ClientSession.Enter();
        // Tile image names carry a trailing space after the coordinates, as everywhere in these
        // tests.
        session.Point("Tile 10,10 ");
        EngineHost.PressButton("Context");
        Assert.True(ClientSession.TickUntil(() => session.IsOpen("ContextMenu")));
        // A plain tile offers a single option, and its text must begin with "Walk to".
        var walk = Assert.Single(session.ContextOptions());
        Assert.StartsWith("Walk to", walk.text);

        walk.SendEvent(new ClickEvent());
        var player = session.Image("Unit player");
        var target = session.Image("Tile 10,10 ").transform.position;
        // Arrival means coming within 0.2 units of the tile image. The unit's grid position must
        // then also read 10,10.
        Assert.True(ClientSession.TickUntil(() => (player.transform.position - target).magnitude < 0.2f, 20), $"player at {player.transform.position}");
        Assert.Equal(10, PlayGui.Instance.ActiveUnit.Tile.GridPosition.X);
        Assert.Equal(10, PlayGui.Instance.ActiveUnit.Tile.GridPosition.Z);
    }

    [Fact]
    public void TakeItem_LeavesTheGround_AndIsInTheInventory()
    {
        using var session = ClientSession.Enter();
        session.Point("Item 2 iron ores");
        // The image is kept before the Select, so the same object can still be checked after it
        // leaves the ground.
        var image = session.Image("Item 2 iron ores");
        EngineHost.PressButton("Select");
        // The taken item's image must become inactive, and after that Image no longer finds it.
        Assert.True(ClientSession.TickUntil(() => !image.activeSelf, 20), "the taken item's image stayed on the ground");
        Assert.Null(session.Image("Item 2 iron ores"));
        // The inventory must hold a single IronOre stack, and it must have both ores.
        var ore = Assert.Single(PlayGui.Instance.ActiveUnit.Inventory.GetItems(), i => i.TypeData.Name == "IronOre");
        Assert.Equal(2, ore.Quantity);
        Assert.True(session.WaitForMessage("iron ore"), string.Join("|", session.Messages()));
    }
}
