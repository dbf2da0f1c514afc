/*
 * Event argument classes for changes to world and ghost objects: addition, removal, id, name,
 * world and position. Each class holds the object and, for changes, its before and after values in
 * read-only fields set once in the constructor.
 */
using MagnaliumEngine;

namespace VoidKingdoms.Game
{
    public class ObjectAddedEventArgs<T> where T : IWorldObject
    {
        public readonly T Added;
        public ObjectAddedEventArgs(T added) => Added = added;
    }

    public class ObjectRemovedEventArgs<T> where T : IWorldObject
    {
        public readonly T Removed;
        public ObjectRemovedEventArgs(T removed) => Removed = removed;
    }

	public class ObjectIdChangedEventArgs<T> where T : IGhostObject
	{
		public readonly T Changed;
		/// <summary>
		/// Nullable on both sides, although the Id setter in GhostObjectBase always passes a value
		/// for each.
		/// </summary>
		public readonly EntityId? FromId;
		public readonly EntityId? ToId;
		public ObjectIdChangedEventArgs(T changed, EntityId? fromId, EntityId? toId)
		{
			Changed = changed;
			FromId = fromId;
			ToId = toId;
		}
	}

	public class ObjectNameChangedEventArgs<T> where T : IWorldObject
    {
        public readonly T Changed;
        /// <summary>
        /// CustomName passes raw custom names, so either side can be null, meaning the object falls
        /// back to its type name.
        /// </summary>
        public readonly string FromName;
        public readonly string ToName;
        public ObjectNameChangedEventArgs(T changed, string fromName, string toName)
        {
            Changed = changed;
            FromName = fromName;
            ToName = toName;
        }
    }

    public class ObjectWorldChangedEventArgs<T> where T : IWorldObject
    {
        public readonly T Moved;
        public readonly World FromWorld;
        public readonly World ToWorld;
        public ObjectWorldChangedEventArgs(T moved, World fromWorld, World toWorld)
        {
            Moved = moved;
            FromWorld = fromWorld;
            ToWorld = toWorld;
        }
    }

    public class ObjectPositionChangedEventArgs<T> where T : IWorldObject
    {
        public readonly T Moved;
        /// <summary>
        /// A world change raises this with equal From and To values, once before and once after
        /// WorldChanged, so equal values mark a world move rather than a step.
        /// </summary>
        public readonly Vector3 FromPosition;
        public readonly Vector3 ToPosition;
        public ObjectPositionChangedEventArgs(T moved, Vector3 fromPosition, Vector3 toPosition)
        {
            Moved = moved;
            FromPosition = fromPosition;
            ToPosition = toPosition;
        }
    }
}
