/*
 * Checks the path from a server world to a client world: an Observer decides which objects a
 * controlled unit can see and which datablocks must go with them, those results plus the visible
 * world events are packed into a WorldUpdate, serialized with the player's context and replayed by
 * MyGameClient into its own world. The first test follows one full update and then an in-place
 * refresh; the second checks that the observer reports only changes, drops objects that leave
 * sight and brings back objects marked to be ghosted always.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MagnaliumEngine.Net.Client;
using VoidKingdoms.Game;
using VoidKingdoms.Net.Client;
using VoidKingdoms.Net.Commands;
using VoidKingdoms.Net.Events;
using Xunit;

namespace Tests.Game;

// G7: a server world ghosted through an Observer into a client's world.
public class GhostingTests
{
    /// <summary>
    /// Connection that sends nothing and never delivers commands, so MyGameClient can be built
    /// without a server.
    /// </summary>
    private sealed class NullConnection : IServerConnection
    {
        public event Action<CommandToClient> CommandReceived;
        public Task SendCommandAsync(CommandToServer command) => Task.CompletedTask;
    }

    [Fact]
    public void WorldUpdate_RebuildsTheObservedServerWorldInTheClientWorld_AndRaisesItsEvents()
    {
        // Server side
        var world = Fx.World(4, 3, name: "Nexus");
        // A single mountain tile lets the test confirm that tile types, not just objects, reach
        // the client grid.
        Fx.SetTiles(world, Fx.Mountain(), (2, 1));
        // Deer, rock and forge are placed close enough to the wolf, whose visibility is 3, for the
        // observer to ghost them all.
        var wolf = Fx.Unit(world, 1, 1, Fx.UnitType("Wolf", visibility: 3));
        wolf.AddComponent<UnitBeastBehavior>();
        wolf.Health.HitPoints = 7;
        var pelt = Fx.Item(Fx.ItemType("Pelt"));
        var apples = Fx.FoodItem(0.5f, quantity: 3);
        wolf.Inventory.AddItem(pelt);
        wolf.Inventory.AddItem(apples);
        // The deer shares the wolf's cell, so the attack below is in reach.
        var deer = Fx.Unit(world, 1, 1, Fx.UnitType("Deer"));
        var rock = Fx.Item(Fx.ItemType("Rock"));
        rock.SetPosition(world, world.Grid.GetWorldPosition(0, 1));
        var forge = new StarForge();
        forge.SetPosition(world, world.Grid.GetWorldPosition(2, 2));
        // Setting the attack action first gives the client an action whose target must resolve to
        // the client's deer; PerformAttack then adds the only event so far, which Single picks
        // out.
        UnitAttackAction.Set(wolf, deer);
        wolf.PerformAttack(deer);
        var attack = (AttackResult)world.CurrentEvents.Single();
        // The sound event follows the attack, and the client must receive both in that order.
        wolf.PlaySound("howl");

        var player = new TestClient(new TestServer(), wolf);
        var observer = player.Observer;
        // Both calls return true here because everything is new to this observer; their out events
        // carry the ghost and datablock changes to send.
        Assert.True(observer.UpdateGhosts(wolf, out var ghostsChanged));
        Assert.True(observer.UpdateDatablocks(observer.GhostedObjects, out var datablocksAdded));
        var update = new WorldUpdate();
        // The order in NetEvents is datablocks, then ghost changes, then the world events the
        // player can see, and the client raises them in that same order.
        update.NetEvents.Add(datablocksAdded);
        update.NetEvents.Add(ghostsChanged);
        update.NetEvents.AddRange(world.CurrentEvents.Where(e => e.IsVisible(player)));
        var setWorld = new SetWorld { WorldIdentifier = world.Identifier, GridTileSize = 1f, GridWidth = 4, GridLength = 3 };

        // Client side
        var client = new MyGameClient(new NullConnection());
        var received = new List<GameEvent>();
        client.NetEventReceived += received.Add;
        // SetWorld must be applied first: it creates the 4 by 3 client world with tile size 1 that
        // WorldUpdate then fills in.
        client.SetWorld(Fx.Reader(w => setWorld.Serialize(w, player.Context)));
        client.WorldUpdate(Fx.Reader(w => update.Serialize(w, player.Context)));

        var clientWorld = client.World;
        Assert.Equal(world.Identifier, clientWorld.Identifier);
        // Client objects are looked up by the server objects' ids, so identity across the two
        // worlds rests on ids.
        var clientWolf = clientWorld.UnitManager.GetUnit(wolf.Id);
        var clientDeer = clientWorld.UnitManager.GetUnit(deer.Id);
        Assert.Equal("Wolf", clientWolf.TypeData.Name);
        Assert.Equal(wolf.Position, clientWolf.Position);
        Assert.NotNull(clientWolf.GetComponent<UnitBeastBehavior>());
        Assert.Equal(7, clientWolf.Health.HitPoints);
        Assert.Equal(new[] { "Apple", "Pelt" }, clientWolf.Inventory.GetItems().Select(i => i.TypeData.Name).OrderBy(n => n));
        Assert.Equal(0.5f, clientWolf.Inventory.GetItem(apples.Id).GetComponent<Food>().BaseNourishment);
        // Assert.Same shows that references inside ghosted state are rebuilt as links to client
        // objects rather than separate copies.
        Assert.Same(clientDeer, clientWolf.Actions.GetAction<UnitAttackAction>().Target);
        Assert.Equal(wolf.Actions.CooldownTime, clientWolf.Actions.CooldownTime);
        Assert.Equal("Mountain", clientWorld.Grid.GetTile(new GridPosition(2, 1)).TileType.Name);
        Assert.Equal(rock.Position, clientWorld.ItemManager.GetItem(rock.Id).Position);
        Assert.IsType<StarForge>(clientWorld.TileFeatureManager.GetTileFeature(forge.Id));

        // Events arrive in the order they were packed; indexes 2 and 3 below rely on it.
        Assert.Equal(new[] { typeof(DatablocksAddedEvent), typeof(GhostsChangedEvent), typeof(AttackResult), typeof(PlaySoundEvent) }, received.Select(e => e.GetType()));
        var clientAttack = (AttackResult)received[2];
        Assert.Same(clientWolf, clientAttack.Attacker);
        Assert.Same(clientDeer, clientAttack.Target);
        // The wolf carries no weapon, so the attack used its unarmed attack, and the client
        // resolves that to its own wolf's unarmed attack.
        Assert.Same(clientWolf.UnarmedAttack, clientAttack.Weapon);
        Assert.Equal((attack.Type, attack.DamageValue), (clientAttack.Type, clientAttack.DamageValue));
        var howl = (PlaySoundEvent)received[3];
        Assert.Equal(("howl", wolf.Id), (howl.SoundKey, howl.SourceEntityId.Value));

        // A later update refreshes a ghosted object in place.
        wolf.Health.ApplyDamage(3);
        wolf.Inventory.RemoveItem(pelt);
        var refresh = new WorldUpdate();
        // This refresh lists only the wolf as ghosted, with no datablock or ghost change events.
        refresh.GhostedObjects.Add(wolf);
        client.WorldUpdate(Fx.Reader(w => refresh.Serialize(w, player.Context)));

        // The same client unit instance is updated rather than replaced.
        Assert.Same(clientWolf, clientWorld.UnitManager.GetUnit(wolf.Id));
        Assert.Equal(4, clientWolf.Health.HitPoints);
        Assert.Null(clientWolf.Inventory.GetItem(pelt.Id));
    }

    [Fact]
    public void Observer_ReportsObjectsLeavingSight_AndSendsEachDatablockOnce()
    {
        // One row of 8 cells: the deer starts one cell from a scout with visibility 1 and is later
        // moved to cell 6, out of sight.
        var world = Fx.World(8, 1);
        var scout = Fx.Unit(world, 0, 0, Fx.UnitType("Scout", visibility: 1));
        var deer = Fx.Unit(world, 1, 0, Fx.UnitType("Deer"));
        var observer = new Observer();

        observer.UpdateGhosts(scout, out _);
        Assert.True(observer.UpdateDatablocks(observer.GhostedObjects, out var blocks));
        // The first datablock update includes the deer's type data, since the deer is now ghosted.
        Assert.Contains(deer.TypeData, blocks.DatablocksAdded);
        // Nothing changed since the previous calls, so both report false and nothing would be sent
        // again.
        Assert.False(observer.UpdateGhosts(scout, out _));
        Assert.False(observer.UpdateDatablocks(observer.GhostedObjects, out _));

        deer.Position = world.Grid.GetWorldPosition(6, 0);
        Assert.True(observer.UpdateGhosts(scout, out var left));
        Assert.Equal(new IGhostObject[] { deer }, left.GhostedObjectsRemoved);
        Assert.DoesNotContain(deer, observer.GhostedObjects);

        // GhostAlways makes the observer ghost the deer again although it is still out of the
        // scout's sight.
        observer.GhostAlways(deer);
        observer.UpdateGhosts(scout, out var always);
        Assert.Contains(deer, always.GhostedObjectsAdded);
    }
}
