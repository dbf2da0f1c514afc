using System.Collections.Generic;
using System.IO;
using MagnaliumEngine;
using MagnaliumEngine.Data;

namespace VoidKingdoms.Game
{
    /// <summary>
    /// An object that stands on a tile, such as a forge or a portal. Its record names its own
    /// class, so a reader can build the same kind of feature.
    /// </summary>
    public class TileFeature : WorldObjectBase<TileFeature>
    {
        public TileFeatureTypeData TypeData { get; set; }

        public TileFeature()
        {
            // Every kind of feature shares the TileFeature type byte of its id.
            Id = EntityId.New<TileFeature>();
            WorldChanged += OnWorldChanged;
        }

        private void OnWorldChanged(object sender, ObjectWorldChangedEventArgs<TileFeature> e)
        {
            e.FromWorld?.TileFeatureManager.RemoveTileFeature(this);
            e.ToWorld?.TileFeatureManager.AddTileFeature(this);
        }

        public override void GetDatablocks(List<Datablock> datablocks)
        {
            if (TypeData != null)
                datablocks.Add(TypeData);
        }

        public override void Serialize(BinaryWriter writer, SerializationContext ctx)
        {
            if (HasFlags(WF_ID))
                Id.Serialize(writer);
            if (HasFlags(WF_TYPE))
            {
                writer.Write(GetType().Name);
                writer.Write(TypeData != null);
                if (TypeData != null)
                    Datablock.SerializeReference(TypeData, writer, ctx);
            }
            if (HasFlags(WF_POSITION))
            {
                writer.Write(Position.x);
                writer.Write(Position.y);
                writer.Write(Position.z);
            }
        }

        public override void Deserialize(BinaryReader reader, SerializationContext ctx)
        {
            if (HasFlags(WF_ID))
                Id = EntityId.Deserialize(reader);
            if (HasFlags(WF_TYPE))
            {
                reader.ReadString();
                TypeData = reader.ReadBoolean() ? Datablock.DeserializeReference<TileFeatureTypeData>(reader, ctx) : null;
            }
            if (HasFlags(WF_POSITION))
                Position = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
        }
    }
}
