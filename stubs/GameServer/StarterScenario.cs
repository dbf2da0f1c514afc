// Stand-in content for the game's server: builds the worlds (the Void Nexus and the worlds that
// keywords name) from the project's classes and the stored datablocks.
using System;
using MagnaliumEngine;
using MagnaliumEngine.Data;
using VoidKingdoms.Game;

namespace GameServer
{
    public class StarterScenario : Scenario
    {
        public const string NexusWorldName = "Void Nexus";
        const int Size = 16;

        public StarterScenario(DatablockCollection datablockCollection) : base("Starter", datablockCollection)
        {
        }

        protected override void OnActivate(IScenarioHost scenarioHost)
        {
            ((GameHost)scenarioHost).Worlds.AddWorld(BuildWorld(new SpecialWorldName(NexusWorldName)));
        }

        /// <summary>
        /// A grassy middle around the spawn portal, with noise-shaped sea and mountains (the nexus
        /// floats in the void instead), a forge, a talking elder, a wolf, a rat and some items.
        /// </summary>
        public World BuildWorld(IWorldIdentifier identifier)
        {
            var grid = new Grid(Size, Size, 1f);
            var world = new World(identifier, grid);
            var nexus = identifier.Name == NexusWorldName;
            var heights = Noise.GenerateNoiseMap(Size, Size, StableHash(identifier.Name), new NoiseGenerationArgs { ScaleX = 0.5f, ScaleY = 0.5f });

            foreach (var tile in grid.GetTiles())
            {
                var p = tile.GridPosition;
                var fromCentre = Math.Max(Math.Abs(p.X - Size / 2), Math.Abs(p.Z - Size / 2));
                var h = heights[p.X, p.Z];
                string type = fromCentre <= 4 ? "Grass"
                    : nexus ? (fromCentre <= 6 && h > 0.3f ? "Grass" : "Void")
                    : h < 0.3f ? "Sea" : h > 0.75f ? "Mountain" : "Grass";
                tile.TileType = FetchDatablock<GridTileType>(type);
            }

            var portal = new Portal { TypeData = FetchDatablock<TileFeatureTypeData>("Portal") };
            portal.SetPosition(world, grid.GetWorldPosition(8, 8));
            world.SpawnPortal = portal;

            new StarForge { TypeData = FetchDatablock<TileFeatureTypeData>("StarForge") }.SetPosition(world, grid.GetWorldPosition(10, 6));

            var elder = new Unit(FetchDatablock<UnitTypeData>("Human"));
            elder.Health.MaxHitPoints = elder.Health.HitPoints = 1000;
            elder.AddComponent(new NonPlayerCharacter { Name = "Elder", Sex = Sex.Male, DialogueHandler = ElderDialogue() });
            elder.SetPosition(world, grid.GetWorldPosition(6, 8));

            var wolf = new Unit(FetchDatablock<UnitTypeData>("Wolf"));
            wolf.AddComponent<UnitBeastBehavior>();
            wolf.SetPosition(world, grid.GetWorldPosition(12, 4));

            var rat = new Unit(FetchDatablock<UnitTypeData>("Rat"));
            rat.Health.MaxHitPoints = rat.Health.HitPoints = 3;
            rat.Inventory.AddItem(Item("IronOre", 2));
            rat.SetPosition(world, grid.GetWorldPosition(9, 10));

            Item("Apple", 3).SetPosition(world, grid.GetWorldPosition(7, 9));
            Item("IronOre", 2).SetPosition(world, grid.GetWorldPosition(9, 8));
            var armor = Item("LeatherArmor", 1);
            armor.AddComponent<Armor>().TypeData = FetchDatablock<ArmorTypeData>("LeatherArmor");
            armor.SetPosition(world, grid.GetWorldPosition(7, 7));

            return world;
        }

        Item Item(string name, int quantity)
        {
            var item = new Item(FetchDatablock<ItemTypeData>(name)) { Quantity = quantity };
            if (name == "Apple")
                item.AddComponent<Food>().TypeData = FetchDatablock<FoodTypeData>(name);
            return item;
        }

        static DialogueNode ElderDialogue()
        {
            var root = new DialogueNode("root") { InteractionName = "Talk" };
            root.AddHandler(new SingleLineReader("Welcome, traveller. The portal answers to three words.", "hello", "Hello.") { InteractionName = "Talk" });
            root.AddHandler(new ScrollingLineReader("lore", "Tell me about this place.", ScrollMode.Restart,
                "This is the Void Nexus, where all worlds meet.",
                "The forge to the east turns ore into iron.") { InteractionName = "Talk" });
            root.AddHandler(new DialogueNode("bye", "Goodbye.") { InteractionName = "Talk" });
            return root;
        }

        static int StableHash(string text)
        {
            int hash = 17;
            foreach (var c in text)
                hash = hash * 31 + c;
            return hash;
        }
    }
}
