/*
 * Event that tells clients to play a sound by key at a world position, optionally tied to a source
 * entity. A sound with a source counts as audible when the client's observer ghosts that entity.
 * Otherwise it counts as audible when the observer ghosts the grid tile at the position in the
 * control unit's world. On the wire it is the key, three floats for x, y and z, a bool flag, and
 * then the source id if the flag is set.
 */
using System;
using System.Linq;

using System.IO;

using MagnaliumEngine;
using MagnaliumEngine.Data;
using VoidKingdoms.Net.Server;
using VoidKingdoms.Game;

namespace VoidKingdoms.Net.Events
{
    public class PlaySoundEvent : GameEvent
    {
        public string SoundKey = string.Empty;
        public Vector3 WorldPosition;
        public EntityId? SourceEntityId;

        public override bool IsVisible(IGameClient client) => IsAudible(client, WorldPosition, SourceEntityId);

        public static bool IsAudible(IGameClient client, Vector3 worldPosition, EntityId? sourceEntityId = null)
        {
            // A client without an Observer never hears the sound.
            if (client.Observer is not Observer observer) return false;

            // When there is a source, the position is ignored and only whether that entity is
            // ghosted matters.
            if (sourceEntityId.HasValue)
                return observer.GhostedObjects.Any(o => o.Id == sourceEntityId.Value);

            if (client.ControlUnit is not Unit unit) return false;
            if (unit.World is not World world) return false;
            // The position maps to a tile through the control unit's world grid; no control unit,
            // no world or no tile means not audible.
            if (world.Grid.GetTile(worldPosition) is not GridTile tile) return false;

            return observer.GhostedObjects.Contains(tile);
        }

        public override void Serialize(BinaryWriter writer, SerializationContext ctx)
        {
            writer.Write(SoundKey);
            writer.Write(WorldPosition.x);
            writer.Write(WorldPosition.y);
            writer.Write(WorldPosition.z);
            
            // The flag tells Deserialize whether an EntityId follows.
            writer.Write(SourceEntityId.HasValue);
            
            if (SourceEntityId.HasValue)
                SourceEntityId.Value.Serialize(writer);
        }

        public override void Deserialize(BinaryReader reader, SerializationContext ctx)
        {
            SoundKey = reader.ReadString();
            WorldPosition.x = reader.ReadSingle();
            WorldPosition.y = reader.ReadSingle();
            WorldPosition.z = reader.ReadSingle();

            bool hasSourceEntityId = reader.ReadBoolean();

            // When the flag is false, SourceEntityId keeps its current value, which is null on an
            // instance made by DeserializeEvent.
            if (hasSourceEntityId)
                SourceEntityId = EntityId.Deserialize(reader);
        }
    }
}
