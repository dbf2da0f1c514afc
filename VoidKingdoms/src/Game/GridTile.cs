/*
 * Represents one hex cell of a Grid: its id, fixed grid position, terrain type, environment
 * values, ghost state and write flags. Its world position is the grid's current Position plus an
 * offset computed once at construction. WriteFlags choose which of id, position and type name go
 * into a record. Serialize and Deserialize use the same order and must run under matching flags,
 * because the record carries no marker of which fields are present. Changing the type notifies the
 * grid, which raises OnGridObjectChanged.
 */
using System;
using System.IO;
using System.Collections.Generic;
using MagnaliumEngine;
using MagnaliumEngine.Data;

namespace VoidKingdoms.Game
{
    public class GridTile : IWorldObject, IGhostObject, ISerializable, IReferenceDatablocks
    {
        /// <summary>
        /// Bit values for WriteFlags; HasFlags requires every bit of its argument to be set.
        /// </summary>
        public const uint WFLAG_ID = 1u << 0;
        public const uint WFLAG_POSITION = 1u << 1;
        public const uint WFLAG_TYPE = 1u << 2;
        
        public const uint AllFlags = 0xFFFFFFFF;
        public const uint NoFlags = 0;
        
        public event Action GhostStatusChanged;
        
        private bool ghosted = false;
        private EntityId id;
        private GridTileType tileType;

        private readonly Grid grid;
        private readonly Vector3 offsetPosition;
        private readonly GridPosition gridPosition;
        private readonly TileEnvironment environment;

        /// <summary>
        /// A new tile is undiscovered and fully dirty, so its first record carries every field.
        /// </summary>
        public GridTile(EntityId id, Grid grid, GridPosition gridPosition)
        {
            this.id = id;
            this.grid = grid;
            this.gridPosition = gridPosition;
            // Needs the grid's tileSize to be set already. The offset stays fixed, while Position
            // follows any later moves of the grid.
            offsetPosition = grid.GetWorldPosition(gridPosition);
            environment = new TileEnvironment();
            tileType = GridTileType.Undiscovered;
            WriteFlags = AllFlags;
        }

        public EntityId Id
        {
            get => id;
            set => id = value;
        }

        public string Name => tileType.SingularName;
        public Vector3 Position => grid.Position + offsetPosition;
        public World World => grid.World;
        public Grid Grid => grid;
        public GridTile Tile => this;

        public GridTileType TileType
        {
            get => tileType;
            set
            {
                // Types are compared by Name, so assigning another instance with the same name
                // keeps the old one and raises no event. A null value throws here.
                if (tileType.Name == value.Name) return;

                tileType = value;
                grid.TriggerGridTileChanged(gridPosition);
            }
        }

        public GridPosition GridPosition => gridPosition;
        public TileEnvironment Environment => environment;

        public bool Ghosted
        {
            get => ghosted;
            set
            {
                // Raises GhostStatusChanged on every assignment, even when the value is unchanged.
                ghosted = value;
                GhostStatusChanged?.Invoke();
            }
        }

        public uint WriteFlags { get; set; }
        
        public void GetDatablocks(List<Datablock> datablocks) => datablocks.Add(tileType);
        
        public bool HasFlags(uint flags) => ((WriteFlags & flags) == flags);
        public void RaiseFlags(uint flags) => WriteFlags |= flags;
        public void LowerFlags(uint flags) => WriteFlags &= ~flags;
        /// <summary>
        /// ResetFlags turns every bit on. ClearFlags turns them all off, which makes Serialize
        /// write nothing.
        /// </summary>
        public void ResetFlags() => WriteFlags = AllFlags;
        public void ClearFlags() => WriteFlags = NoFlags;

        public GridTile[] GetNeighbors(bool includeOutOfBounds = false) 
            => grid.GetNeighbors(gridPosition, includeOutOfBounds);
        
        public void Serialize(BinaryWriter writer, SerializationContext ctx)
        {
            if (HasFlags(WFLAG_ID)) Id.Serialize(writer);
            if (HasFlags(WFLAG_POSITION)) GridPosition.Serialize(writer);
            if (HasFlags(WFLAG_TYPE)) writer.Write(TileType.Name);
        }

        public void Deserialize(BinaryReader reader, SerializationContext ctx)
        {
            if (HasFlags(WFLAG_ID)) Id = EntityId.Deserialize(reader);
            // The position is read only to keep the stream aligned; the tile keeps the position it
            // was built with.
            if (HasFlags(WFLAG_POSITION)) GridPosition.Deserialize(reader);

            if (HasFlags(WFLAG_TYPE)) {
                var tileTypeName = reader.ReadString();
                // Looks the type up by name in the context's datablock collection; an unknown name
                // throws InvalidDataException.
                var tileType = ctx.DatablockCollection.Fetch<GridTileType>(tileTypeName)
                               ?? throw new InvalidDataException("Unknown tile type: " + tileTypeName);

                // Goes through the setter, so the grid is notified only when the name differs.
                TileType = tileType;
            }
        }
        

        public void GetInteractionOptions(List<UnitInteractionOption> options)
        {

        }
    }


}
