/*
 * Serializable entity with a ghosted state and an event for its changes. It also holds a 32-bit
 * set of write flags that can be tested, raised, lowered, reset or cleared.
 */
using MagnaliumEngine.Data;
using System;

namespace VoidKingdoms.Game
{
    public interface IGhostObject : ISerializable, IReferenceDatablocks
    {
        EntityId Id { get; }

        bool Ghosted { get; set; }
        uint WriteFlags { get; set; }

        event Action GhostStatusChanged;

        bool HasFlags(uint flags);
        void RaiseFlags(uint flags);
        void LowerFlags(uint flags);
        void ResetFlags();
        void ClearFlags();
    }
}
