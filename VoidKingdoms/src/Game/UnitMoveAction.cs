using MagnaliumEngine;
using MagnaliumEngine.Net.Server;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace VoidKingdoms.Game
{
    /// <summary>
    /// An action by which a unit can move.
    /// Typically the unit will plan a path as a list of
    /// destinations then move towards each location until it
    /// reaches its destination.
    /// </summary>
    public class UnitMoveAction : UnitAction
    {
        /// <summary>
        /// The movement path that this unit wants to follow completely.
        /// </summary>
        public IReadOnlyList<Vector3> MovementPath => movementPath;

        /// <summary>
        /// The first element is always the next waypoint, and FollowPath removes waypoints from the
        /// front.
        /// </summary>
        private readonly List<Vector3> movementPath = new List<Vector3>();


        private readonly GridPathfinding pathfinding = new GridPathfinding();


        /// <summary>
        /// If true, a debug message will be output when this unit
        /// cannot find a destination.
        /// </summary>
        public bool DebugPathfinding { get; set; } = false;

        /// <summary>
        /// Is the action completed?
        /// This will be true if the unit has no planned moves at the time.
        /// </summary>
        public override bool IsCompleted() => !MovementPath.Any();

        public override void PerformAction(TimeSpan elapsed)
        {
            if (MovementPath.Any()) FollowPath(elapsed);
        }

        /// <summary>
        /// The old path is always dropped before the new one is added, so paths are never appended
        /// to each other.
        /// </summary>
        private void SetMovePath(IEnumerable<Vector3> path)
        {
            ClearMovePath();
            movementPath.AddRange(path);
        }

        public void ClearMovePath()
        {
            movementPath.Clear();
        }

        public bool TrySetMovePath(Vector3 worldPosition)
        {
            if (Unit.Tile == null)
            {
                if (DebugPathfinding)
                    Debug.LogWarning("Unit can not move when not currently on a tile.");
                return false;
            }

            // A null path means no route was found; the previous path is then left as it was.
            var path = pathfinding.FindPath(Unit, worldPosition);

            if (path == null)
            {
                if (DebugPathfinding)
                    Debug.Log("Unit " + Unit.Id + " could not find path from " +
                        Unit.Tile.GridPosition + " to " + worldPosition);
                return false;
            }

            SetMovePath(path);
            return true;
        }

        private void FollowPath(TimeSpan elapsed)
        {
            var nextDestination = movementPath.First();

            // Start moving towards the next destination and recalculate 
            // how much time remains if we arrive there
            elapsed -= Unit.Movement.MoveTowards(nextDestination, elapsed);

            // If we reach the destination move on to the next leg of the journey
            if (Unit.Position == nextDestination)
            {
                // Remove deletes the first equal entry, which is the front because nextDestination
                // came from First().
                movementPath.Remove(nextDestination);
                // The recursion stops when time or path runs out, so one tick can pass several
                // waypoints.
                if (elapsed > TimeSpan.Zero && movementPath.Any())
                    FollowPath(elapsed);
            }
        }


        public override void Serialize(BinaryWriter writer)
        {
            writer.Write(MovementPath.Count);
            foreach (var v in MovementPath)
            {
                writer.Write(v.x);
                writer.Write(v.y);
                writer.Write(v.z);
            }
        }

        public override void Deserialize(BinaryReader reader)
        {
            var count = reader.ReadInt32();
            movementPath.Clear();
            for (int i = 0; i < count; i++)
            {
                var v = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
                movementPath.Add(v);
            }
        }

        /// <summary>
        /// Instructs the unit to move towards the given destination.
        /// </summary>
        /// <param name="unit">The unit to do the moving.</param>
        /// <param name="destination">The destination toward which the unit should move.</param>
        public static UnitMoveAction Set(
            Unit unit, 
            Vector3 destination) => unit.Actions
                .SetAction<UnitMoveAction>(a => a.TrySetMovePath(destination));


        /// <summary>
        /// Instructs the unit to move towards the given destination before 
        /// its next priority objective.
        /// </summary>
        /// <param name="unit">The unit to do the moving.</param>
        /// <param name="destination">The destination toward which the unit should move.</param>
        /// <param name="insertAtIndex">If defined, the move action will be inserted at this index
        /// in the unit's schedule of things to do.  Otherwise it will be appended to the end.</param>
        public static UnitMoveAction Add(
            Unit unit,
            Vector3 destination,
            int? insertAtIndex = null) => unit.Actions
                .AddAction<UnitMoveAction>(a => a.TrySetMovePath(destination),
                    insertAtIndex: insertAtIndex);


        public override string ToString()
        {
            if (MovementPath.Any()) return "Walking to position.";
            else return "Completed movement.";
        }
    }
}
