/*
 * Describes a character's looks as two maps, one from layer id to chosen option name and one from
 * color id to an RGB value. Static tables sit beside these maps: the draw order of each layer, the
 * layers and colors a player picks, the default options per sex, which layer is paired with which
 * for concealment, and which color tints which layer. Serialize writes a version Int32, then a
 * byte count and key/value string pairs for the layers, then a byte count and key/color pairs for
 * the colors, and Deserialize reads the same order back. ApplyHsl parses string HSL components and
 * stores the converted RGB under a color id.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;

using MagnaliumEngine.Data;

namespace VoidKingdoms.Game
{
    public class Avatar : ISerializable
    {
        /// <summary>
        /// Written as the first Int32 of the serialized form, ahead of both counts.
        /// </summary>
        private const int VERSION = 0;

        public const string LAYER_HEAD = "Head";
        public const string LAYER_HAIR = "Hair";
        public const string LAYER_EYES = "Eyes";
        public const string LAYER_NOSE = "Nose";
        public const string LAYER_MOUTH = "Mouth";
        public const string LAYER_BEARD = "Beard";
        public const string LAYER_OUTFIT = "Outfit";
        public const string LAYER_ARMOR = "Armor";
        public const string LAYER_NECKLACE = "Necklace";
        public const string LAYER_EARRING = "Earring";

        public static IReadOnlyList<AvatarLayer> DefaultLayers => defaultLayers;

        /// <summary>
        /// Each layer has one or more draw order items, and the numbers compare across layers. For
        /// example, hair Back at 0 sorts below head at 10, while hair Front at 90 sorts above eyes
        /// Base at 80 and eyes Color at 81, so a single hair option can have parts on both sides of
        /// the face.
        /// </summary>
        private static readonly List<AvatarLayer> defaultLayers = new List<AvatarLayer>(10)
        {
            new AvatarLayer(LAYER_HEAD,    10),
            new AvatarLayer(LAYER_HAIR,    new AvatarDrawOrderItem(0, "Back"), new AvatarDrawOrderItem(70, "Side"), new AvatarDrawOrderItem(90, "Front")),
            new AvatarLayer(LAYER_EYES,    new AvatarDrawOrderItem(80, "Base"), new AvatarDrawOrderItem(81, "Color")),
            new AvatarLayer(LAYER_NOSE,    50),
            new AvatarLayer(LAYER_MOUTH,   40),
            new AvatarLayer(LAYER_BEARD,   45),
            new AvatarLayer(LAYER_OUTFIT,  20),
            new AvatarLayer(LAYER_ARMOR,   25),
            new AvatarLayer(LAYER_NECKLACE,24),
            new AvatarLayer(LAYER_EARRING,15)
        };

        /// <summary>
        /// Looks up each chosen id in defaultLayers, and OfType drops any id with no match
        /// (FirstOrDefault gives null). It builds a new array on every access, giving Hair, Eyes
        /// and Beard in that order.
        /// </summary>
        public static IReadOnlyList<AvatarLayer> PlayerChosenLayers =>
            playerChosenLayers.Select(layerId => defaultLayers.FirstOrDefault(c => c.LayerId == layerId)).OfType<AvatarLayer>().ToArray();

        private static readonly string[] playerChosenLayers = new[]
        {
            LAYER_HAIR, LAYER_EYES, LAYER_BEARD
        };

        public static IReadOnlyDictionary<Sex, string[]> SexDefaultOptions => sexDefaultOptions;

        /// <summary>
        /// None and Both map to empty arrays, so they get no preset options; Female has one more
        /// default than Male (an outfit).
        /// </summary>
        private static readonly Dictionary<Sex, string[]> sexDefaultOptions = new Dictionary<Sex, string[]>
        {
            [Sex.None] = Array.Empty<string>(),
            [Sex.Male] = new[] { "MaleHead1", "MaleNose1", "MaleMouth1" },
            [Sex.Female] = new[] { "FemaleHead1", "FemaleNose1", "FemaleMouth1", "FemaleOutfit0" },
            [Sex.Both] = Array.Empty<string>()
        };

        public static IReadOnlyDictionary<string, string> LayerConcealment => layerConcealment;

        /// <summary>
        /// Pairs one layer id with another; Armor paired with Outfit is the only entry.
        /// </summary>
        private static readonly Dictionary<string, string> layerConcealment = new Dictionary<string, string>
        {
            [LAYER_ARMOR] = LAYER_OUTFIT
        };

        public const string COLOR_SKIN = "Skin";
        public const string COLOR_EYES = "Eyes";
        public const string COLOR_HAIR = "Hair";
        public const string COLOR_OUTFIT = "Outfit";
        public const string COLOR_ARMOR = "Armor";

        /// <summary>
        /// These ranges are repeated as literals in defaultColors, so changing a constant here
        /// doesn't change the ranges that DefaultColors reports.
        /// </summary>
        public const float COLOR_SKIN_MIN_HUE = 0.05f;
        public const float COLOR_SKIN_MAX_HUE = 0.12f;
        public const float COLOR_SKIN_MIN_SATURATION = 0.05f;
        public const float COLOR_SKIN_MAX_SATURATION = 0.4f;
        public const float COLOR_SKIN_MIN_LIGHTNESS = 0.20f;
        public const float COLOR_SKIN_MAX_LIGHTNESS = 1.00f;

        public const float COLOR_EYES_MIN_HUE = 0.1f;
        public const float COLOR_EYES_MAX_HUE = 0.6f;
        public const float COLOR_EYES_MIN_SATURATION = 0.25f;
        public const float COLOR_EYES_MAX_SATURATION = 1.00f;
        public const float COLOR_EYES_MIN_LIGHTNESS = 0.15f;
        public const float COLOR_EYES_MAX_LIGHTNESS = 0.80f;

        public const float COLOR_HAIR_MIN_HUE = 0.000f;
        public const float COLOR_HAIR_MAX_HUE = 0.167f;
        public const float COLOR_HAIR_MIN_SATURATION = 0.10f;
        public const float COLOR_HAIR_MAX_SATURATION = 0.75f;
        public const float COLOR_HAIR_MIN_LIGHTNESS = 0.25f;
        public const float COLOR_HAIR_MAX_LIGHTNESS = 1.00f;

        public static IReadOnlyList<AvatarColor> DefaultColors => defaultColors;

        /// <summary>
        /// Only Skin, Eyes and Hair have ranges; the Outfit and Armor color ids have no entry, so a
        /// lookup for them here finds nothing.
        /// </summary>
        private static readonly AvatarColor[] defaultColors = new[]
        {
            new AvatarColor(COLOR_SKIN,     minH: 0.050f, maxH: 0.120f, minS: 0.05f, maxS: 0.40f, minL: 0.200f, maxL: 1f),
            new AvatarColor(COLOR_EYES,     minH: 0.100f, maxH: 0.600f, minS: 0.25f, maxS: 1.00f, minL: 0.150f, maxL: 0.8f),
            new AvatarColor(COLOR_HAIR,     minH: 0.000f, maxH: 0.167f, minS: 0.10f, maxS: 0.75f, minL: 0.250f, maxL: 1f),
        };

        /// <summary>
        /// Same lookup as PlayerChosenLayers: ids with no match in DefaultColors are dropped, and
        /// each access builds a fresh array.
        /// </summary>
        public static IReadOnlyList<AvatarColor> PlayerChosenColors =>
            playerChosenColors.Select(colorId => DefaultColors.FirstOrDefault(c => c.ColorId == colorId)).OfType<AvatarColor>().ToArray();

        private static readonly string[] playerChosenColors = new[]
        {
            COLOR_SKIN, COLOR_EYES, COLOR_HAIR
        };

        public static IReadOnlyDictionary<string, string> LayerColors => layerColors;

        /// <summary>
        /// Layers not listed here, such as Nose or Outfit, have no tint color, so GetLayerColorId
        /// returns null for them; Hair and Beard share the hair color.
        /// </summary>
        private static readonly Dictionary<string, string> layerColors = new Dictionary<string, string>
        {
            [LAYER_HEAD] = COLOR_SKIN,

            [LAYER_HAIR] = COLOR_HAIR,
            [LAYER_BEARD] = COLOR_HAIR,

            [LAYER_EYES] = COLOR_EYES,
        };

        /// <summary>
        /// Instance state, keyed by the LAYER_ and COLOR_ ids. Both maps are replaced in place by
        /// Deserialize.
        /// </summary>
        public Dictionary<string, string> Layers { get; set; } = new Dictionary<string, string>();
        public Dictionary<string, ColorRgb24> Colors { get; set; } = new Dictionary<string, ColorRgb24>();

        /// <summary>
        /// Returns null for a null or blank id or for a missing key, so callers never get
        /// KeyNotFoundException.
        /// </summary>
        public string GetLayer(string layerId) => string.IsNullOrWhiteSpace(layerId) || !Layers.ContainsKey(layerId)
            ? null
            : Layers[layerId];

        /// <summary>
        /// Also false when the layer is stored with a blank option name, not just when it is
        /// absent.
        /// </summary>
        public bool HasLayer(string layerId) => !string.IsNullOrWhiteSpace(GetLayer(layerId));

        public ColorRgb24? GetColor(string colorId) => string.IsNullOrWhiteSpace(colorId) || !Colors.ContainsKey(colorId)
            ? (ColorRgb24?)null
            : Colors[colorId];

        public bool HasColor(string colorId) => GetColor(colorId).HasValue;

        /// <summary>
        /// Reads the static LayerColors table rather than this avatar's Colors, so the answer is
        /// the same for every avatar.
        /// </summary>
        public string GetLayerColorId(string layerId) => string.IsNullOrWhiteSpace(layerId) || !LayerColors.ContainsKey(layerId)
            ? null
            : LayerColors[layerId];

        public bool HasLayerColor(string layerId) => !string.IsNullOrWhiteSpace(GetLayerColorId(layerId));

        public void Serialize(BinaryWriter writer, SerializationContext ctx)
        {
            writer.Write(VERSION);
            
            // The count is a single byte, so there must be at most 255 entries for the count to
            // match the pairs that follow.
            writer.Write((byte)Layers.Count);

            foreach (var layer in Layers)
            {
                // BinaryWriter.Write(string) length-prefixes each string and throws on null, so
                // keys and values must be non-null.
                writer.Write(layer.Key);
                writer.Write(layer.Value);
            }

            // Same one-byte count rule as for layers: at most 255 colors.
            writer.Write((byte)Colors.Count);

            foreach (var color in Colors)
            {
                writer.Write(color.Key);
                // ColorRgb24 writes its own bytes; Deserialize reads them back with
                // ColorRgb24.Deserialize in the same position.
                color.Value.Serialize(writer);
            }
        }

        public void Deserialize(BinaryReader reader, SerializationContext ctx)
        {
            // Read so that the stream stays aligned with Serialize, even though the remaining
            // steps decode a single layout.
            int version = reader.ReadInt32();

            // Clearing first makes deserialization replace the current layers instead of merging
            // with them. If the stream holds a duplicate key, the later value wins.
            Layers.Clear();
            byte layerCount = reader.ReadByte();

            for (int i = 0; i < layerCount; i++)
            {
                string key = reader.ReadString();
                Layers[key] = reader.ReadString();
            }

            // Cleared for the same reason as Layers, so colors from before the read don't survive.
            Colors.Clear();
            byte colorCount = reader.ReadByte();

            for (int i = 0; i < colorCount; i++)
            {
                string key = reader.ReadString();
                Colors[key] = ColorRgb24.Deserialize(reader);
            }
        }

        public void ApplyHsl(string colorId, ColorHsl hsl)
        {
            // float.Parse uses the current culture's number format and throws FormatException when
            // a component isn't numeric.
            float hue = float.Parse(hsl.H);
            float sat = float.Parse(hsl.S);
            float lum = float.Parse(hsl.L);

            // Overwrites any existing color under the same id.
            Colors[colorId] = ColorRgb24.FromHsl(hue, sat, lum);
        }

        public void ApplyHsl(IEnumerable<KeyValuePair<string, ColorHsl>> colors)
        {
            // A null sequence is treated as empty, so nothing changes.
            foreach (var kvp in colors ?? Array.Empty<KeyValuePair<string, ColorHsl>>())
                ApplyHsl(kvp.Key, kvp.Value);
        }
    }

    /// <summary>
    /// One drawable part of a layer: a sort order and an optional label, such as "Back" or "Front"
    /// for hair.
    /// </summary>
    public readonly struct AvatarDrawOrderItem
    {
        public readonly int Order;
        public readonly string Label;

        public AvatarDrawOrderItem(int order, string label = null)
        {
            Order = order;
            Label = label;
        }
    }

    /// <summary>
    /// Allowed hue, saturation and lightness range for one color id, on the same scale as the
    /// COLOR_ constants.
    /// </summary>
    public class AvatarColor
    {
        public readonly string ColorId;
        public readonly float MinH;
        public readonly float MaxH;
        public readonly float MinS;
        public readonly float MaxS;
        public readonly float MinL;
        public readonly float MaxL;

        public AvatarColor(string colorId, float minH, float maxH, float minS, float maxS, float minL, float maxL)
        {
            ColorId = colorId;
            MinH = minH;
            MaxH = maxH;
            MinS = minS;
            MaxS = maxS;
            MinL = minL;
            MaxL = maxL;
        }
    }

    public class AvatarLayer
    {
        public readonly string LayerId;
        public readonly AvatarDrawOrderItem[] DrawOrderItems;

        public AvatarLayer(string layerId, params AvatarDrawOrderItem[] drawOrderItems)
        {
            // Every layer needs at least one draw order item; the int overload below always
            // supplies exactly one.
            if (drawOrderItems.Length == 0)
                throw new ArgumentException("Avatar layer option must have at least one draw order item");

            LayerId = layerId;
            DrawOrderItems = drawOrderItems;
        }

        /// <summary>
        /// Shorthand for a single unlabeled part, as used for Head, Nose and Mouth.
        /// </summary>
        public AvatarLayer(string layerId, int drawOrder) : this(layerId, new AvatarDrawOrderItem(drawOrder, null))
        {
        }
    }
}
