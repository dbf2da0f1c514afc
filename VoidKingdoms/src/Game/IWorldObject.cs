using MagnaliumEngine;

namespace VoidKingdoms.Game
{
    /// <summary>
    /// Anything placed in a world that observers can be shown and units can interact with.
    /// </summary>
    public interface IWorldObject : IGhostObject, IInteractable
    {
        string Name { get; }
        Vector3 Position { get; }
        World World { get; }
    }
}
