/*
 * Records objects that became ghosted for a client and objects that stopped being ghosted. On the
 * sending side, ObjectAdded and ObjectRemoved fill the lists and ignore duplicates. Serialize
 * writes full data for added objects but only the id of each removed one. On the client,
 * Deserialize applies each record to Client.World: additions go through UpdateWorldObject,
 * removals through DeghostWorldObject, and the objects these return fill the same lists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using MagnaliumEngine.Data;

using VoidKingdoms.Game;
using VoidKingdoms.Net.Client;

namespace VoidKingdoms.Net.Events
{
    public class GhostsChangedEvent : GameEvent
    {
        public IReadOnlyList<IGhostObject> GhostedObjectsAdded => ghostedObjectsAdded;
        public IReadOnlyList<IGhostObject> GhostedObjectsRemoved => ghostedObjectsRemoved;

        private readonly List<IGhostObject> ghostedObjectsAdded = new List<IGhostObject>();
        private readonly List<IGhostObject> ghostedObjectsRemoved = new List<IGhostObject>();

        public override void Serialize(BinaryWriter writer, SerializationContext ctx)
        {
            writer.Write(ghostedObjectsAdded.Count);

            foreach (var ghostObject in ghostedObjectsAdded)
                ghostObject.Serialize(writer, ctx);

            writer.Write(ghostedObjectsRemoved.Count);

            // Only the id is written; DeghostWorldObject reads it back and resolves the object in
            // the client's world.
            foreach (var ghostObject in ghostedObjectsRemoved)
                ghostObject.Id.Serialize(writer);
        }

        public override void Deserialize(BinaryReader reader, SerializationContext ctx)
        {
            // Both checks must pass before any bytes are consumed, since every record is applied
            // to the client's world.
            MyGameClient client = Client ?? throw new InvalidOperationException("Cannot deserialize GhostsChangedEvent outside of a world client");
            World world = client.World ?? throw new InvalidOperationException("Cannot deserialize GhostsChangedEvent outside of a world");

            int addCount = reader.ReadInt32();

            for (int i = 0; i < addCount; i++)
            {
                var addedObject = world.UpdateWorldObject(reader, ctx);
                ghostedObjectsAdded.Add(addedObject);
            }

            int removeCount = reader.ReadInt32();

            for (int i = 0; i < removeCount; i++)
            {
                var removedObject = world.DeghostWorldObject(reader, ctx);

                // A null result is skipped, so GhostedObjectsRemoved can hold fewer entries than
                // the count that was sent.
                if (removedObject is null) continue;

                ghostedObjectsRemoved.Add(removedObject);
            }
        }

        public void ObjectAdded(IGhostObject ghostObject)
        {
            // Duplicates are ignored, so an object is serialized at most once per event.
            if (ghostedObjectsAdded.Contains(ghostObject)) return;

            ghostedObjectsAdded.Add(ghostObject);
        }

        public void ObjectRemoved(IGhostObject ghostObject)
        {
            if (ghostedObjectsRemoved.Contains(ghostObject)) return;

            ghostedObjectsRemoved.Add(ghostObject);
        }
    }
}
