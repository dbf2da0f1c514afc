/*
 * Stores one selectable avatar part as a datablock, holding the slot it fills, the sex it applies
 * to, a description and the image layers drawn for it. It writes and reads these fields in one
 * fixed binary order.
 */
using System.IO;
using MagnaliumEngine.Data;

namespace VoidKingdoms.Game
{
	public class AvatarOption : Datablock
	{
        public string LayerId { get; set; } = string.Empty;

        public Sex Sex { get; set; }

        public string Description { get; set; } = string.Empty;

        public System.Collections.Generic.List<CompositeImageLayer> Layers { get; set; } = new System.Collections.Generic.List<CompositeImageLayer>();

        protected override void OnSerialize(BinaryWriter writer, SerializationContext ctx)
        {
            // The field order here must match OnDeserialize exactly: sex as one byte, layer id,
            // description, layer count, then each layer in list order.
            writer.Write((byte)Sex);
            writer.Write(LayerId);
            writer.Write(Description);

            writer.Write(Layers.Count);
            foreach (CompositeImageLayer layer in Layers)
                layer.Serialize(writer, ctx);
        }

        protected override void OnDeserialize(BinaryReader reader, SerializationContext ctx, uint version)
        {
            Sex = (Sex)reader.ReadByte();
            LayerId = reader.ReadString();
            Description = reader.ReadString();

            var layerCount = reader.ReadInt32();
            // Clearing first means that reading into an instance that already holds layers
            // replaces them rather than appending to them.
            Layers.Clear();
            for (int i = 0; i < layerCount; ++i)
            {
                var layer = new CompositeImageLayer();
                layer.Deserialize(reader, ctx);
                Layers.Add(layer);
            }
        }
    }
}
