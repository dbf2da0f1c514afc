/*
 * Cube coordinates for a hex grid, with arithmetic, distance, neighbours, rings and filled ranges,
 * plus conversion to and from the GridPosition offsets used by Grid. Coordinates made by
 * FromGridPosition, and sums of them with direction vectors, keep Q + R + S = 0, which Distance
 * relies on. GetRing and GetRange return cube coordinates that map back through ToGridPosition and
 * may lie outside any grid.
 */
using System;
using System.Collections.Generic;

namespace VoidKingdoms.Game
{
    public readonly struct HexCubeCoordinate
    {
        /// <summary>
        /// Six unit steps indexed 0 to 5. GetRing walks them in this order, and indices outside
        /// that range throw.
        /// </summary>
        public static readonly IReadOnlyList<HexCubeCoordinate> DirectionVectors = new HexCubeCoordinate[6]
        {
            new(+1, 0, -1),
            new(+1, -1, 0),
            new(0, -1, +1),
            new(-1, 0, +1),
            new(-1, +1, 0),
            new(0, +1, -1)
        };

        /// <summary>
        /// Distance-2 steps, each the sum of two adjacent direction vectors; (+2, -1, -1) is
        /// direction 0 plus direction 1.
        /// </summary>
        public static readonly IReadOnlyList<HexCubeCoordinate> DiagonalDirectionVectors = new HexCubeCoordinate[6]
        {
            new(+2, -1, -1),
            new(+1, -2, +1),
            new(-1, -1, +2),

            new(-2, +1, +1),
            new(-1, +2, -1),
            new(+1, +1, -2)
        };
        
        public readonly int Q;
        public readonly int R;
        public readonly int S;

        public HexCubeCoordinate(int q, int r, int s)
        {
            Q = q;
            R = r;
            S = s;
        }

        public HexCubeCoordinate Add(HexCubeCoordinate other) => new HexCubeCoordinate(Q + other.Q, R + other.R, S + other.S);
        public HexCubeCoordinate Subtract(HexCubeCoordinate other) => new HexCubeCoordinate(Q - other.Q, R - other.R, S - other.S);
        public HexCubeCoordinate Scale(int factor) => new HexCubeCoordinate(Q * factor, R * factor, S * factor);
        /// <summary>
        /// The largest component difference; from (0, 0, 0) to (2, -1, -1) this is 2.
        /// </summary>
        public int Distance(HexCubeCoordinate other) => Math.Max(Math.Max(Math.Abs(Q - other.Q), Math.Abs(R - other.R)), Math.Abs(S - other.S));

        public HexCubeCoordinate GetNeighbor(int direction) => Add(GetDirection(direction));
        public HexCubeCoordinate GetDiagonalNeighbor(int direction) => Add(GetDiagonalDirection(direction));

        public HexCubeCoordinate[] GetRing(int radius)
        {
            var results = new List<HexCubeCoordinate>();

            if (radius == 0) {
                results.Add(this);
                return results.ToArray();
            }

            // A negative radius acts as its absolute value.
            if (radius < 0) radius = Math.Abs(radius);

            // Starts radius steps along direction 4, then walks radius steps in each of the six
            // directions, giving 6 * radius cells. Radius 1 from the origin starts at (-1, 1, 0),
            // then moves to (0, 1, -1), and continues around.
            var direction = GetDirection(4);
            var coordinate = Add(direction.Scale(radius));
            
            for (int i = 0; i < 6; i++)
            {
                for (int j = 0; j < radius; j++)
                {
                    results.Add(coordinate);
                    coordinate = coordinate.GetNeighbor(i);
                }
            }

            return results.ToArray();
        }

        public HexCubeCoordinate[] GetRange(int range)
        {
            var results = new List<HexCubeCoordinate>();
            
            // Gives every cell within distance range, this one included: 3 * range * (range + 1) +
            // 1 cells, which is 7 for range 1. A negative range gives none.
            for (int q = -range; q <= range; q++)
            {
                var (r1, r2) = (Math.Max(-range, -q - range), Math.Min(range, -q + range));

                for (int r = r1; r <= r2; r++)
                {
                    int s = -q - r;
                    results.Add(Add(new HexCubeCoordinate(q, r, s)));
                }
            }

            return results.ToArray();
        }
        
        public GridPosition ToGridPosition()
        {
            // R + (R & 1) is always even, so the division is exact for negative rows too. Grid (3,
            // 1) maps to cube (2, 1, -3) and back again.
            int x = Q + (R + (R & 1)) / 2;
            int z = R;

            return new GridPosition(x, z);
        }

        public static HexCubeCoordinate FromGridPosition(GridPosition position)
        {
            var q = position.X - (position.Z + (position.Z & 1)) / 2;
            var r = position.Z;
            var s = -q - r;

            return new HexCubeCoordinate(q, r, s);
        }

        public static HexCubeCoordinate GetDirection(int direction) => DirectionVectors[direction];
        public static HexCubeCoordinate GetDiagonalDirection(int direction) => DiagonalDirectionVectors[direction];
    }
}
