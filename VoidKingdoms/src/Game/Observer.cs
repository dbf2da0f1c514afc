/*
 * Tracks which world objects and datablocks one observer has been sent, and turns changes to those
 * sets into network events. UpdateGhosts asks the world what is visible from the observer's object
 * and adds objects pinned through GhostAlways. It then compares the result with the previous ghost
 * list to build a single event of removals and additions. UpdateDatablocks gathers datablocks from
 * the given ghost objects and reports only ones not already known; known datablocks are dropped
 * only by Clear. Each update returns true only when it created an event.
 */
using System.Collections.Generic;
using System.Linq;
using MagnaliumEngine.Data;
using VoidKingdoms.Net.Events;

namespace VoidKingdoms.Game
{
    public class Observer
    {
        /// <summary>
        /// Scratch list that is cleared and refilled on every UpdateGhosts call.
        /// </summary>
        private readonly List<IWorldObject> visibleObjects = new List<IWorldObject>();
        private readonly List<IWorldObject> ghostedObjects = new List<IWorldObject>();
        private readonly List<IWorldObject> ghostAlwaysObjects = new List<IWorldObject>();
        private readonly List<Datablock> knownDatablocks = new List<Datablock>();
        private readonly List<Datablock> observedDatablocks = new List<Datablock>();

        public IReadOnlyList<IWorldObject> GhostedObjects => ghostedObjects;
        public IReadOnlyList<IWorldObject> GhostAlwaysObjects => ghostAlwaysObjects;
        public IReadOnlyList<Datablock> KnownDatablocks => knownDatablocks;

        /// <summary>
        /// Updates this observer's known world objects for an observer position. When the list is mutated, the observer object must be re-serialized for this observer.
        /// </summary>
        /// <returns>True if changes were made that have to be networked</returns>
        public bool UpdateGhosts(IWorldObject observerObject, out GhostsChangedEvent ghostsChangedEvent)
        {
            ghostsChangedEvent = null;

            // With no world, the ghost list stays as it was and no event is made.
            if (observerObject.World == null)
                return false;

            visibleObjects.Clear();
            observerObject.World.UpdateVisibleObjects(observerObject, visibleObjects);

            // Pinned objects count as visible even when the world does not report them, and
            // duplicates are skipped.
            foreach (var ghostAlwaysObject in ghostAlwaysObjects)
            {
                if (visibleObjects.Contains(ghostAlwaysObject))
                    continue;

                visibleObjects.Add(ghostAlwaysObject);
            }

            // Any current ghost missing from the visible set is reported as removed; the event
            // object is created only on the first change.
            foreach (var ghostedObject in ghostedObjects.ToArray())
            {
                if (visibleObjects.Contains(ghostedObject))
                    continue;

                ghostsChangedEvent = ghostsChangedEvent ?? new GhostsChangedEvent();
                ghostsChangedEvent.ObjectRemoved(ghostedObject);
            }

            foreach (var visibleObject in visibleObjects)
            {
                if (ghostedObjects.Contains(visibleObject))
                    continue;

                ghostsChangedEvent = ghostsChangedEvent ?? new GhostsChangedEvent();
                ghostsChangedEvent.ObjectAdded(visibleObject);
            }

            // The visible set replaces the ghost list, so the next call compares against it.
            // Example: ghosts {A,B} and visible {B,C} report A removed and C added, and the ghosts
            // become {B,C}.
            ghostedObjects.Clear();
            ghostedObjects.AddRange(visibleObjects);
            return ghostsChangedEvent != null;
        }

        /// <summary>
        /// Updates which datablocks this observer is aware of and should be provided with the following observer data.
        /// </summary>
        public bool UpdateDatablocks(IEnumerable<IGhostObject> ghostObjects, out DatablocksAddedEvent datablocksAddedEvent)
        {
            datablocksAddedEvent = null;
            observedDatablocks.Clear();

            foreach (var ghostObject in ghostObjects)
                ghostObject.GetDatablocks(observedDatablocks);

            // Distinct lets a datablock referenced by several objects be reported and recorded
            // only once.
            foreach (var datablock in observedDatablocks.Distinct())
            {
                if (knownDatablocks.Contains(datablock))
                    continue;

                datablocksAddedEvent = datablocksAddedEvent ?? new DatablocksAddedEvent();
                datablocksAddedEvent.DatablockAdded(datablock);
                // Recording it as known right away stops later calls from reporting it again.
                knownDatablocks.Add(datablock);
            }

            return datablocksAddedEvent != null;
        }

        /// <summary>
        /// Always ghosts the specified world object to this observer.
        /// </summary>
        public void GhostAlways(params IWorldObject[] ghostAlwaysObjects)
        {
            foreach (var ghostAlwaysObject in ghostAlwaysObjects)
                if (!this.ghostAlwaysObjects.Contains(ghostAlwaysObject))
                    this.ghostAlwaysObjects.Add(ghostAlwaysObject);
        }

        /// <summary>
        /// Empties ghosts, known datablocks and pinned objects, so the next updates report
        /// everything visible and every datablock as new.
        /// </summary>
        public void Clear()
        {
            ghostedObjects.Clear();
            knownDatablocks.Clear();
            ghostAlwaysObjects.Clear();
        }
    }
}
