/*
 * Compares polygons as point sequences. Option flags control rounding of coordinates, whether
 * orientation and starting vertex are ignored, and whether points are compared as origin vectors.
 * Equals and GetHashCode let it serve hashed collections of polygons.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace AlveFen.Common.Geometry
{
    public class PolygonEqualityComparer : IEqualityComparer<IEnumerable<DoublePoint>>
    {
        private readonly bool relatively;
        private readonly bool forceClockwise;
        private readonly bool forceSequence;

        private readonly bool round;
        private readonly int roundFactor;

        /// <summary>
        /// Each flag is read by masking: for example, Round | ForceSequence enables only rounding
        /// and positional matching. roundFactor is used as the decimal count only when Round is
        /// set.
        /// </summary>
        public PolygonEqualityComparer(PolygonEqualityComparerOption options = PolygonEqualityComparerOption.None, int roundFactor = 0)
        {
            this.relatively = (options & PolygonEqualityComparerOption.Relatively) > 0;
            this.forceClockwise = (options & PolygonEqualityComparerOption.ForceClockwise) > 0;
            this.forceSequence = (options & PolygonEqualityComparerOption.ForceSequence) > 0;
            this.round = (options & PolygonEqualityComparerOption.Round) > 0;
            this.roundFactor = roundFactor;
        }

        public bool Compare(IEnumerable<DoublePoint> left, IEnumerable<DoublePoint> right, double tolerance = 0.0)
        {
            var leftList = PreparePolygon(left).ToList();
            var rightList = PreparePolygon(right).ToList();

            if (leftList.Count != rightList.Count)
                return false;

            if (leftList.Count == 0)
                return true;

            // Unless ForceClockwise is set, a right polygon with the opposite orientation is
            // reversed so both run the same way.
            if (!forceClockwise &&
                leftList.IsClockwise() != rightList.IsClockwise())
                rightList.Reverse();

            int i = 0, j = 0;

            // Without ForceSequence, the walk starts at the right point matching the first left
            // point and wraps around. Example: left A,B,C and right B,C,A give j = 2, then compare
            // A–A, B–B, C–C. With ForceSequence, j stays 0.
            if (!forceSequence)
                j = rightList.IndexOfPoint(leftList[i], tolerance);
            if (j < 0)
                return false;

            while (i < leftList.Count)
            {
                if (relatively)
                {
                    // Relatively compares the points as vectors from the origin, using
                    // DoubleVector.Compare.
                    if (!new DoubleVector(new DoublePoint(0, 0), leftList[i])
                        .Compare(new DoubleVector(new DoublePoint(0, 0), rightList[j]), tolerance))
                        return false;
                }
                else
                {
                    if (!leftList[i].Compare(rightList[j], tolerance))
                        return false;
                }

                i++;
                j++;

                if (j >= rightList.Count)
                    j = 0;
            }

            return true;
        }

        public bool Equals(IEnumerable<DoublePoint> x, IEnumerable<DoublePoint> y) =>
            Compare(x, y);


        /// <summary>
        /// XOR of point hashes is independent of order and starting point, so rotated or reversed
        /// sequences hash alike. The zero check changes nothing because XOR with 0 keeps the value.
        /// </summary>
        public int GetHashCode(IEnumerable<DoublePoint> obj)
        {
            int hash = 0;

            foreach (var point in PreparePolygon(obj))
            {
                if (hash == 0)
                    hash = point.GetHashCode();
                else
                    hash ^= point.GetHashCode();
            }

            return hash;
        }

        IEnumerable<DoublePoint> PreparePolygon(IEnumerable<DoublePoint> polygon)
        {
            if (round)
                return polygon.Select(p => new DoublePoint(
                    Math.Round(p.X, roundFactor), Math.Round(p.Y, roundFactor)
                ));

            return polygon;
        }
    }
}
