/*
 * Builds and owns a rectangular hex map of tiles and answers spatial questions about it: the world
 * offset of a cell, the cell under a world point, in-bounds neighbours, and which cells are
 * visible from a cell. The constructor creates each GridTile once and stores it twice, in a 2D
 * array by position and in a dictionary by id. Both lookups must stay in step, and UpdateTile
 * rebinds a tile's id when a stream names one the dictionary lacks. Tiles call back into the grid
 * for their world offset and neighbours, and their type changes reach listeners through
 * OnGridObjectChanged. A grid record carries only id and position; tile records are applied
 * separately through UpdateTile.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using MagnaliumEngine;
using MagnaliumEngine.Data;

namespace VoidKingdoms.Game
{
    public class Grid : WorldObjectBase<Grid>
    {
        /// <summary>
        /// Rows are spaced this fraction of tileSize apart along z, closer than columns along x;
        /// GetGridPosition divides by it to undo that spacing.
        /// </summary>
        public const float TILE_VERTICAL_OFFSET_MULTIPLIER = .8660254f;

        /// <summary>
        /// Raised through TriggerGridTileChanged, which GridTile calls when its type name changes.
        /// </summary>
        public event System.EventHandler<OnGridObjectChangedEventArgs> OnGridObjectChanged;
        
        private readonly int width;
        private readonly int length;
        private readonly float tileSize;
        /// <summary>
        /// Indexed [x, z]; a tile's slot never changes, while its id can be replaced by UpdateTile.
        /// </summary>
        private readonly GridTile[,] gridTiles;
        /// <summary>
        /// Filled in the same x-major order as GetTiles, so entry x * length + z holds (x, z).
        /// </summary>
        private readonly GridPosition[] gridPositions;
        /// <summary>
        /// Starts with one entry per tile; UpdateTile adds entries for ids it reassigns.
        /// </summary>
        private readonly Dictionary<EntityId, GridTile> gridTilesById;

        public int Width => width;
        public int Length => length;
        public float TileSize => tileSize;

        public Grid(int width, int length, float tileSize)
        {
            Id = EntityId.New<Grid>();

            this.width = width;
            this.length = length;
            this.tileSize = tileSize;

            this.gridTiles = new GridTile[width, length];
            this.gridPositions = new GridPosition[width * length];
            this.gridTilesById = new Dictionary<EntityId, GridTile>(width * length);

            // The size fields must be set before this loop, because each GridTile constructor
            // calls GetWorldPosition, which reads tileSize.
            int g = 0;
            for (var x = 0; x < width; x++)
            for (var z = 0; z < length; z++)
            {
                var pos = new GridPosition(x, z);
                var tile = new GridTile(EntityId.New<GridTile>(), this, pos);
                this.gridTiles[x, z] = tile;
                this.gridPositions[g++] = pos;
                this.gridTilesById[tile.Id] = tile;
            }
        }

        public override void GetDatablocks(List<Datablock> datablocks)
        {
            // Adds one entry per distinct tile type in use; a map of 30 plains and 5 sea tiles
            // adds two datablocks.
            datablocks.AddRange(GetTiles().Select(t => t.TileType).Distinct());
        }

        /// <summary>
        /// The grid's size comes with SetWorld; its record holds only the id and position.
        /// </summary>
        public override void Serialize(BinaryWriter writer, SerializationContext ctx)
        {
            // Id comes first, then x, y, z. Deserialize reads in the same order under the same
            // flag checks, since the record has no header saying which fields are present.
            if (HasFlags(WF_ID))
                Id.Serialize(writer);
            if (HasFlags(WF_POSITION))
            {
                writer.Write(Position.x);
                writer.Write(Position.y);
                writer.Write(Position.z);
            }
        }

        public override void Deserialize(BinaryReader reader, SerializationContext ctx)
        {
            if (HasFlags(WF_ID))
                Id = EntityId.Deserialize(reader);
            if (HasFlags(WF_POSITION))
                Position = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
        }

        /// <summary>
        /// Hands out the internal array behind a read-only view, so no copy is made per call.
        /// </summary>
        public IReadOnlyList<GridPosition> GetPositions() => gridPositions;

        public GridTile[] GetTiles()
        {
            // Builds a fresh array on each call, in the same x-major order as GetPositions.
            var tiles = new GridTile[width * length];
            int i = 0;
            for (var x = 0; x < width; x++)
            for (var z = 0; z < length; z++) tiles[i++] = gridTiles[x, z];

            return tiles;
        }
        
        public Vector3 GetWorldPosition(int x, int z) => GetWorldPosition(new GridPosition(x, z));

        public Vector3 GetWorldPosition(GridPosition gridPosition)
        {
            // Local offset from the grid's origin with y always 0: x * tileSize, z * tileSize *
            // 0.866, and odd rows pulled half a tile toward -x. With tileSize 2 and cell (3, 1),
            // if that row counts as odd, this gives (6 - 1, 0, 1.732) = (5, 0, 1.732).
            return new Vector3(gridPosition.X, 0, 0) * tileSize
                   + tileSize * TILE_VERTICAL_OFFSET_MULTIPLIER * new Vector3(0, 0, gridPosition.Z)
                   + (gridPosition.IsOddRow()
                       ? 0.5f * tileSize * new Vector3(-1, 0, 0)
                       : Vector3.zero);
        }

        public GridPosition[] GetNeighborPositions(GridPosition gridPosition, bool includeOutOfBounds = false)
        {
            // Order is NW, NE, E, SE, SW, W. With includeOutOfBounds the array always has six
            // entries, some of which may lie outside the grid.
            var neighborPositions = new[]
            {
                gridPosition.NorthWest(),
                gridPosition.NorthEast(),
                gridPosition.East(),
                gridPosition.SouthEast(),
                gridPosition.SouthWest(),
                gridPosition.West()
            };

            return includeOutOfBounds
                ? neighborPositions
                : neighborPositions.Where(IsPositionInBounds).ToArray();
        }

        public GridTile[] GetNeighbors(GridPosition gridPosition, bool includeOutOfBounds = false)
        {
            var neighborPositions = GetNeighborPositions(gridPosition, includeOutOfBounds);
            var neighbors = new List<GridTile>(neighborPositions.Length);

            foreach (var np in neighborPositions)
            {
                // Out-of-bounds positions become null entries here because GetTile returns null
                // for them, so callers must skip nulls.
                var neighborTile = GetTile(np);
                neighbors.Add(neighborTile);
            }

            return neighbors.ToArray();
        }

        /// <summary>
        /// Flood-fills outward from fromPosition, giving each cell the range left when it is
        /// reached, then keeps the cells whose range plus horizon bonus is at least 0. fromPosition
        /// must be inside the grid, since the search map indexes it directly.
        /// </summary>
        public GridTile[] GetVisibleTiles(GridPosition fromPosition, int range)
        {
            var tiles = new List<GridTile>();

            // Search pass
            var map = new VisibilitySearchMap(width, length);
            var openlist = new List<GridPosition>();
            var closedlist = new List<GridPosition>();

            // Standing on a Mountain widens the view by one ring, so range 2 becomes 3.
            if (GetTile(fromPosition)?.TileType.Name == "Mountain")
            {
                range += 1;
            }

            map[fromPosition] = new VisibilitySearchData { range = range, searchFrom = fromPosition };
            openlist.Add(fromPosition);

            while (openlist.Any())
            {
                // Taking the first entry makes the open list first-in first-out, so cells are
                // expanded roughly ring by ring.
                var current = openlist.First();
                var currentTile = GetTile(current);

                openlist.Remove(current);
                closedlist.Add(current);

                // Read when the cell is dequeued. A closed cell can still have its range raised by
                // a later neighbour, but it is not expanded again.
                int? currentRange = map[current].range;
                int? newRange = currentRange - 1;

                // By operator precedence this is (range 0 and Sea) or Void: Void cells always
                // count, while Sea cells count only at exactly range 0. Either one grants each
                // neighbour one extra step of horizon.
                var rangeZero = currentRange == 0 && currentTile.TileType.Name == "Sea" || currentTile.TileType.Name == "Void";
                // Only the start cell has currentRange equal to range, so a Mountain costs one
                // extra step everywhere except where the viewer stands. Reaching a Mountain with 2
                // left gives its neighbours 0 instead of 1.
                var mountain = currentRange != range && currentTile.TileType.Name == "Mountain";

                if (mountain) newRange -= 1;

                foreach (var neighbor in GetNeighborPositions(current))
                {
                    // Replacing the entry with a new struct resets its remoteHorizon to 0, so
                    // bonuses granted before a better range arrived are lost.
                    if (!map[neighbor].range.HasValue || map[neighbor].range < newRange)
                        map[neighbor] = new VisibilitySearchData
                            { range = newRange, searchFrom = current };

                    if (rangeZero) map[neighbor].remoteHorizon += 1;

                    // Cells at range -1 are still dequeued and closed, so a horizon bonus can
                    // reveal them, but they queue no further cells. Range 1 from plains closes the
                    // start at 1, ring 1 at 0 and ring 2 at -1.
                    if (currentRange > -1 && !closedlist.Contains(neighbor) && !openlist.Contains(neighbor)) openlist.Add(neighbor);
                }
            }

            // Visibility Pass
            foreach (var position in closedlist)
            {
                var data = map[position];
                // Keeps cells whose range + remoteHorizon is 0 or more. A ring-2 cell at -1 next
                // to a Sea cell reached at 0 gets horizon 1 and is shown.
                if (data.range + data.remoteHorizon > -1) tiles.Add(GetTile(position));
            }

            return tiles.ToArray();
        }
        
        public GridPosition GetGridPosition(Vector3 worldPosition)
        {
            // The first guess ignores the odd-row shift. The guess and its six neighbours are then
            // compared against their GetWorldPosition centres, which exclude the grid's own
            // Position, and the nearest one wins.
            int x = Mathf.RoundToInt(worldPosition.x / tileSize);
            int z = Mathf.RoundToInt(worldPosition.z / tileSize / TILE_VERTICAL_OFFSET_MULTIPLIER);
            GridPosition estimatedGridPosition = new GridPosition(x, z);
            
            GridPosition[] neighborPositions = new GridPosition[]
            {
                estimatedGridPosition.NorthWest(),
                estimatedGridPosition.NorthEast(),
                estimatedGridPosition.East(),
                estimatedGridPosition.SouthEast(),
                estimatedGridPosition.SouthWest(),
                estimatedGridPosition.West()
            };

            // The guess is checked first, so on equal distance it beats its neighbours, and
            // earlier neighbours beat later ones. The result may lie outside the grid, in which
            // case GetTile returns null.
            GridPosition closestGridPosition = estimatedGridPosition;
            float closestDistance = Vector3.Distance(worldPosition, GetWorldPosition(closestGridPosition));
            
            foreach (var neighborPosition in neighborPositions)
            {
                float distance = Vector3.Distance(worldPosition, GetWorldPosition(neighborPosition));
                if (distance < closestDistance)
                {
                    closestGridPosition = neighborPosition;
                    closestDistance = distance;
                }
            }

            return new GridPosition(closestGridPosition.X, closestGridPosition.Z);
        }

        public GridTile GetTile(Vector3 worldPosition)
        {
            var gridPosition = GetGridPosition(worldPosition);
            return GetTile(gridPosition);
        }

        public GridTile GetTile(GridPosition gridPosition)
        {
            // Returns null rather than throwing for positions outside 0 <= X < width and 0 <= Z <
            // length.
            if (IsPositionInBounds(gridPosition)) return gridTiles[gridPosition.X, gridPosition.Z];
            return null;
        }

        public GridTile GetTile(EntityId gridTileId)
        {
            if (gridTilesById.TryGetValue(gridTileId, out var tile)) return tile;
            return null;
        }
        
        public GridTile UpdateTile(BinaryReader reader, SerializationContext ctx)
        {
            // Needs a seekable stream, because the method peeks at the id and then rewinds so the
            // tile's own Deserialize reads the whole record.
            long initialPosition = reader.BaseStream.Position;
            EntityId id = EntityId.Deserialize(reader);
            
            var tile = GetTile(id);

            // Dynamic tile update: The field environment manager will sometimes set some of the Grid's tiles before they're serialized.
            if (tile == null)
            {
                // An unknown id means the grid position that follows it picks the tile, which then
                // takes the new id. The entry under its earlier id stays in the dictionary, so
                // both ids resolve to this tile. A position outside the grid throws
                // InvalidDataException.
                var gridPosition = GridPosition.Deserialize(reader);
                tile = GetTile(gridPosition) ?? throw new InvalidDataException("Grid tile not found: " + gridPosition + ", " + id);
                
                tile.Id = id;
                gridTilesById[id] = tile;
            }
            
            // After rewinding to the id, the tile's flags must include WFLAG_ID, or its
            // Deserialize would read the id bytes as the next field.
            reader.BaseStream.Position = initialPosition;
            tile.Deserialize(reader, ctx);

            return tile;
        }

        public bool IsPositionInBounds(GridPosition gridPosition) =>
            gridPosition.X > -1 && gridPosition.Z > -1 && gridPosition.X < width && gridPosition.Z < length;

        /// <summary>
        /// Called by GridTile's TileType setter; does nothing when no handler is attached.
        /// </summary>
        public void TriggerGridTileChanged(GridPosition gridPosition) 
            => OnGridObjectChanged?.Invoke(this, new OnGridObjectChangedEventArgs(gridPosition));
        
        /// <summary>
        /// A struct wrapper around an array. The ref indexer lets code update an entry in place, as
        /// in map[neighbor].remoteHorizon += 1.
        /// </summary>
        readonly struct VisibilitySearchMap
        {
            readonly VisibilitySearchData[,] data;
            
            public VisibilitySearchMap(int width, int length) => data = new VisibilitySearchData[width, length];

            public ref VisibilitySearchData this[GridPosition position] => ref data[position.X, position.Z];
        }

        struct VisibilitySearchData
        {
            public GridPosition searchFrom;
            /// <summary>
            /// Null means the cell has not been reached. Reached cells can go negative, and the
            /// visibility pass reads this value together with remoteHorizon.
            /// </summary>
            public int? range;
            public int remoteHorizon;
        }
    }

    public class OnGridObjectChangedEventArgs : System.EventArgs
    {
        public readonly GridPosition GridPosition;

        public OnGridObjectChangedEventArgs(GridPosition gridPosition)
        {
            GridPosition = gridPosition;
        }
    }
}
