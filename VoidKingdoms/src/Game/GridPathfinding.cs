/*
 * Finds a route for a unit across grid tiles with an A* search and returns it as world points.
 * Node objects are created lazily per tile and cached in tileNodes, and the open and closed lists
 * are reused. So one instance runs one search at a time, and each FindPath call starts by clearing
 * them. Step cost is the inverse of the entered tile's WalkSpeed, the heuristic is straight-line
 * distance between tile positions, and both are stored as whole numbers in PathNode.
 */
using System.Collections.Generic;
using System.Linq;
using MagnaliumEngine;

namespace VoidKingdoms.Game
{
    public class GridPathfinding
    {
        private readonly List<PathNode> openList = new List<PathNode>();
        private readonly List<PathNode> closedList = new List<PathNode>();
        private readonly Dictionary<GridTile, PathNode> tileNodes = new  Dictionary<GridTile, PathNode>();

        private PathNode GetPathNode(GridTile tile)
        {
            if (!tileNodes.ContainsKey(tile)) {
                var newNode = new PathNode(tile);
                tileNodes[tile] = newNode;
            }
            return tileNodes[tile];
        }

        public List<Vector3> FindPath(Unit unit, Vector3 endPosition)
        {
            // Cleared first so nodes from an earlier search, with their distances and parents, are
            // not reused.
            tileNodes.Clear();
            // Returns null when the unit is off-grid, when the end point falls outside the grid,
            // or when no accessible route exists.
            if (unit.Grid == null || unit.Tile == null) return null;

            var endTile = unit.Grid.GetTile(endPosition);
            if (endTile == null) return null;

            var endNode = GetPathNode(endTile);
            var startNode = GetPathNode(unit.Tile);

            openList.Clear();
            closedList.Clear();

            openList.Add(startNode);
            startNode.Distance = 0;
            startNode.Heuristic = Mathf.RoundToInt(CalculateDistance(startNode, endNode));
            startNode.CalculateTotalCost();

            while (openList.Any())
            {
                var currentNode = GetLowestCostNode(openList);
                // The goal is tested when a node is taken from the open list, not when it is first
                // reached; a start tile that is also the end tile returns at once.
                if (currentNode == endNode) return CalculatePath(unit.Position, endNode, endPosition);

                openList.Remove(currentNode);
                closedList.Add(currentNode);

                foreach (var neighborTile in currentNode.Tile.GetNeighbors())
                {
                    if (neighborTile == null) continue;
                    if (!unit.Movement.IsTileAccessible(neighborTile)) continue;

                    var neighborNode = GetPathNode(neighborTile);
                    if (closedList.Contains(neighborNode)) continue;

                    var tileType = neighborNode.Tile.TileType;
                    if (tileType == null) continue;

                    // A WalkSpeed of 4 costs 0.25. A WalkSpeed of 0 gives infinity, which never
                    // beats a stored distance, so such tiles are never entered.
                    var cost = 1 / tileType.WalkSpeed;

                    var newDistance = currentNode.Distance + cost;
                    if (newDistance < neighborNode.Distance) {
                        neighborNode.ParentNode = currentNode;
                        // Rounded on store: from distance 3, a 0.25 step gives 3.25 and is kept as
                        // 3, so fast tiles can add no cost at all.
                        neighborNode.Distance = Mathf.RoundToInt(newDistance);
                        neighborNode.Heuristic = Mathf.RoundToInt(CalculateDistance(neighborNode, endNode));
                        neighborNode.CalculateTotalCost();

                        if (!openList.Contains(neighborNode)) openList.Add(neighborNode);
                    }
                }
            }

            return null; // Out of nodes in open list, no path found
        }

        private static List<Vector3> CalculatePath(Vector3 startPosition, PathNode endNode, Vector3 endPosition)
        {
            // The path runs from the start point through the midpoint of each tile boundary
            // crossed to the requested end point, without tile centres. For a chain A, B, C it is
            // unit position, mid(A, B), mid(B, C), endPosition.
            var path = new List<Vector3> { endPosition };
            var currentNode = endNode;

            while (currentNode != null)
            {
                if (currentNode.ParentNode != null)
                    path.Add((currentNode.Tile.Position + currentNode.ParentNode.Tile.Position) / 2);
                currentNode = currentNode.ParentNode;
            }

            path.Add(startPosition);

            path.Reverse();
            return path;
        }

        private static float CalculateDistance(PathNode a, PathNode b) =>
            Vector3.Distance(a.Tile.Position, b.Tile.Position);

        /// <summary>
        /// A linear scan in which the first node with the lowest total wins ties; an empty input
        /// gives null.
        /// </summary>
        private static PathNode GetLowestCostNode(IEnumerable<PathNode> nodes)
        {
            var minCostNode = nodes.FirstOrDefault();

            foreach (var node in nodes)
                if (node.TotalCost < minCostNode.TotalCost)
                    minCostNode = node;

            return minCostNode;
        }
    }
}
