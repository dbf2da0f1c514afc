// Stand-in content for the game's server: the datablocks written to the data folder on the first
// start (tile, unit, item, feature and avatar data). The real game's content is not rebuilt here.
using System;
using System.Collections.Generic;
using MagnaliumEngine.Data;
using VoidKingdoms.Game;

namespace GameServer
{
    public static class DefaultData
    {
        public static IEnumerable<Datablock> Create()
        {
            yield return GridTileType.Undiscovered;
            yield return new GridTileType { Name = "Grass", SingularName = "grassland", PluralName = "grasslands", ExamineDescription = "Soft grass sways in the breeze." };
            yield return new GridTileType { Name = "Mountain", SingularName = "mountain", PluralName = "mountains", ExamineDescription = "A rocky peak blocks the view.", Walkable = false };
            yield return new GridTileType { Name = "Sea", SingularName = "sea", PluralName = "seas", ExamineDescription = "Deep water.", Walkable = false };
            yield return new GridTileType { Name = "Void", SingularName = "void", PluralName = "voids", Article = "the", ExamineDescription = "Nothing at all.", Walkable = false };

            var human = Unit("Human", "human", "It's a human.", 4);
            human.UnarmedAttack.Sounds.AddToCollection("Hit", "punch.ogg");
            yield return human;
            var wolf = Unit("Wolf", "wolf", "A hungry wolf.", 2);
            wolf.UnarmedAttack.MaximumDamage = 2;
            wolf.UnarmedAttack.Sounds.AddToCollection("Hit", "bite.ogg");
            yield return wolf;
            yield return Unit("Rat", "rat", "A small rat.", 2);

            yield return Item("Apple", "apple", "apples", "A crisp apple.", true);
            yield return Item("IronOre", "iron ore", "iron ores", "A lump of iron ore.", true);
            yield return Item("IronIngot", "iron ingot", "iron ingots", "A bar of iron.", true);
            yield return Item("IronSword", "iron sword", "iron swords", "A plain iron sword.", false);
            yield return Item("LeatherArmor", "leather armor", "leather armors", "Hardened leather.", false);
            yield return new FoodTypeData { Name = "Apple", Nourishment = 0.25f };
            yield return new ArmorTypeData { Name = "LeatherArmor", ArmorValue = 2, AvatarOptionName = "{0}Armor1" };
            var sword = new MeleeWeaponTypeData { Name = "IronSword", DamageType = DamageType.Slashing, MaximumDamage = 6, MaximumRange = 1.5f };
            sword.Sounds.AddToCollection("Hit", "sword.ogg");
            yield return sword;

            yield return new TileFeatureTypeData { Name = "Portal", ExamineDescription = "A shimmering gate between worlds." };
            yield return new TileFeatureTypeData { Name = "StarForge", ExamineDescription = "A forge burning with starlight." };

            foreach (var option in AvatarOptions())
                yield return option;
        }

        static UnitTypeData Unit(string name, string singular, string examine, int visibilityRange) => new UnitTypeData
        {
            Name = name, SingularName = singular, PluralName = singular + "s", ExamineDescription = examine,
            ImageName = name.ToLowerInvariant() + ".png", VisibilityRange = visibilityRange,
        };

        static ItemTypeData Item(string name, string singular, string plural, string examine, bool stackable) => new ItemTypeData
        {
            Name = name, SingularName = singular, PluralName = plural, Article = "aeiou".Contains(singular[0]) ? "an" : "a", ExamineDescription = examine,
            Image = name.ToLowerInvariant() + ".png", IsStackable = stackable,
        };

        static IEnumerable<AvatarOption> AvatarOptions()
        {
            foreach (var sex in new[] { Sex.Male, Sex.Female })
            {
                yield return Option(sex + "Head1", Avatar.LAYER_HEAD, sex, true);
                yield return Option(sex + "Nose1", Avatar.LAYER_NOSE, sex, true);
                yield return Option(sex + "Mouth1", Avatar.LAYER_MOUTH, sex, false);
                yield return Option(sex + "Armor1", Avatar.LAYER_ARMOR, sex, false);
                for (int i = 1; i <= 2; i++)
                    yield return Option(sex + "Hair" + i, Avatar.LAYER_HAIR, sex, true);
            }
            yield return Option("FemaleOutfit0", Avatar.LAYER_OUTFIT, Sex.Female, false);
            yield return Option("Eyes1", Avatar.LAYER_EYES, Sex.Both, true);
            yield return Option("Eyes2", Avatar.LAYER_EYES, Sex.Both, true);
            yield return Option("NoBeard", Avatar.LAYER_BEARD, Sex.Both, false, withImage: false);
            yield return Option("Beard1", Avatar.LAYER_BEARD, Sex.Male, true);
        }

        static AvatarOption Option(string name, string layerId, Sex sex, bool colorize, bool withImage = true)
        {
            var option = new AvatarOption { Name = name, LayerId = layerId, Sex = sex, Description = name };
            if (withImage)
                foreach (var item in Avatar.DefaultLayers.Find(layerId).DrawOrderItems)
                    option.Layers.Add(new CompositeImageLayer { ImageName = $"avatar/{name}{item.Label}.png", DrawOrder = item.Order, Colorize = colorize });
            return option;
        }

        static AvatarLayer Find(this IReadOnlyList<AvatarLayer> layers, string layerId)
        {
            foreach (var layer in layers)
                if (layer.LayerId == layerId)
                    return layer;
            throw new ArgumentException(layerId);
        }
    }
}
