using System;

namespace TacticsFootball.Core
{
    /// <summary>
    /// A cell of the board. Off-board cells such as (-1,-1) are allowed; the board config
    /// tells whether a cell is inside. The default value (0,0) doubles as "no cell".
    /// </summary>
    public readonly struct GridCoord : IEquatable<GridCoord>
    {
        public GridCoord(int x, int y)
        {
            X = x;
            Y = y;
        }

        public int X { get; }
        public int Y { get; }

        /// <summary>Steps a king needs on a chess board: max(|dx|, |dy|).</summary>
        public int ChebyshevDistanceTo(GridCoord other)
        {
            return Math.Max(Math.Abs(X - other.X), Math.Abs(Y - other.Y));
        }

        public bool Equals(GridCoord other)
        {
            return X == other.X && Y == other.Y;
        }

        public override bool Equals(object obj)
        {
            return obj is GridCoord other && Equals(other);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return (X * 397) ^ Y;
            }
        }

        public static bool operator ==(GridCoord left, GridCoord right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(GridCoord left, GridCoord right)
        {
            return !left.Equals(right);
        }

        public override string ToString()
        {
            return $"({X},{Y})";
        }
    }
}
