/*
 * A plane point as a value type with a set flag, so an empty point differs from the origin (0,0)
 * in equality, hashing, comparison, rounding and text. Helpers and operators return new points and
 * leave the original unchanged.
 */
using System;
using System.Globalization;
using AlveFen.FFrx.Common.Attributes;

namespace AlveFen.Common.Geometry
{
    /// <summary>
    /// A point of the plane. The default value is "empty" (no point), while (0,0) is a real point.
    /// </summary>
    public struct DoublePoint : IEquatable<DoublePoint>
    {
        private double x;
        private double y;
        /// <summary>
        /// This is false only in the default value. The constructor and either setter set it, so
        /// setting X alone on an empty point yields a real point with Y = 0.
        /// </summary>
        private bool isSet;

        public DoublePoint(double x, double y)
        {
            this.x = x;
            this.y = y;
            isSet = true;
        }

        [Column]
        public double X
        {
            get { return x; }
            set { x = value; isSet = true; }
        }

        [Column]
        public double Y
        {
            get { return y; }
            set { y = value; isSet = true; }
        }

        public bool IsEmpty => !isSet;

        public bool Compare(DoublePoint other, double tolerance)
        {
            // Two empty points match, and an empty point never matches a set one; the tolerance
            // applies only when both are set.
            if (IsEmpty || other.IsEmpty)
                return IsEmpty == other.IsEmpty;
            return Math.Abs(X - other.X) <= tolerance && Math.Abs(Y - other.Y) <= tolerance;
        }

        public DoublePoint Round(int decimals)
        {
            // An empty point stays empty. Example: (1.234, 5.678) with 2 decimals gives (1.23,
            // 5.68).
            return IsEmpty ? this : new DoublePoint(Math.Round(X, decimals), Math.Round(Y, decimals));
        }

        /// <summary>
        /// Rotates the point around the center by the angle in radians.
        /// </summary>
        public DoublePoint Rotate(DoublePoint center, double angle)
        {
            double dx = X - center.X, dy = Y - center.Y;
            double cos = Math.Cos(angle), sin = Math.Sin(angle);
            // Example: (1,0) rotated around (0,0) by π/2 gives (0,1), up to the rounding error of
            // the cosine.
            return new DoublePoint(center.X + dx * cos - dy * sin, center.Y + dx * sin + dy * cos);
        }

        /// <summary>
        /// Moves the point to the nearest point of a raster of the given size.
        /// </summary>
        public DoublePoint ApplyRaster(double raster)
        {
            if (IsEmpty || raster <= 0)
                return this;
            // Example: raster 10 maps (14, 26) to (10, 30). Math.Round rounds halves to even, so
            // 25 goes to 20, not 30.
            return new DoublePoint(Math.Round(X / raster) * raster, Math.Round(Y / raster) * raster);
        }

        public bool Equals(DoublePoint other)
        {
            // Comparison is exact on the doubles; use Compare for a tolerance.
            return isSet == other.isSet && x.Equals(other.x) && y.Equals(other.y);
        }

        public override bool Equals(object obj)
        {
            return obj is DoublePoint other && Equals(other);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(isSet, x, y);
        }

        public override string ToString()
        {
            return IsEmpty ? "Empty" : string.Format(CultureInfo.InvariantCulture, "{0}; {1}", X, Y);
        }

        public static bool operator ==(DoublePoint left, DoublePoint right) => left.Equals(right);

        public static bool operator !=(DoublePoint left, DoublePoint right) => !left.Equals(right);

        /// <summary>
        /// An empty operand counts as (0,0), and the result is always a set point.
        /// </summary>
        public static DoublePoint operator +(DoublePoint left, DoublePoint right) => new DoublePoint(left.X + right.X, left.Y + right.Y);

        public static DoublePoint operator -(DoublePoint left, DoublePoint right) => new DoublePoint(left.X - right.X, left.Y - right.Y);
    }
}
