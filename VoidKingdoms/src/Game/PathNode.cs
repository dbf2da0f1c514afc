/*
 * Holds one tile's A* bookkeeping: a parent link, the rounded cost so far and heuristic, and their
 * cached sum, which changes only when CalculateTotalCost is called.
 */
namespace VoidKingdoms.Game
{
    public class PathNode
    {
        public readonly GridTile Tile;
        public PathNode ParentNode;

        public int Distance { get; set; }
        public int Heuristic { get; set; }
        public int TotalCost { get; private set; }

        public PathNode(GridTile tile)
        {
            Tile = tile;
            Distance = int.MaxValue; // Initialize distance to infinity
            CalculateTotalCost();
        }

        public void CalculateTotalCost() => TotalCost = Distance + Heuristic;
    }
}
