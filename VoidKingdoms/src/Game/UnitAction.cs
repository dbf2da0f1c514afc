using System;
using System.IO;

namespace VoidKingdoms.Game
{
    /// <summary>
    /// One step in a unit's schedule. It works for the time it is given until it is completed, and
    /// writes its own state without a context.
    /// </summary>
    public abstract class UnitAction
    {
        public Unit Unit { get; set; }

        public abstract bool IsCompleted();
        public abstract void PerformAction(TimeSpan elapsed);
        public abstract void Serialize(BinaryWriter writer);
        public abstract void Deserialize(BinaryReader reader);
    }
}
