/*
 * Splits a grid's walkable tiles into connected groups and holds each group as a read-only tile
 * list. GetIslands gathers the walkable tiles, then repeatedly takes the last unassigned one and
 * floods through its neighbours. Each tile is removed from the shared open list as it joins an
 * island, so every walkable tile lands in exactly one island.
 */
using System.Collections.Generic;
using System.Linq;

namespace VoidKingdoms.Game
{
    public class TileIsland
    {
        private readonly GridTile[] tiles;
        
        /// <summary>
        /// A null sequence gives an empty island; otherwise the input is copied into an array.
        /// </summary>
        public TileIsland(IEnumerable<GridTile> tiles = null) => this.tiles = tiles?.ToArray() ?? new GridTile[0];
        
        public IReadOnlyList<GridTile> Tiles => tiles;

        /// <summary>
        /// Union keeps a tile present in both islands only once, under the tiles' default equality.
        /// </summary>
        public TileIsland Merge(TileIsland other) => new (this.Tiles.Union(other.Tiles));
        
        // For large maps, this is too expensive. It should not be used outside of testing purposes in its current
        // state.
        public static TileIsland[] GetIslands(Grid grid)
        {
            var islands = new List<TileIsland>();
            var gridTiles = new List<GridTile>(grid.Width * grid.Length);

            foreach (var position in grid.GetPositions()) {
                var tile = grid.GetTile(position);
                if (tile?.TileType?.Walkable == true) gridTiles.Add(tile);
            }

            var openlist = new List<GridTile>(gridTiles);

            while (openlist.Count > 0) {
                var islandTiles = new List<GridTile>();
                
                var tile = openlist.Last();
                openlist.Remove(tile);
                islandTiles.Add(tile);

                FindConnectedTiles(tile, islandTiles);
                
                islands.Add(new TileIsland(islandTiles));
            }
            
            return islands.ToArray();

            // A recursive depth-first fill. A neighbour joins only while it is still in openlist,
            // which both skips unwalkable tiles and prevents revisits.
            void FindConnectedTiles(GridTile tile, List<GridTile> islandTiles)
            {
                foreach (var neighbourTile in tile.GetNeighbors())
                {
                    if (neighbourTile != null && openlist.Contains(neighbourTile)) {
                        openlist.Remove(neighbourTile);
                        islandTiles.Add(neighbourTile);

                        FindConnectedTiles(neighbourTile, islandTiles);
                    }
                }
            }
        }
    }
}
