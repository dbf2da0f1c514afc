using System;
using System.IO;
using System.Collections.Generic;
using MagnaliumEngine;
using MagnaliumEngine.Data;

namespace VoidKingdoms.Game
{
    /// <summary>
    /// Lets an object list the datablocks a client needs before it can use that object.
    /// </summary>
    public interface IReferenceDatablocks
    {
        void GetDatablocks(List<Datablock> datablocks);
    }
    
    /// <summary>
    /// Base class for objects sent to observers. WriteFlags picks which parts of the object the
    /// next serialization writes.
    /// </summary>
    public abstract class GhostObjectBase : IGhostObject, ISerializable, IReferenceDatablocks
    {
        /// <summary>
        /// One bit per serialized section. New flags need unused bits so they don't collide with
        /// these.
        /// </summary>
        public const uint WF_ID                     = 0b0000_0001;
        public const uint WF_TYPE                   = 0b0000_0010;
        public const uint WF_POSITION               = 0b0000_0100;
        public const uint WF_TYPE_DATA              = 0b0000_1000;
        public const uint WF_COMPONENTS             = 0b0001_0000;

        /// <summary>
        /// Every bit is set, so objects start out fully dirty and are written in full the first
        /// time.
        /// </summary>
        public const uint AllFlags                  = 0b1111_1111_1111_1111_1111_1111_1111_1111;
        public const uint NoFlags                   = 0b0000_0000_0000_0000_0000_0000_0000_0000;

        private EntityId id;
        private bool ghosted;

        public abstract void GetDatablocks(List<Datablock> datablocks);

        // Serialization
        public abstract void Deserialize(BinaryReader reader, SerializationContext ctx);
		public abstract void Serialize(BinaryWriter writer, SerializationContext ctx);

        public EntityId Id
        {
            get => id;
            set
            {
                // Assigning the same ID does nothing, so IdChanged fires only on a real change.
                if (id == value)
                    return;

                var originalValue = id;
                id = value;

                // The event is raised after the field is updated, so handlers already see the new
                // Id.
                IdChanged?.Invoke(this, new ObjectIdChangedEventArgs<GhostObjectBase>(this, originalValue, id));
            }
        }

        /// <summary>
        /// This object has experienced an ID change.
        /// </summary>
        public event EventHandler<ObjectIdChangedEventArgs<GhostObjectBase>> IdChanged;

        /// <summary>
        /// This object has become ghosted for at least one observer.
        /// </summary>
        public bool Ghosted
        {
            get => ghosted;
            set
            {
                // Repeated assignments of the same value don't raise GhostStatusChanged.
                if (ghosted == value)
                    return;

                ghosted = value;
                GhostStatusChanged?.Invoke();
            }
        }

		/// <summary>
		/// This world object has become ghosted for at least one observer.
		/// </summary>
		public event Action GhostStatusChanged;

        /// <summary>
        /// Does this object have all specified flags?
        /// </summary>
		public bool HasFlags(uint flags) => (WriteFlags & flags) == flags;

		/// <summary>
		/// Raised flags ahead of serialization.
		/// </summary>
        public void RaiseFlags(uint flags) => WriteFlags |= flags;

		/// <summary>
		/// Lowers flags after serialization.
		/// </summary>
		public void LowerFlags(uint flags) => WriteFlags &= ~flags;

		/// <summary>
		/// Raises all serialization flags for this object.
		/// </summary>
		public void ResetFlags() => WriteFlags = AllFlags;

		/// <summary>
		/// Clears all serialization flags for this object.
		/// </summary>
		public void ClearFlags() => WriteFlags = NoFlags;

		/// <summary>
		/// The current serialization flags for the object.
		/// Outside of serialization contexts, these flags are usually ignored.
		/// </summary>
		public uint WriteFlags { get; set; } = AllFlags;
    }
}
