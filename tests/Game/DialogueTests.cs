/*
 * Game tests for interaction options, dialogue trees and the star forge's crafting. Options come
 * from methods marked as interactions on an object and its behaviours, and signature errors
 * surface when the options are gathered or run. The dialogue tests attach handlers to an NPC, talk
 * to it and read both the options in the last dialogue GUI the test client opened and the messages
 * it received. The forge test also round-trips a pending action through serialization and lets
 * world time complete it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using VoidKingdoms.Game;
using Xunit;

namespace Tests.Game;

// G5 interactions, dialogue and the star forge.
public class DialogueTests
{
    /// <summary>
    /// The names are sorted so the comparison ignores the order in which options are found.
    /// </summary>
    private static string[] OptionNames(IInteractable target)
    {
        var options = new List<UnitInteractionOption>();
        target.GetInteractionOptions(options);
        return options.Select(o => o.Name).OrderBy(n => n).ToArray();
    }

    /// <summary>
    /// A method whose return type is not UnitInteractionResult is refused as soon as options are
    /// gathered.
    /// </summary>
    private sealed class WrongReturn { [Interaction] public string Poke() => ""; }
    /// <summary>
    /// A parameter the interaction cannot supply is accepted while gathering, but Execute throws.
    /// </summary>
    private sealed class WrongParameters { [Interaction] public UnitInteractionResult Poke(int times) => null; }

    [Fact]
    public void InteractionOptions_ComeFromInteractionMethodsOnTheObjectAndItsBehaviours()
    {
        var world = Fx.World(2, 1);
        var npc = Fx.Npc(world, 0, 0, "Greta", Sex.Female);

        Assert.Equal(new[] { "Drop", "Loot", "Split", "Talk" }, OptionNames(npc));
        Assert.Equal(new[] { "Eat", "Take" }, OptionNames(Fx.FoodItem(0.25f)));
        Assert.Equal(new[] { "Activate" }, OptionNames(new StarForge()));

        Assert.Throws<InvalidOperationException>(() => UnitInteractionOption.GetInteractionOptions(new WrongReturn(), new List<UnitInteractionOption>()));
        var wrong = new List<UnitInteractionOption>();
        UnitInteractionOption.GetInteractionOptions(new WrongParameters(), wrong);
        Assert.Throws<InvalidOperationException>(() => wrong[0].Execute(null));

        // An unknown option name yields a not-found result that is not a success.
        var unknown = Fx.Interact(Fx.Unit(world, 0, 0), npc, "Juggle");
        Assert.IsType<UnitInteractAction.UnitInteractionNotFound>(unknown);
        Assert.False(unknown.IsSuccess);
    }

    /// <summary>
    /// This decodes the payload of the most recently opened GUI, which must be the dialogue GUI,
    /// and returns the option keywords.
    /// </summary>
    private static string[] ShownOptions(TestClient client)
    {
        var (gui, bytes) = client.OpenedGuis[^1];
        Assert.Equal("DialogueGui", gui);
        var data = new DialogueGuiData();
        data.Deserialize(new BinaryReader(new MemoryStream(bytes)), client.Context);
        return data.Options.Select(o => o.Keyword).ToArray();
    }

    [Fact]
    public void Talk_WalksTheDialogueTree_OfferingAndAnsweringOnlyOptionsWhoseConditionsHold_OrRandomLines()
    {
        var world = Fx.World(2, 1);
        var player = Fx.Unit(world, 0, 0);
        var client = new TestClient(controlUnit: player);
        var npc = Fx.Npc(world, 0, 0, "Greta", Sex.Female);
        var root = new DialogueNode("root");
        root.AddHandler(new SingleLineReader("Welcome, traveller.", "greet", "Hello"));
        var secret = new SingleLineReader("The key is under the mat.", "secret", "Any secrets?");
        // Secret is offered only while the player holds a Badge; choosing it without one gives the
        // refusal line.
        secret.AddCondition(new DialogueCondition((p, i) => i.Unit.Inventory.GetItemCount("Badge") > 0, (p, i) => DialogueNode.Respond(i, "I don't know you.")));
        secret.AddHandler(new SingleLineReader("Behind the well.", "deeper", "Where else?"));
        root.AddHandler(secret);
        // A node given only a name is never among the shown options in this test.
        root.AddHandler(new DialogueNode("unlabelled"));
        npc.GetComponent<NonPlayerCharacter>().DialogueHandler = root;

        Fx.Talk(player, npc, client);
        Assert.Equal(new[] { "greet" }, ShownOptions(client));

        Fx.Talk(player, npc, client, "secret");
        // The refusal is sent with the dialogue-npc tag and no speaker prefix.
        Assert.Equal(("I don't know you.", "dialogue-npc"), client.Messages[^1]);
        Fx.Talk(player, npc, client, "greet");
        Assert.Equal("Greta: Welcome, traveller.", client.LastMessage);
        // By this point the dialogue GUI has been closed exactly once.
        Assert.Equal("DialogueGui", Assert.Single(client.ClosedGuis));
        Fx.Talk(player, npc, client, "nonsense");
        Assert.Equal("Invalid dialogue option: nonsense", client.LastMessage);
        Fx.Talk(player, npc, client, "deeper"); // below the locked secret
        Assert.Equal("Invalid dialogue option: deeper", client.LastMessage);

        player.Inventory.AddItem(Fx.Item(Fx.ItemType("Badge")));
        Fx.Talk(player, npc, client);
        Assert.Equal(new[] { "greet", "secret" }, ShownOptions(client));
        Fx.Talk(player, npc, client, "secret");
        Assert.Equal("Greta: The key is under the mat.", client.LastMessage);

        Fx.Talk(player, Fx.Npc(world, 0, 0, "Mute", Sex.Male), client);
        Assert.Equal("Mute doesn't seem to have anything to say right now.", client.LastMessage);
        // RandomLineReader picks among its lines, so each of the four talks must give one of them.
        npc.GetComponent<NonPlayerCharacter>().DialogueHandler = new RandomLineReader("root", null, "x", "y");
        for (int i = 0; i < 4; i++) Fx.Talk(player, npc, client);
        Assert.All(client.Messages.TakeLast(4), m => Assert.Contains(m.Message, new[] { "Greta: x", "Greta: y" }));
    }

    [Theory]
    [InlineData(ScrollMode.RepeatLast, "Greta: b")]
    [InlineData(ScrollMode.Restart, "Greta: a")]
    [InlineData(ScrollMode.Stop, "Greta doesn't seem to have anything to say right now.")]
    public void ScrollingLines_AdvanceForEachUnit_ThenFollowTheScrollMode(ScrollMode mode, string third)
    {
        var world = Fx.World(2, 1);
        var player = Fx.Unit(world, 0, 0);
        var client = new TestClient(controlUnit: player);
        var npc = Fx.Npc(world, 0, 0, "Greta", Sex.Female);
        npc.GetComponent<NonPlayerCharacter>().DialogueHandler = new ScrollingLineReader("root", null, mode, "a", "b");

        for (int i = 0; i < 3; i++) Fx.Talk(player, npc, client);
        Fx.Talk(Fx.Unit(world, 0, 0), npc, client);

        Assert.Equal(new[] { "Greta: a", "Greta: b", third, "Greta: a" }, client.Messages.Select(m => m.Message));
    }

    [Fact]
    public void StarForge_SmeltsTwoOresIntoAnIngot_AndCraftsASwordFromTwoIngots()
    {
        // The server's collection supplies the ingot and sword types that the forge creates.
        var server = new TestServer();
        var swordStats = Fx.Weapon("IronSword", 8);
        server.DatablockCollection.Store(Fx.ItemType("IronIngot", stackable: true));
        server.DatablockCollection.Store(Fx.ItemType("IronSword"));
        server.DatablockCollection.Store(swordStats);
        var world = Fx.World(2, 1);
        var smith = Fx.Unit(world, 0, 0);
        var client = new TestClient(server, smith);
        var forge = new StarForge();
        forge.SetPosition(world, smith.Position);
        var ore = Fx.ItemType("IronOre", stackable: true);
        smith.Inventory.AddItem(Fx.Item(ore, 1));

        Fx.Talk(smith, forge, client, name: "Activate");
        // With a single ore, only "nevermind" is offered.
        Assert.Equal(new[] { "nevermind" }, ShownOptions(client));
        Assert.Contains("don't seem to possess the necessary materials", client.LastMessage);
        // Choosing smelt anyway fails and leaves the ore in place.
        Fx.Talk(smith, forge, client, "smelt", "Activate");
        Assert.Equal("You lack the required items.", client.LastMessage);
        Assert.Equal(1, smith.Inventory.GetItemCount(ore));

        smith.Inventory.AddItem(Fx.Item(ore, 3));
        Fx.Talk(smith, forge, client, name: "Activate");
        Assert.Equal(new[] { "smelt", "nevermind" }, ShownOptions(client));
        Fx.Talk(smith, forge, client, "smelt", "Activate");
        // Each smelt turns two ores into one ingot, so four ores and two smelts give two ingots.
        Assert.StartsWith("You smelt 2 ironores into", client.LastMessage);
        Fx.Talk(smith, forge, client, "smelt", "Activate");
        Assert.Equal(0, smith.Inventory.GetItemCount(ore));
        Assert.Equal(2, smith.Inventory.GetItemCount("IronIngot"));

        // Two ingots become a sword whose weapon stats are the stored datablock, giving a best
        // maximum damage of 8.
        Fx.Talk(smith, forge, client, "craft-sword", "Activate");
        Assert.Equal(0, smith.Inventory.GetItemCount("IronIngot"));
        var sword = smith.Inventory.GetItem("IronSword");
        Assert.Same(swordStats, sword.GetComponent<MeleeWeaponItem>().TypeData);
        Assert.Equal(8, smith.GetBestMeleeWeapon().BaseMaximumDamage);

        // An action restored from a save holds only its target's id, and still reaches the forge.
        UnitInteractAction.Set(client, smith, new MagnaliumEngine.Net.Server.CommandToServer(client, server, "Interact", null), forge, "Activate");
        // The action list is round-tripped with a null context, so the restored action holds only
        // the forge's id.
        smith.Actions.Deserialize(Fx.Reader(w => smith.Actions.Serialize(w, null)), null);
        UnitInteractionResult restored = null;
        ((UnitInteractAction)smith.Actions.Current).InteractionCompleted += r => restored = r;
        // Advancing world time lets the restored action run, and its completion event reports
        // success.
        world.AdvanceTime(TimeSpan.FromSeconds(1));
        Assert.True(restored?.IsSuccess);
    }
}
