/*
 * Holds one world's grid, clock, pending game events and the managers for tile features, units and
 * items. An event either goes straight into the current list or waits in a schedule keyed by the
 * event itself. AdvanceTime moves waiting events into the current list once the clock reaches
 * their due time, and current events stay there until a Clear call. The world also gathers the
 * objects an observer can see and applies server updates. Received objects are marked ghosted
 * until DeghostWorldObject clears that mark.
 */
using MagnaliumEngine;
using MagnaliumEngine.Data;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using VoidKingdoms.Net.Events;

namespace VoidKingdoms.Game
{
    public class World : ITemporal
    {
        private readonly List<GameEvent> currentEvents = new List<GameEvent>();
        private readonly Dictionary<GameEvent, TimeSpan> scheduledEvents = new Dictionary<GameEvent, TimeSpan>();
        private TimeSpan currentTime;

        public World(IWorldIdentifier worldIdentifier, Grid grid)
        {
            Identifier = worldIdentifier;
            Grid = grid;
            // Links the grid back to this world, so the grid's World refers here once construction
            // finishes.
            grid.World = this;
        }

        public TimeSpan CurrentTime => currentTime;
        public IWorldIdentifier Identifier { get; private set; }
        public string Name => Identifier.Name;
        public Grid Grid { get; private set; }
        public Portal SpawnPortal { get; set; }
        public IReadOnlyList<GameEvent> CurrentEvents => currentEvents;
        public IReadOnlyDictionary<GameEvent, TimeSpan> ScheduledEvents => scheduledEvents;
        public TileFeatureManager TileFeatureManager { get; private set; } = new();
        public UnitManager UnitManager { get; private set; } = new();
        public ItemManager ItemManager { get; private set; } = new();

        #region Events

        public void AddEvent(GameEvent gameEvent) => currentEvents.Add(gameEvent);

        /// <summary>
        /// The delay counts from the world clock, not wall time: at CurrentTime 5s, a delayMs of
        /// 1500 schedules for 6.5s.
        /// </summary>
        public void ScheduleEvent(GameEvent gameEvent, int delayMs)
        {
            var scheduledTime = currentTime.Add(TimeSpan.FromMilliseconds(delayMs));
            ScheduleEvent(gameEvent, scheduledTime);
        }

        public void ScheduleEvent(GameEvent gameEvent, TimeSpan scheduledTime)
        {
            // Assigning through the indexer means rescheduling an event that is already waiting
            // replaces its time instead of adding a second entry.
            scheduledEvents[gameEvent] = scheduledTime;
        }

        public void ClearCurrentEvents() => currentEvents.Clear();
        public void ClearScheduledEvents() => scheduledEvents.Clear();

        public void ClearAllEvents()
        {
            ClearCurrentEvents();
            ClearScheduledEvents();
        }

        #endregion

        public PlaySoundEvent PlaySound(string soundKey, Vector3 worldPosition, EntityId? sourceEntityId = null, int delayMs = 0)
        {
            var e = new PlaySoundEvent
            {
                SoundKey = soundKey ?? string.Empty,
                WorldPosition = worldPosition,
                SourceEntityId = sourceEntityId
            };

            // A positive delay schedules the sound; a delay of zero or less adds it to the current
            // events at once. A null key becomes an empty string.
            if (delayMs > 0)
                ScheduleEvent(e, delayMs);
            else
                AddEvent(e);

            return e;
        }

        public void AdvanceTime(TimeSpan elapsed)
        {
            // The clock moves before the schedule is checked, and a copy is iterated because
            // entries are removed inside the loop. An event due exactly at the new time is
            // released: one due at 6.5s fires when advancing from 6s by 0.5s.
            currentTime += elapsed;

            // Pop scheduled events, if any

            foreach (var kvp in scheduledEvents.ToArray())
                if (kvp.Value <= currentTime)
                    if (scheduledEvents.Remove(kvp.Key))  // '.Remove' returns bool
                        currentEvents.Add(kvp.Key);

            // Advance time on temporals

            foreach (var feature in TileFeatureManager.GetTileFeatures().OfType<ITemporal>()) feature.AdvanceTime(elapsed);
            // Features and units advance by the same elapsed span, after scheduled events have
            // been released.
            foreach (var unit in UnitManager.GetUnits()) unit.AdvanceTime(elapsed);
        }

        public void UpdateVisibleObjects(IWorldObject observerObject, IList<IWorldObject> visibleObjectsList)
        {
            // Appends to the caller's list without clearing it and skips entries already present,
            // so repeated calls accumulate objects.
            if (!visibleObjectsList.Contains(observerObject))
                visibleObjectsList.Add(observerObject);

            // Observers that are not units see with visibility 1; units use their type's
            // VisibilityRange.
            int observerVisibility = 1;

            if (observerObject is Unit observerUnit)
                observerVisibility = observerUnit.TypeData.VisibilityRange;

            var observerGridPos = Grid.GetGridPosition(observerObject.Position);
            var visibleTiles = Grid.GetVisibleTiles(observerGridPos, observerVisibility);

            foreach (var tile in visibleTiles)
                if (!visibleObjectsList.Contains(tile))
                    visibleObjectsList.Add(tile);

            // Features, units and items count as visible only when they sit on one of the visible
            // tiles; those with no tile are skipped.
            foreach (var feature in TileFeatureManager.GetTileFeatures())
                if (feature.Tile != null && visibleTiles.Contains(feature.Tile))
                    if (!visibleObjectsList.Contains(feature))
                        visibleObjectsList.Add(feature);

            foreach (var unit in UnitManager.GetUnits())
                if (unit.Tile != null && visibleTiles.Contains(unit.Tile))
                    if (!visibleObjectsList.Contains(unit))
                        visibleObjectsList.Add(unit);

            foreach (var item in ItemManager.GetItems())
                if (item.Tile != null && visibleTiles.Contains(item.Tile))
                    if (!visibleObjectsList.Contains(item))
                        visibleObjectsList.Add(item);
        }

        public IWorldObject GetWorldObject(EntityId entityId)
        {
            // Dispatches on the type encoded in the entity id. An unknown type throws, while a
            // known type with no matching object returns whatever its manager gives back.
            var type = EntityId.GetEntityIdType(entityId);

            if (type == typeof(Unit)) return UnitManager.GetUnit(entityId);
            if (type == typeof(TileFeature)) return TileFeatureManager.GetTileFeature(entityId);
            if (type == typeof(GridTile)) return Grid.GetTile(entityId);
            if (type == typeof(Item)) return ItemManager.GetItem(entityId);

            throw new InvalidDataException($"Unknown entity type '{type?.Name}' ({entityId})");
        }

        /// <summary>
        /// Updates the local world with data received from the server, creating new objects as needed.
        /// </summary>
        public IWorldObject UpdateWorldObject(BinaryReader reader, SerializationContext ctx)
        {
            IWorldObject worldObject = null;

            // Reads only the id to learn the type, then rewinds so the chosen manager reads the
            // full record, including the id.
            long startPosition = reader.BaseStream.Position;
            var entityId = EntityId.Deserialize(reader);
            var type = EntityId.GetEntityIdType(entityId);
            
            reader.BaseStream.Position = startPosition; // Rewind, deserialize in sub-method

            // Deserialize the object now
            // This method will automatically swap out reference datablocks

            if (type == typeof(Unit)) { var unit = UnitManager.UpdateUnit(reader, ctx); unit.World = this; worldObject = unit; }
            else if (type == typeof(TileFeature)) { var feature = TileFeatureManager.UpdateTileFeature(reader, ctx); feature.World = this; worldObject = feature; }
            else if (type == typeof(GridTile)) { worldObject = Grid.UpdateTile(reader, ctx); }
            else if (type == typeof(Item)) { var item = ItemManager.UpdateItem(reader, ctx); item.World = this; worldObject = item; }

            // An unknown type leaves worldObject null and throws here, before anything is marked
            // ghosted.
            if (worldObject == null)
                throw new InvalidDataException($"Unknown entity type '{type?.Name}' ({entityId})");

            // Ghost the object so it doesn't attempt to write it's state to network
            worldObject.Ghosted = true;

            return worldObject;
        }

        /// <summary>
        /// Reads net message data and stops ghosting on the world object.
        /// </summary>
        public IWorldObject DeghostWorldObject(BinaryReader reader, SerializationContext ctx)
        {
            var entityId = EntityId.Deserialize(reader);
            // GetWorldObject throws for an unknown entity type, so the warning below covers only a
            // known type whose object is absent.
            var worldObject = GetWorldObject(entityId);

            if (worldObject != null)
                worldObject.Ghosted = false;
            else
                Debug.LogWarning("Could not find world object to deghost: " + entityId);

            return worldObject;
        }
    }
}
