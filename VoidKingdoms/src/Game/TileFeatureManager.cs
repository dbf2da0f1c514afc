using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MagnaliumEngine.Data;

namespace VoidKingdoms.Game
{
    /// <summary>
    /// Holds a world's tile features in insertion order.
    /// </summary>
    public class TileFeatureManager
    {
        private readonly List<TileFeature> tileFeatures = new List<TileFeature>();

        /// <summary>
        /// Returns a copy, so callers may add or remove features while iterating it.
        /// </summary>
        public IEnumerable<TileFeature> GetTileFeatures() => tileFeatures.ToArray();

        public TileFeature GetTileFeature(EntityId id) => tileFeatures.FirstOrDefault(f => f.Id == id);

        public void AddTileFeature(TileFeature tileFeature)
        {
            if (!tileFeatures.Contains(tileFeature))
                tileFeatures.Add(tileFeature);
        }

        public bool RemoveTileFeature(TileFeature tileFeature) => tileFeatures.Remove(tileFeature);

        /// <summary>
        /// Reads one feature record, building a feature of the class it names on first sight and
        /// refreshing it in place afterwards.
        /// </summary>
        public TileFeature UpdateTileFeature(BinaryReader reader, SerializationContext ctx)
        {
            long startPosition = reader.BaseStream.Position;
            var id = EntityId.Deserialize(reader);
            var tileFeature = GetTileFeature(id);

            if (tileFeature == null)
            {
                var typeName = reader.ReadString();
                var type = TypeCatalog.GetType<TileFeature>(typeName) ?? throw new InvalidDataException("Could not find type in TileFeature type catalog: \"" + typeName + "\"");
                tileFeature = (TileFeature)Activator.CreateInstance(type);
            }

            reader.BaseStream.Position = startPosition;
            tileFeature.Deserialize(reader, ctx);
            AddTileFeature(tileFeature);

            return tileFeature;
        }
    }
}
