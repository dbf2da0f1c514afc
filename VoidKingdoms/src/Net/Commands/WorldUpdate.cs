/*
 * Batches game events and ghosted object states into one message. Serialize writes the event
 * count, then each event's type name and body, then the object count and each object. Deserialize
 * needs Client and Client.World. It rebuilds events through GameEvent.DeserializeEvent and applies
 * each object record to the world through UpdateWorldObject, so the world is already changed once
 * decoding ends.
 */
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System;

using VoidKingdoms.Game;
using VoidKingdoms.Net.Client;
using VoidKingdoms.Net.Events;

using MagnaliumEngine.Data;
using MagnaliumEngine.Net.Client;

namespace VoidKingdoms.Net.Commands
{
    public class WorldUpdate : GameCommand, ISerializable
    {
        public List<GameEvent> NetEvents = new List<GameEvent>();
        public List<IGhostObject> GhostedObjects = new List<IGhostObject>();

        public override void Serialize(BinaryWriter writer, SerializationContext ctx)
        {
            writer.Write(NetEvents.Count);

            foreach (var e in NetEvents)
            {
                // The short type name is what GameEvent.DeserializeEvent resolves through
                // TypeCatalog, so event class names must be unique.
                writer.Write(e.GetType().Name);
                e.Serialize(writer, ctx);
            }

            writer.Write(GhostedObjects.Count);
            
            foreach (var o in GhostedObjects)
            {
                // No type name is written for objects; World.UpdateWorldObject reads each record
                // on the receiving side.
                o.Serialize(writer, ctx);
            }
        }

        public override void Deserialize(BinaryReader reader, SerializationContext ctx)
        {
            // Fails fast, because events and objects are resolved against the client's current
            // world.
            MyGameClient client = Client ?? throw new InvalidOperationException("Cannot deserialize WorldUpdate outside of a world client");
            World world = client.World ?? throw new InvalidOperationException("Cannot deserialize WorldUpdate outside of a world");

            int netEventCount = reader.ReadInt32();

            // Results are appended to the lists, so decoding into an instance that already holds
            // data accumulates both.
            for (int i = 0; i < netEventCount; i++)
            {
                GameEvent netEvent = GameEvent.DeserializeEvent(client, reader, ctx);
                NetEvents.Add(netEvent);
            }

            int ghostedObjectCount = reader.ReadInt32();

            for (int i = 0; i < ghostedObjectCount; i++)
            {
                // Applies the object data to the world and keeps the returned object, so listeners
                // get the objects as they now exist in the world.
                var worldObject = world.UpdateWorldObject(reader, ctx);
                GhostedObjects.Add(worldObject);
            }
        }
    }
}
