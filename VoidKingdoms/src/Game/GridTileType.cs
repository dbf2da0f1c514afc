/*
 * Describes one kind of terrain as a datablock. It holds display text, whether units can walk on
 * it and how fast, the elevation, precipitation, temperature and slope bounds, sounds, a shape
 * file and a generation flag. OnSerialize writes every field in a fixed order and OnDeserialize
 * reads them back in that order, so the two must change together. Fields added later sit at the
 * end of the record and are read only when the record's version is high enough; otherwise they
 * keep their current values.
 */
using System.IO;
using System.ComponentModel.DataAnnotations;
using MagnaliumEngine;
using MagnaliumEngine.Data;

namespace VoidKingdoms.Game
{
    public class GridTileType : Datablock
    {
        /// <summary>
        /// OnDeserialize receives the version a record was written with and compares it to 1 and 2
        /// to decide how many trailing fields to read.
        /// </summary>
        public override uint Version => 2;

        [MinLength(1), MaxLength(32)] public string SingularName = "tile";
        [MinLength(1), MaxLength(32)] public string PluralName = "tiles";
        [MinLength(1), MaxLength(3)] public string Article = "a";

        [MinLength(1), MaxLength(256)]
        public string ExamineDescription = "It's an unremarkable tile.";

        [MinLength(1), MaxLength(4096)]
        public string LongDescription =
            "World terrain is comprised of a grid of Tiles. A tile can have environmental effects on units or structures that occupy them, such as affecting movement speed or foraging rate.";

        /// <summary>
        /// TileIsland groups only tiles whose type has this set.
        /// </summary>
        public bool Walkable = true;
        /// <summary>
        /// GridPathfinding charges 1 / WalkSpeed for a step onto this tile, so 2 halves the cost
        /// and 0 makes the tile unreachable.
        /// </summary>
        public float WalkSpeed = 1f;

        public float MinimumElevation = 0;
        public float MaximumElevation = 1;
        public float MinimumPrecipitation = 0;
        public float MaximumPrecipitation = 1;
        public float MinimumTemperature = 0;
        public float MaximumTemperature = 1;
        public float MinimumSlope = 0;
        public float MaximumSlope = 1;


        public SoundsCollection Sounds { get; private set; } = new SoundsCollection();

        public bool UsedInGeneration = true;
        public string ShapeFile = string.Empty;

        /// <summary>
        /// The shared instance that every new GridTile starts with. It is not walkable, so
        /// TileIsland leaves such tiles out, and changing its public fields affects every tile that
        /// still points at it.
        /// </summary>
        public static readonly GridTileType Undiscovered = new()
        {
            Name = "Undiscovered",
            SingularName = "undiscovered area",
            PluralName = "undiscovered areas",
            Article = "an",
            ExamineDescription = "Who knows what might be found here?",
            LongDescription = "Beyond the horizon lies a realm wrapped in mystery, an undiscovered canvas yearning for exploration. Each step into the unknown unveils the tapestry of the world, revealing secrets hidden from the eyes of the unadventurous.",
            Walkable = false,
            WalkSpeed = 1,
            UsedInGeneration = false
        };
        
        protected override void OnSerialize(BinaryWriter writer, SerializationContext ctx)
        {
            writer.Write(SingularName);
            writer.Write(PluralName);
            writer.Write(Article);
            writer.Write(ExamineDescription);
            writer.Write(LongDescription);

            writer.Write(Walkable);
            writer.Write(WalkSpeed);

            writer.Write(MinimumElevation);
            writer.Write(MaximumElevation);
            writer.Write(MinimumPrecipitation);
            writer.Write(MaximumPrecipitation);
            writer.Write(MinimumTemperature);
            writer.Write(MaximumTemperature);
            writer.Write(MinimumSlope);
            writer.Write(MaximumSlope);

            // Sounds sits between the slope bounds and UsedInGeneration, so its own serialization
            // must read back exactly what it wrote.
            Sounds.Serialize(writer, ctx);

            writer.Write(UsedInGeneration);

            // Added in version 2
            writer.Write(ShapeFile);
        }

        protected override void OnDeserialize(BinaryReader reader, SerializationContext ctx, uint version)
        {
            SingularName = reader.ReadString();
            PluralName = reader.ReadString();
            Article = reader.ReadString();
            ExamineDescription = reader.ReadString();
            LongDescription = reader.ReadString();

            Walkable = reader.ReadBoolean();
            WalkSpeed = reader.ReadSingle();

            MinimumElevation = reader.ReadSingle();
            MaximumElevation = reader.ReadSingle();
            MinimumPrecipitation = reader.ReadSingle();
            MaximumPrecipitation = reader.ReadSingle();
            MinimumTemperature = reader.ReadSingle();
            MaximumTemperature = reader.ReadSingle();
            MinimumSlope = reader.ReadSingle();
            MaximumSlope = reader.ReadSingle();
            
            Sounds.Deserialize(reader, ctx);

            // Version 0 records end here and keep the instance's current UsedInGeneration and
            // ShapeFile. Version 1 records stop before ShapeFile.
            if (version < 1) return;
            UsedInGeneration = reader.ReadBoolean();

            if (version < 2) return;
            ShapeFile = reader.ReadString();
        }
    }
}
