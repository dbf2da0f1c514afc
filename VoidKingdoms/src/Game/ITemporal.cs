using System;

namespace VoidKingdoms.Game
{
    /// <summary>
    /// Receives simulation time each tick.
    /// </summary>
    public interface ITemporal
    {
        void AdvanceTime(TimeSpan elapsed);
    }
}
