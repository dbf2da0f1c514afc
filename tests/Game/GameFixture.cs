/*
 * Builds the worlds, tile and unit types, items and units that the game tests share, and stands in
 * for the server and client those tests talk through. World lays out a grid of tile size 1, Unit
 * and its Npc and Player variants place units on grid cells, and Interact drives an interaction
 * the way the server's Interact command would, ticking world time until the result arrives.
 * TestClient records what the game sends it (messages, opened and closed GUIs) in lists the tests
 * inspect afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using MagnaliumEngine;
using MagnaliumEngine.Data;
using MagnaliumEngine.Net.Server;
using VoidKingdoms.Accounts;
using VoidKingdoms.Game;
using VoidKingdoms.Net.Server;
using Xunit;

namespace Tests.Game;

/// <summary>
/// Factory methods with fixed defaults, so each test states only what matters to it; every call
/// builds new instances and nothing is cached.
/// </summary>
internal static class Fx
{
    /// <summary>
    /// Tiles are walkable unless stated otherwise; of the presets only Wall, Sea and Void block
    /// movement.
    /// </summary>
    public static GridTileType Tile(string name, bool walkable = true) => new() { Name = name, SingularName = name.ToLowerInvariant(), Walkable = walkable };
    public static GridTileType Grass() => Tile("Grass");
    public static GridTileType Wall() => Tile("Wall", walkable: false);
    public static GridTileType Mountain() => Tile("Mountain");
    public static GridTileType Sea() => Tile("Sea", walkable: false);
    public static GridTileType Void() => Tile("Void", walkable: false);

    /// <summary>
    /// Visibility range defaults to 2; the ghosting and beast tests raise or lower it to control
    /// what a unit can see.
    /// </summary>
    public static UnitTypeData UnitType(string name = "Human", int visibility = 2) =>
        new() { Name = name, SingularName = name.ToLowerInvariant(), ExamineDescription = $"It's a {name.ToLowerInvariant()}.", VisibilityRange = visibility };

    /// <summary>
    /// The plural is the lowercased name plus s, so a stack of 3 Coin items reads as 3 coins in the
    /// loot messages.
    /// </summary>
    public static ItemTypeData ItemType(string name, bool stackable = false) =>
        new() { Name = name, SingularName = name.ToLowerInvariant(), PluralName = name.ToLowerInvariant() + "s", Article = "a", IsStackable = stackable, ExamineDescription = $"Some {name}." };

    /// <summary>
    /// Damage rolls run from 1 to maxDamage, reach defaults to 0.5 and every weapon has a 2 second
    /// cooldown, which the out-of-range attack test checks.
    /// </summary>
    public static MeleeWeaponTypeData Weapon(string name, int maxDamage, float range = 0.5f) =>
        new() { Name = name, MinimumDamage = 1, MaximumDamage = maxDamage, MaximumRange = range, AttackCooldown = TimeSpan.FromSeconds(2) };

    public static Item Item(ItemTypeData type, int quantity = 1) => new(type) { Quantity = quantity };
    /// <summary>
    /// Each weapon or armour item gets its own non-stackable item type named after it, and the
    /// combat data is held on the added component.
    /// </summary>
    public static Item WeaponItem(MeleeWeaponTypeData data) => With(new Item(ItemType(data.Name)), i => i.AddComponent<MeleeWeaponItem>().TypeData = data);
    public static Item ArmorItem(string name, int armor) => With(new Item(ItemType(name)), i => i.AddComponent<Armor>().TypeData = new() { Name = name, ArmorValue = armor });
    /// <summary>
    /// Food is always a stackable Apple, with its nourishment set on the Food component.
    /// </summary>
    public static Item FoodItem(float nourishment, int quantity = 1) =>
        With(Item(ItemType("Apple", stackable: true), quantity), i => i.AddComponent<Food>().TypeData = new() { Name = "Apple", Nourishment = nourishment });
    /// <summary>
    /// Applies change to value and hands the same instance back, so the factories above can
    /// configure an object inside one expression.
    /// </summary>
    private static T With<T>(T value, Action<T> change) { change(value); return value; }

    /// <summary>A w×l world of tileSize 1 filled with <paramref name="fill"/> (grass by default).</summary>
    public static World World(int width, int length, GridTileType fill = null, string name = null)
    {
        // Without a name a GUID is appended, so separately built worlds do not share a name.
        var world = new World(new SpecialWorldName(name ?? "World-" + Guid.NewGuid()), new Grid(width, length, 1f));
        // A fresh grass type is made for each world unless a fill is given; every tile then points
        // at that one type instance, so changing its properties changes all tiles.
        fill ??= Grass();
        foreach (var tile in world.Grid.GetTiles()) tile.TileType = fill;
        return world;
    }

    public static void SetTiles(World world, GridTileType type, params (int x, int z)[] positions)
    {
        // Coordinates are grid cells, not world positions; each listed cell gets the given type.
        foreach (var (x, z) in positions) world.Grid.GetTile(new GridPosition(x, z)).TileType = type;
    }

    public static Unit Unit(World world, int x, int z, UnitTypeData type = null)
    {
        var unit = new Unit(type ?? UnitType());
        // GetWorldPosition turns the grid cell into the world position the unit is placed at.
        unit.SetPosition(world, world.Grid.GetWorldPosition(x, z));
        return unit;
    }

    public static Unit Npc(World world, int x, int z, string name, Sex sex, UnitTypeData type = null) =>
        With(Unit(world, x, z, type), u => u.AddComponent(new NonPlayerCharacter { Name = name, Sex = sex }));
    public static Unit Player(World world, int x, int z, string name, Sex sex, UnitTypeData type = null) =>
        With(Unit(world, x, z, type), u => u.AddComponent(new PlayerCharacter { Name = name, Sex = sex }));

    public static BinaryReader Reader(Action<BinaryWriter> write)
    {
        // The stream is rewound after writing so the reader starts at the first byte written; the
        // writer is not disposed, since disposing a BinaryWriter also closes its stream.
        var ms = new MemoryStream();
        write(new BinaryWriter(ms));
        ms.Position = 0;
        return new BinaryReader(ms);
    }

    /// <summary>Schedules an interaction as the server's command does and ticks the world until it completes.</summary>
    public static UnitInteractionResult Interact(Unit unit, IWorldObject target, string name, TestClient client = null, Action<BinaryWriter> args = null)
    {
        // A null args callback sends the command with no argument data.
        var reader = args == null ? null : Reader(args);
        // With no client the command also has no server, which is how the item and unit tests call
        // it.
        var command = new CommandToServer(client, client?.Server, "Interact", reader);
        var action = UnitInteractAction.Set(client, unit, command, target, name);
        UnitInteractionResult result = null;
        // The completion handler is attached before any world time passes, and the loop below
        // stops as soon as it fires.
        action.InteractionCompleted += r => result = r;
        // At most 200 ticks of 250 ms, so 50 seconds of world time, before the assertion below
        // fails the test.
        for (int i = 0; i < 200 && result == null; i++)
            unit.World.AdvanceTime(TimeSpan.FromMilliseconds(250));
        Assert.NotNull(result);
        return result;
    }

    /// <summary>
    /// A keyword, when given, is written as the single string argument of the Talk interaction;
    /// without one no argument data is sent.
    /// </summary>
    public static void Talk(Unit unit, IWorldObject target, TestClient client, string keyword = null, string name = "Talk") =>
        Interact(unit, target, name, client, keyword == null ? null : w => w.Write(keyword));
}

/// <summary>
/// Minimal server that exposes only a datablock collection.
/// </summary>
internal sealed class TestServer : IServer
{
    public DatablockCollection DatablockCollection { get; } = new();
}

/// <summary>
/// Client double with no network: commands are dropped, Disconnect completes at once and
/// CommandReceived is never raised.
/// </summary>
internal sealed class TestClient : IGameClient
{
    public TestClient(TestServer server = null, Unit controlUnit = null)
    {
        Server = server ?? new TestServer();
        ControlUnit = controlUnit;
    }

    /// <summary>
    /// Every message sent to this client, in order, with its tags; tests compare this list or read
    /// LastMessage.
    /// </summary>
    public readonly List<(string Message, string Tags)> Messages = new();
    public readonly List<(string Gui, byte[] Data)> OpenedGuis = new();
    public readonly List<string> ClosedGuis = new();

    public int InstanceId => 1;
    public IServer Server { get; }
    public Observer Observer { get; } = new();
    public Unit ControlUnit { get; set; }
    public IAccount Account => null;
    public event Action<CommandToServer> CommandReceived;

    /// <summary>
    /// Built anew on each access from the current server and this client, for serializing data as
    /// it would be sent to this client.
    /// </summary>
    public SerializationContext Context => SerializationContext.TransmitToClient(Server, this);

    public void HandleConnection(IServer server) { }
    public Task Disconnect(string reason = null) => Task.CompletedTask;
    public void SendCommand(string commandName, Action<BinaryWriter, SerializationContext> dataWriter = null) { }
    public void SendMessage(string message, string tags) => Messages.Add((message, tags));
    /// <summary>
    /// The GUI's data writer runs immediately with this client's context, and the resulting bytes
    /// are kept for the test to decode.
    /// </summary>
    public void OpenGui(string guiName, Action<BinaryWriter, SerializationContext> dataWriter)
    {
        var ms = new MemoryStream();
        dataWriter(new BinaryWriter(ms), Context);
        OpenedGuis.Add((guiName, ms.ToArray()));
    }
    public void CloseGui(string guiName) => ClosedGuis.Add(guiName);

    /// <summary>
    /// Null when no message has arrived yet.
    /// </summary>
    public string LastMessage => Messages.Count == 0 ? null : Messages[^1].Message;
}
