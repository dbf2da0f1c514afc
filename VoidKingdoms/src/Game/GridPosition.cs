/*
 * Addresses a cell on a hex grid by column X and row Z, where even rows sit half a cell east of
 * odd rows. The neighbour methods step one cell using that row parity. DistanceTo counts hex steps
 * through cube coordinates. Equality, hashing and binary serialization all use just the two
 * coordinates.
 */
using MagnaliumEngine;
using System;
using System.IO;

namespace VoidKingdoms.Game
{
    public readonly struct GridPosition : IEquatable<GridPosition>
    {
        public readonly int X;
        public readonly int Z;

        public GridPosition(int x, int z)
        {
            X = x;
            Z = z;
        }

        public bool IsOddRow()
        {
            return Z % 2 == 1;
        }

        public GridPosition East()
        {
            return new(X + 1, Z);
        }

        public GridPosition West()
        {
            return new(X - 1, Z);
        }

        public GridPosition NorthEast()
        {
            // Diagonal steps depend on row parity: from (0,0) north-east is (1,-1), but from odd
            // row (0,1) it is (0,0).
            return new(X + (IsOddRow() ? 0 : 1), Z - 1);
        }

        public GridPosition NorthWest()
        {
            return new(X - (IsOddRow() ? 1 : 0), Z - 1);
        }

        public GridPosition SouthEast()
        {
            return new(X + (IsOddRow() ? 0 : 1), Z + 1);
        }

        public GridPosition SouthWest()
        {
            return new(X - (IsOddRow() ? 1 : 0), Z + 1);
        }

        /// <summary>
        /// Rows are converted to cube coordinates as HexCubeCoordinate.FromGridPosition does. Worked
        /// example: (0,0) to (1,2) gives dH = |0 - 0| + |0 - (-2)| = 2 and dV = 2, so the result is
        /// (2 + 2) / 2 = 2.
        /// </summary>
        public int DistanceTo(GridPosition other)
        {
            // Z + (Z & 1) is always even, so the halving is exact, also for negative rows.
            int a1 = X - (Z + (Z & 1)) / 2, b1 = other.X - (other.Z + (other.Z & 1)) / 2;
            // This is the third cube axis, chosen so the three axes of each cell sum to zero.
            int a2 = -a1 - Z, b2 = -b1 - other.Z;

            int dH = Math.Abs(a1 - b1) + Math.Abs(a2 - b2);
            int dV = Math.Abs(Z - other.Z);

            // The three axis differences together count each hex step twice.
            return (dH + dV) / 2;
        }

        public override bool Equals(object? obj)
        {
            return obj is GridPosition position && Equals(position);
        }

        public bool Equals(GridPosition position)
        {
            return position.X == X && position.Z == Z;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(X, Z);
        }

        public static bool operator ==(GridPosition a, GridPosition b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(GridPosition a, GridPosition b)
        {
            return !a.Equals(b);
        }

        public override string ToString()
        {
            return string.Format("[ X: {0}, Z: {1} ]", X, Z);
        }

        public void Serialize(BinaryWriter writer)
        {
            // X is written before Z, and Deserialize reads them back in that order.
            writer.Write(X);
            writer.Write(Z);
        }

        public static GridPosition Deserialize(BinaryReader reader)
        {
            // Arguments are evaluated left to right, so the first integer read becomes X.
            return new(reader.ReadInt32(), reader.ReadInt32());
        }
    }
}
