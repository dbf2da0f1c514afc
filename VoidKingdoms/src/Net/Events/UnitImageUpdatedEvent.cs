/*
 * Signals that a unit's image changed. A client sees the event when it controls that unit or when
 * its observer ghosts it. Serialize requires UnitId and writes only that id.
 */
using System.IO;
using System.Linq;
using MagnaliumEngine.Data;
using VoidKingdoms.Game;
using VoidKingdoms.Net.Server;

namespace VoidKingdoms.Net.Events
{
    public class UnitImageUpdatedEvent : GameEvent
    {
        public EntityId? UnitId;

        /// <summary>
        /// With no UnitId the event is hidden from every client.
        /// </summary>
        public override bool IsVisible(IGameClient client) => UnitId.HasValue && IsVisible(client, UnitId.Value);

        public static bool IsVisible(IGameClient client, EntityId updatedUnitId)
        {
            // Checked first, so the controlling client gets the update even without an Observer or
            // when the unit is not ghosted.
            if (client.ControlUnit?.Id == updatedUnitId) return true;
            if (client.Observer is not Observer observer) return false;

            return observer.GhostedObjects.Any(o => o.Id == updatedUnitId);
        }

        public override void Serialize(BinaryWriter writer, SerializationContext ctx)
        {
            // Throws rather than write an empty body, because Deserialize always expects an id.
            if (!UnitId.HasValue)
                throw new InvalidDataException("UnitImageUpdatedEvent must have a unit ID set before serialization");

            UnitId.Value.Serialize(writer);
        }

        public override void Deserialize(BinaryReader reader, SerializationContext ctx)
        {
            UnitId = EntityId.Deserialize(reader);
        }
    }
}
