/*
 * Carries a world's identifier and grid size from server to client. Send copies these values from
 * a World and sends them under the command name "SetWorld". The client's SetWorld handler reads
 * them back to build a new Grid and World. Serialize and Deserialize must keep the same field
 * order.
 */
using System.IO;

using VoidKingdoms.Game;
using VoidKingdoms.Net.Client;

using MagnaliumEngine.Data;
using MagnaliumEngine.Net;
using MagnaliumEngine.Net.Client;

namespace VoidKingdoms.Net.Commands
{
    public class SetWorld : ISerializable
    {
        public static void Send(MagnaliumEngine.Net.Server.IClient client, World world)
        {
            SetWorld setWorld = new SetWorld
            {
                WorldIdentifier = world.Identifier,
                GridTileSize = world.Grid.TileSize,
                GridWidth = world.Grid.Width,
                GridLength = world.Grid.Length
            };

            // Passes the Serialize method as the callback that writes the command body.
            client.SendCommand("SetWorld", setWorld.Serialize);
        }

        public IWorldIdentifier WorldIdentifier { get; set; }
        public float GridTileSize;
        public int GridWidth;
        public int GridLength;

        public void Serialize(BinaryWriter writer, SerializationContext ctx)
        {
            // Order on the wire: the identifier's own encoding, then the tile size as a float,
            // then width and length as Int32.
            WorldIdentifier.Serialize(writer);
            writer.Write(GridTileSize);
            writer.Write(GridWidth);
            writer.Write(GridLength);
        }

        public void Deserialize(BinaryReader reader, SerializationContext ctx)
        {
            // Static factory read, so the identifier's concrete type comes from its own encoded
            // form.
            WorldIdentifier = IWorldIdentifier.Deserialize(reader);
            GridTileSize = reader.ReadSingle();
            GridWidth = reader.ReadInt32();
            GridLength = reader.ReadInt32();
        }
    }
}
