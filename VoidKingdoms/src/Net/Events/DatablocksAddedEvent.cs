/*
 * Carries datablocks created on the sending side. DatablockAdded collects each block once, and
 * Serialize writes a count followed by each block's type name and body. Deserialize creates each
 * block from its catalogued type name and stores it in the context's DatablockCollection. It does
 * not fill this event's list, so DatablocksAdded stays empty on the receiving side.
 */
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System;

using VoidKingdoms.Game;
using MagnaliumEngine.Data;

namespace VoidKingdoms.Net.Events
{
    public class DatablocksAddedEvent : GameEvent
    {
        public IReadOnlyList<Datablock> DatablocksAdded => datablocksAdded;

        private readonly List<Datablock> datablocksAdded = new List<Datablock>();

        public void DatablockAdded(Datablock datablock)
        {
            // Contains uses the block's equality, so adding the same block again does nothing.
            if (datablocksAdded.Contains(datablock)) return;

            datablocksAdded.Add(datablock);
        }

        public override void Serialize(BinaryWriter writer, SerializationContext ctx)
        {
            writer.Write(datablocksAdded.Count());

            foreach (var datablock in datablocksAdded)
            {
                writer.Write(datablock.GetType().Name);
                datablock.Serialize(writer, ctx);
            }
        }

        public override void Deserialize(BinaryReader reader, SerializationContext ctx)
        {
            int datablockCount = reader.ReadInt32();

            for (int i = 0; i < datablockCount; i++)
            {
                string typeName = reader.ReadString();
                // Resolves the short name written by Serialize; the type must also have a
                // parameterless constructor for Activator.CreateInstance.
                Type type = TypeCatalog.GetType<Datablock>(typeName);
                Datablock newDatablock = (Datablock)Activator.CreateInstance(type);
                newDatablock.Deserialize(reader, ctx);
                // Blocks become available to later lookups through ctx.DatablockCollection rather
                // than through this event.
                ctx.DatablockCollection.Store(newDatablock);
            }
        }
    }
}
