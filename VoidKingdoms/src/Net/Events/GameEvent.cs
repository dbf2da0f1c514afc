/*
 * Abstract base for network events, registered in TypeCatalog so they can be rebuilt from their
 * short type name. DeserializeEvent reads the name written by senders such as WorldUpdate, creates
 * the instance, and sets Client before the body is read. IsVisible is a per-client check that
 * returns true unless a subclass overrides it.
 */
using System;
using System.IO;

using VoidKingdoms.Net.Client;
using VoidKingdoms.Net.Server;

using MagnaliumEngine.Data;

namespace VoidKingdoms.Net.Events
{
    [TypeCatalog]
    public abstract class GameEvent : ISerializable
    {
        public MyGameClient Client { get; set; }

        public abstract void Serialize(BinaryWriter writer, SerializationContext ctx);
        public abstract void Deserialize(BinaryReader reader, SerializationContext ctx);
        public virtual bool IsVisible(IGameClient client) => true;

        public static GameEvent DeserializeEvent(MyGameClient client, BinaryReader reader, SerializationContext ctx)
        {
            string typeName = reader.ReadString();
            Type type = TypeCatalog.GetType<GameEvent>(typeName);
            GameEvent newEvent = (GameEvent)Activator.CreateInstance(type);
            // Set before Deserialize because subclasses such as GhostsChangedEvent read
            // Client.World while decoding.
            newEvent.Client = client;
            newEvent.Deserialize(reader, ctx);

            return newEvent;
        }
    }
}
