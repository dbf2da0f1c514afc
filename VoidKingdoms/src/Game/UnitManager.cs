/*
 * Tracks a list of units, raising an event when one is added or removed, and applies serialized
 * unit updates. UpdateUnit reads the entity id to find the unit. If none exists, it creates one
 * from the referenced type data. Either way it rewinds and lets the unit deserialize the whole
 * record itself.
 */
using MagnaliumEngine;
using MagnaliumEngine.Data;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace VoidKingdoms.Game
{
    public class UnitManager
    {
        #region Events

        public event Action<ObjectAddedEventArgs<Unit>> UnitAdded;
        public event Action<ObjectRemovedEventArgs<Unit>> UnitRemoved;

        #endregion

        readonly List<Unit> units = new List<Unit>();

        /// <summary>
        /// Returns a snapshot array, so callers may add or remove units while iterating the result.
        /// </summary>
        public IReadOnlyList<Unit> GetUnits(Func<Unit, bool> predicate = null) => predicate != null
            ? units.Where(predicate).ToArray()
            : units.ToArray();

        public Unit GetUnit(EntityId id) => units.FirstOrDefault(u => u.Id == id);

        public void AddUnit(Unit unit)
        {
            // Adding a unit already in the list does nothing and raises no event.
            if (units.Contains(unit))
                return;

            units.Add(unit);
            UnitAdded?.Invoke(new ObjectAddedEventArgs<Unit>(unit));
        }

        public bool RemoveUnit(Unit unit)
        {
            bool removed = units.Remove(unit);

            if (removed)
                UnitRemoved?.Invoke(new ObjectRemovedEventArgs<Unit>(unit));

            return removed;
        }

        public Unit UpdateUnit(BinaryReader reader, SerializationContext ctx)
        {
            long startPosition = reader.BaseStream.Position;

            var id = EntityId.Deserialize(reader);
            var unit = GetUnit(id);

            if (unit == null)
            {
                var typeData = Datablock.DeserializeReference<UnitTypeData>(reader, ctx);

                unit = new Unit(id, typeData);

                // The unit's own Deserialize reads the record from its start, so the id and type
                // reference read above are read again.
                reader.BaseStream.Position = startPosition;

                unit.Deserialize(reader, ctx);
                // The unit is added only after deserializing, so UnitAdded handlers see its
                // received state.
                AddUnit(unit);

                return unit;
            }
            else
            {
                reader.BaseStream.Position = startPosition;
                unit.Deserialize(reader, ctx);

                return unit;
            }
        }
    }
}
