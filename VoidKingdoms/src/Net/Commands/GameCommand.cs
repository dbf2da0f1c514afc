/*
 * Base class for serializable commands that carry the receiving MyGameClient, which subclasses
 * such as WorldUpdate need set before decoding.
 */
using System.IO;

using VoidKingdoms.Game;
using VoidKingdoms.Net.Client;

using MagnaliumEngine.Data;
using MagnaliumEngine.Net.Client;

namespace VoidKingdoms.Net.Commands
{
    public abstract class GameCommand : ISerializable
    {
        public MyGameClient Client { get; set; }

        public abstract void Deserialize(BinaryReader reader, SerializationContext ctx);
        public abstract void Serialize(BinaryWriter writer, SerializationContext ctx);
    }
}
