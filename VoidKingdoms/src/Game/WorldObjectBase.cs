using System;
using System.Collections.Generic;
using MagnaliumEngine;
using MagnaliumEngine.Data;
using VoidKingdoms.Net.Events;

namespace VoidKingdoms.Game
{
    /// <summary>
    /// T is the concrete subclass, so the events can pass a strongly typed (T)this. A subclass that
    /// names another type for T would fail that cast.
    /// </summary>
    public abstract class WorldObjectBase<T> : GhostObjectBase, IWorldObject, IGhostObject, IInteractable where T : WorldObjectBase<T>
    {
        private string customName;
        /// <summary>
        /// An identifier for the particular object.
        /// This defaults to the object's type name if not specified.
        /// To access the custom name, use <see cref="CustomName"/>.
        /// </summary>
        public virtual string Name
        {
            get => customName ?? GetType().Name;
            set => CustomName = value;
        }

        /// <summary>
        /// An optional custom name for the object. If null, <see cref="Name"/> will return the default type name instead.
        /// </summary>
        public string CustomName
        {
            get => customName;
            set
            {
                // Compares the raw value, so setting whitespace while the name is already null
                // still fires NameChanged, with null as both the old and new name.
                if (customName == value)
                    return;

                string previous = customName;
                // Blank names are stored as null, which makes Name fall back to the type name.
                customName = String.IsNullOrWhiteSpace(value) ? null : value;
                NameChanged?.Invoke(this, new ObjectNameChangedEventArgs<T>((T)this, previous, customName));
            }
        }

        /// <summary>
        /// The name of this object has changed.
        /// </summary>
        public event EventHandler<ObjectNameChangedEventArgs<T>> NameChanged;

        private Vector3 position;
        /// <summary>
        /// The simulation world position of this object. Please use <see cref="SetPosition(IWorldObject)"/> if you'd like to express a world and position change simultaneously. The <see cref="PositionChanged"/> event will occur when this value changes.
        /// </summary>
        public virtual Vector3 Position
        {
            get => position;
            set
            {
                // Setting an equal position fires no event.
                if (position == value)
                    return;

                var previous = position;
                position = value;
                PositionChanged?.Invoke(this, new ObjectPositionChangedEventArgs<T>((T)this, previous, position));
            }
        }

        /// <summary>
        /// This object has been moved.
        /// </summary>
        public event EventHandler<ObjectPositionChangedEventArgs<T>> PositionChanged;

        private World world;
        /// <summary>
        /// The simulation world that this object currently resides in. Please use <see cref="SetPosition(IWorldObject)"/> if you'd like to express a world and position change simultaneously. The <see cref="WorldChanged"/> event will occur when this value changes.
        /// </summary>
        public virtual World World
        {
            get => world;
            set
            {
                if (world == value)
                    return;

                World previous = world;
                world = value;

                // fire position changed twice for observers of the WorldChanged event
                PositionChanged?.Invoke(this, new ObjectPositionChangedEventArgs<T>((T)this, position, position));
                WorldChanged?.Invoke(this, new ObjectWorldChangedEventArgs<T>((T)this, previous, world));
                PositionChanged?.Invoke(this, new ObjectPositionChangedEventArgs<T>((T)this, position, position));
            }
        }

        /// <summary>
        /// This object has moved to another world.
        /// </summary>
        public event EventHandler<ObjectWorldChangedEventArgs<T>> WorldChanged;

        /// <summary>
        /// The grid that the object is currently inside, based on its current world and position, or null if it is not inside a grid.
        /// </summary>
        public virtual Grid Grid => world?.Grid;

        /// <summary>
        /// The tile that this object resides on, or null if it is not over a tile.
        /// </summary>
        public virtual GridTile Tile => Grid?.GetTile(Position);

        /// <summary>
        /// De-serialization optimization; this method sets <see cref="World"/> and <see cref="Position"/> at the same time.
        /// </summary>
        /// <param name="newWorld"></param>
        /// <param name="newPosition"></param>
        public void SetPosition(World newWorld, Vector3 newPosition)
        {
            // Captures the old values first, because the fields are overwritten before the events
            // fire.
            var prevWorld = world;
            var prevPos = position;
            bool positionWillChange = position != newPosition;
            bool worldWillChange = world != newWorld;

            // Position is assigned before any event, so the first event in the world-change branch
            // already reads the new Position.
            position = newPosition;

            // If neither the world nor the position changes, no event fires.
            if (!worldWillChange && positionWillChange)
            {
                PositionChanged?.Invoke(this, new ObjectPositionChangedEventArgs<T>((T)this, prevPos, position));
            }
            else if (worldWillChange)
            {
                world = newWorld;
                // From and To are both the old position here, while the Position property already
                // returns the new one.
                PositionChanged?.Invoke(this, new ObjectPositionChangedEventArgs<T>((T)this, prevPos, prevPos));
                WorldChanged?.Invoke(this, new ObjectWorldChangedEventArgs<T>((T)this, prevWorld, world));
                PositionChanged?.Invoke(this, new ObjectPositionChangedEventArgs<T>((T)this, position, position));
            }
        }

		/// <summary>
		/// De-serialization optimization; this method sets <see cref="World"/> and <see cref="Position"/> at the same time from another world object.
		/// </summary>
		public void SetPosition(IWorldObject markerObject) => SetPosition(markerObject?.World, markerObject?.Position ?? Vector3.zero);

		public PlaySoundEvent PlaySound(string soundKey, Vector3? worldPosition = null, EntityId? sourceEntityId = null, int delayMs = 0)
        {
            // Without a world the result stays null and the next line throws instead of returning.
            var result = World?.PlaySound(soundKey, worldPosition ?? Position, sourceEntityId ?? this.Id, delayMs);
            return result ?? throw new InvalidOperationException($"Object must be present in a world to play a sound: {Id.ToString()}, {Name}");
        }

        public virtual void GetInteractionOptions(List<UnitInteractionOption> options) => UnitInteractionOption.GetInteractionOptions(this, options);

        public override string ToString() => Name;
    }
}
