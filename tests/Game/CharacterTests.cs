/*
 * Game tests for saving player characters, examining things, building and validating avatars, and
 * activating scenarios. A CharacterManager writes through a DataFileManager rooted in a temporary
 * folder for each test, which Dispose deletes. The manager needs a serialization context over a
 * collection that holds the unit and item types its characters refer to. The examine tests place
 * units, items and a tile feature in a small world and read the message sent to a test client. The
 * avatar tests register options whose image layers come from compact "name:order[:c]" strings, and
 * capture what would be drawn.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MagnaliumEngine.Data;
using MagnaliumEngine.Net.Server;
using VoidKingdoms.Game;
using Xunit;

namespace Tests.Game;

// G6 characters, avatars and examining; G8 scenarios.
public class CharacterTests : IDisposable
{
    /// <summary>
    /// The "N" format drops the hyphens; each test instance gets its own folder.
    /// </summary>
    private readonly string root = Path.Combine(Path.GetTempPath(), "vk-characters-" + Guid.NewGuid().ToString("N"));
    private readonly UnitTypeData human = Fx.UnitType();
    private readonly ItemTypeData coin = Fx.ItemType("Coin", stackable: true);

    public void Dispose()
    {
        if (Directory.Exists(root)) Directory.Delete(root, recursive: true);
    }

    private CharacterManager Manager()
    {
        var datablocks = new DatablockCollection();
        datablocks.Store(human);
        datablocks.Store(coin);
        var manager = new CharacterManager(new DataFileManager(root));
        // Saving needs this context, as the check on a manager without one shows.
        manager.SetSerializationContext(SerializationContext.WriteToFile(datablocks));
        return manager;
    }

    [Fact]
    public void Characters_SaveLoadLoadAllAndDelete_ThroughTheDataFolder()
    {
        var world = Fx.World(2, 1, name: "Nexus");
        var bob = Fx.Player(world, 1, 0, "Bob", Sex.Male, human).GetComponent<PlayerCharacter>();
        bob.Avatar.Layers[Avatar.LAYER_HAIR] = "HairShort";
        bob.Avatar.Colors[Avatar.COLOR_HAIR] = new ColorRgb24(10, 20, 30);
        bob.Unit.Inventory.AddItem(Fx.Item(coin, 7));
        bob.Unit.Health.HitPoints = 4;
        // A manager without a serialization context refuses to save.
        Assert.Throws<InvalidOperationException>(() => new CharacterManager(new DataFileManager(root)).Save(bob));

        // The character is saved with one manager and loaded with another, so the result comes
        // from disk rather than a cache.
        Manager().Save(bob);
        var manager = Manager();
        var loaded = manager.Load("Bob", out var meta);

        Assert.Equal(bob.Unit.Id, loaded.Unit.Id);
        Assert.Equal(("Bob", Sex.Male), (loaded.Name, loaded.Sex));
        Assert.Equal("HairShort", loaded.Avatar.GetLayer(Avatar.LAYER_HAIR));
        Assert.Equal(new ColorRgb24(10, 20, 30), loaded.Avatar.GetColor(Avatar.COLOR_HAIR));
        Assert.Equal(4, loaded.Unit.Health.HitPoints);
        Assert.Equal(7, loaded.Unit.Inventory.GetItemCount(coin));
        Assert.Equal(bob.Unit.Position, loaded.Unit.Position);
        // The metadata records the world the character was in.
        Assert.Equal(new SpecialWorldName("Nexus"), meta.WorldIdentifier);
        // Load caches the character, so Fetch returns the same object.
        Assert.Same(loaded, manager.Fetch("Bob"));
        Assert.Null(manager.Load("Nobody", out _));

        manager.Save(Fx.Player(world, 0, 0, "Cara", Sex.Female, human).GetComponent<PlayerCharacter>());
        // A corrupt file goes straight into the Characters folder, to check that LoadAll reports
        // it and carries on.
        File.WriteAllBytes(Path.Combine(root, "Characters", "Broken.vkcharacter"), new byte[] { 1, 2, 3 });
        var errors = new List<string>();
        var fresh = Manager();
        // The first callback gets each character with its metadata; the second gets the failing
        // file and its exception.
        var all = fresh.LoadAll((c, m) => { }, (file, ex) => errors.Add(file));
        Assert.Equal(new[] { "Bob", "Cara" }, all.Select(c => c.Name).OrderBy(n => n));
        Assert.Contains("Broken", Assert.Single(errors));

        // Delete drops both the cached character and its file, so neither Fetch nor Load finds it
        // afterwards.
        Assert.True(fresh.Delete("Cara"));
        Assert.Null(fresh.Fetch("Cara"));
        Assert.Null(fresh.Load("Cara", out _));
    }

    /// <summary>
    /// This sends an Examine command that carries the serialized id. It returns the text of the
    /// last message the client received, which must be tagged "examine".
    /// </summary>
    private static string Examine(PlayerCharacter examiner, TestClient client, EntityId id)
    {
        examiner.Examine(new CommandToServer(client, client.Server, "Examine", Fx.Reader(id.Serialize)));
        Assert.Equal("examine", client.Messages[^1].Tags);
        return client.LastMessage;
    }

    [Fact]
    public void Examine_DescribesUnitsWithPronounsAndCondition_ItemsAndTileFeatures()
    {
        var world = Fx.World(3, 1);
        var bob = Fx.Player(world, 0, 0, "Bob", Sex.Male).GetComponent<PlayerCharacter>();
        var client = new TestClient(controlUnit: bob.Unit);
        var baker = Fx.Npc(world, 1, 0, "Greta", Sex.Female, Fx.UnitType("Baker"));
        // With 5 hit points the baker reads as Moderately Injured; the units left untouched read
        // as Healthy.
        baker.Health.HitPoints = 5;
        var cara = Fx.Player(world, 1, 0, "Cara", Sex.Female);
        var wolf = Fx.Unit(world, 2, 0, Fx.UnitType("Wolf"));
        var carried = Fx.Item(Fx.ItemType("Apple"));
        bob.Unit.Inventory.AddItem(carried);
        var lying = Fx.Item(Fx.ItemType("Rock"));
        lying.SetPosition(world, wolf.Position);
        var forge = new StarForge { TypeData = new TileFeatureTypeData { Name = "StarForge", ExamineDescription = "A forge of stars." } };
        forge.SetPosition(world, wolf.Position);

        // An NPC is described by its type with an article, a player by name. Pronouns follow sex,
        // and the wolf, which has none, is "It".
        Assert.Equal("It's a baker. She appears to be Moderately Injured.", Examine(bob, client, baker.Id));
        Assert.Equal("It's Cara! She appears to be Healthy.", Examine(bob, client, cara.Id));
        Assert.Equal("It's a wolf. It appears to be Healthy.", Examine(bob, client, wolf.Id));
        Assert.Equal("Some Apple.", Examine(bob, client, carried.Id));
        Assert.Equal("Some Rock.", Examine(bob, client, lying.Id));
        Assert.Equal("A forge of stars.", Examine(bob, client, forge.Id));
        // A fresh item id gives the unknown-item text, while a fresh unit id gives the not-found
        // text.
        Assert.Equal("It's an unknown type of item.", Examine(bob, client, EntityId.New<Item>()));
        Assert.Equal("Couldn't find anything to inspect.", Examine(bob, client, EntityId.New<Unit>()));
    }

    // Avatars

    private sealed class RecordingRenderer : ICompositeImageRenderer
    {
        /// <summary>
        /// These hold the last image and size passed in, for inspection after rendering.
        /// </summary>
        public CompositeImage Image;
        public int Size;
        public byte[] GetImageBytes(CompositeImage image, int size, int marginLeft, int marginTop, int marginRight, int marginBottom)
        {
            (Image, Size) = (image, size);
            return new byte[] { 42 };
        }
    }

    private static readonly ColorRgb24 Skin = new(200, 150, 120), Eyes = new(20, 80, 200), Hair = new(90, 50, 10);

    /// <summary>
    /// Each space-separated "image:order" part becomes a layer, and a third part marks it as
    /// colourized. BeardNone's empty string yields no layers.
    /// </summary>
    private static AvatarRenderer Renderer(RecordingRenderer recorder = null)
    {
        var renderer = new AvatarRenderer(recorder ?? new RecordingRenderer(), new DatablockCollection());
        foreach (var (name, layer, sex, images) in new[]
        {
            ("MaleHead1", "Head", Sex.Male, "head:10:c"), ("MaleNose1", "Nose", Sex.Male, "nose:50"), ("MaleMouth1", "Mouth", Sex.Male, "mouth:40"),
            ("HairShort", "Hair", Sex.Both, "hair-back:0:c hair-front:90:c"), ("HairLong", "Hair", Sex.Female, "long-hair:70:c"),
            ("EyesRound", "Eyes", Sex.Both, "eyes:80 iris:81:c"), ("BeardNone", "Beard", Sex.Both, ""),
            ("Tunic", "Outfit", Sex.Both, "tunic:20"), ("Plate", "Armor", Sex.Both, "plate:25"),
        })
            renderer.AddAvatarOption(new AvatarOption
            {
                Name = name, LayerId = layer, Sex = sex,
                Layers = images.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(i => i.Split(':'))
                    .Select(p => new CompositeImageLayer { ImageName = p[0], DrawOrder = int.Parse(p[1]), Colorize = p.Length > 2 }).ToList()
            });
        return renderer;
    }

    /// <summary>
    /// This fills the three layers and three colours that validation requires. Head, Nose and Mouth
    /// stay unset, yet the render test shows them drawn.
    /// </summary>
    private static Avatar CompleteAvatar()
    {
        var avatar = new Avatar();
        avatar.Layers[Avatar.LAYER_HAIR] = "HairShort";
        avatar.Layers[Avatar.LAYER_EYES] = "EyesRound";
        avatar.Layers[Avatar.LAYER_BEARD] = "BeardNone";
        avatar.Colors[Avatar.COLOR_SKIN] = Skin;
        avatar.Colors[Avatar.COLOR_EYES] = Eyes;
        avatar.Colors[Avatar.COLOR_HAIR] = Hair;
        return avatar;
    }

    [Fact]
    public void AvatarValidation_AcceptsACompleteAvatarOfAllowedOptions_AndNamesEachFault()
    {
        var renderer = Renderer();
        string[] Faults(Sex sex, Action<Avatar> change)
        {
            var avatar = CompleteAvatar();
            change(avatar);
            var reasons = new List<string>();
            var valid = AvatarValidation.IsValid(renderer, sex, avatar, reasons);
            // The return value must agree with whether any reason was added.
            Assert.Equal(reasons.Count == 0, valid);
            return reasons.ToArray();
        }

        Assert.Empty(Faults(Sex.Male, a => { }));
        // HairLong is female-only, so it passes for a female and fails for a male below.
        Assert.Empty(Faults(Sex.Female, a => a.Layers[Avatar.LAYER_HAIR] = "HairLong"));
        Assert.Equal(new[] { "Missing layer: Beard" }, Faults(Sex.Male, a => a.Layers.Remove(Avatar.LAYER_BEARD)));
        Assert.Equal(new[] { "Missing color: Eyes" }, Faults(Sex.Male, a => a.Colors.Remove(Avatar.COLOR_EYES)));
        Assert.Equal(new[] { "Invalid option for layer Hair: HairLong" }, Faults(Sex.Male, a => a.Layers[Avatar.LAYER_HAIR] = "HairLong"));
        // An option name that is not registered fails the same way as one not allowed for the sex.
        Assert.Equal(new[] { "Invalid option for layer Eyes: Googly" }, Faults(Sex.Male, a => a.Layers[Avatar.LAYER_EYES] = "Googly"));
    }

    [Fact]
    public void AvatarRenderer_DrawsChosenAndDefaultLayersInDrawOrder_WithTheAvatarsColours_ArmorHidingTheOutfit()
    {
        var recorder = new RecordingRenderer();
        var avatar = CompleteAvatar();
        avatar.Layers[Avatar.LAYER_OUTFIT] = "Tunic";
        avatar.Layers[Avatar.LAYER_ARMOR] = "Plate";

        Assert.Equal(new byte[] { 42 }, Renderer(recorder).GetImageBytes(Sex.Male, avatar, 128));

        Assert.Equal(128, recorder.Size);
        // Layers are sorted by draw order: 0, 10, 25, 40, 50, 80, 81, 90. The tunic at 20 is
        // absent because the armour hides the outfit.
        Assert.Equal(new[] { "hair-back", "head", "plate", "mouth", "nose", "eyes", "iris", "hair-front" }, recorder.Image.Layers.Select(l => l.ImageName));
        // Colourized layers take the avatar colour for their layer, with head using skin; layers
        // without the c flag get no colour.
        var colours = recorder.Image.Layers.ToDictionary(l => l.ImageName, l => l.Color);
        Assert.Equal(Skin, colours["head"]);
        Assert.Equal(Hair, colours["hair-back"]);
        Assert.Equal(Hair, colours["hair-front"]);
        Assert.Equal(Eyes, colours["iris"]);
        Assert.Null(colours["eyes"]);
        Assert.Null(colours["plate"]);
    }

    // G8 scenarios

    private sealed class Host : IScenarioHost { }

    /// <summary>
    /// This scenario fetches IronOre while activating, so a collection without that block makes
    /// Activate throw.
    /// </summary>
    private sealed class ForgeScenario : Scenario
    {
        public ForgeScenario(DatablockCollection datablocks) : base("Forge", datablocks) { }
        public readonly List<string> Log = new();
        public ItemTypeData Ore;
        protected override void OnActivate(IScenarioHost host)
        {
            Ore = FetchDatablock<ItemTypeData>("IronOre");
            Log.Add("setup");
        }
    }

    [Fact]
    public void Scenario_FetchesItsDatablocksWhenActivated_ThenRaisesActivated_OrFailsOnAMissingOne()
    {
        var datablocks = new DatablockCollection();
        var ore = Fx.ItemType("IronOre");
        datablocks.Store(ore);
        var host = new Host();
        var scenario = new ForgeScenario(datablocks);
        // The handler records whether Activated passes back the same host.
        scenario.Activated += h => scenario.Log.Add(ReferenceEquals(h, host) ? "activated" : "other host");

        scenario.Activate(host);
        Assert.Equal(new[] { "setup", "activated" }, scenario.Log);
        Assert.Same(ore, scenario.Ore);

        var broken = new ForgeScenario(new DatablockCollection());
        broken.Activated += _ => broken.Log.Add("activated");
        // The exception message names the missing datablock, and Activated never fires.
        Assert.Contains("IronOre", Assert.Throws<ScenarioException>(() => broken.Activate(host)).Message);
        Assert.Empty(broken.Log);
    }
}
