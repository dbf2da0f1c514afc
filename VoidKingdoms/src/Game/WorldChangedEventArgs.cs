/*
 * Carries the previous and current world of a world change, both set once at construction.
 */
namespace VoidKingdoms.Game
{
    public class WorldChangedEventArgs
    {
        public WorldChangedEventArgs(World previousWorld, World currentWorld)
        {
            PreviousWorld = previousWorld;
            CurrentWorld = currentWorld;
        }

        public World PreviousWorld { get; private set; }
        public World CurrentWorld { get; private set; }
    }
}
