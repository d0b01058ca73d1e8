/*
 * Holds the difference between two points and compares it with another difference, allowing the
 * tolerance on each axis separately.
 */
using System;

namespace AlveFen.Common.Geometry
{
    /// <summary>
    /// The displacement from one point to another.
    /// </summary>
    public struct DoubleVector
    {
        public DoubleVector(DoublePoint from, DoublePoint to)
        {
            X = to.X - from.X;
            Y = to.Y - from.Y;
        }

        public double X { get; private set; }

        public double Y { get; private set; }

        public bool Compare(DoubleVector other, double tolerance)
        {
            return Math.Abs(X - other.X) <= tolerance && Math.Abs(Y - other.Y) <= tolerance;
        }
    }
}
