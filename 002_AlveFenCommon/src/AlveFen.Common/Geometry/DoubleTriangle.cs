/*
 * A three-point value type that enumerates its corners in order and computes its area from the
 * cross product, scaled from one size unit into another.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace AlveFen.Common.Geometry
{
    /// <summary>
    /// A triangle; Point2 is the vertex between Point1 and Point3. The default value is empty.
    /// </summary>
    public struct DoubleTriangle : IEnumerable<DoublePoint>
    {
        public DoubleTriangle(DoublePoint point1, DoublePoint point2, DoublePoint point3)
        {
            Point1 = point1;
            Point2 = point2;
            Point3 = point3;
        }

        public DoubleTriangle(IEnumerable<DoublePoint> points)
        {
            // At least three points are needed; with fewer, indexing the array throws.
            var three = points.Take(3).ToArray();
            Point1 = three[0];
            Point2 = three[1];
            Point3 = three[2];
        }

        public DoublePoint Point1 { get; private set; }

        public DoublePoint Point2 { get; private set; }

        public DoublePoint Point3 { get; private set; }

        public bool IsEmpty => Point1.IsEmpty && Point2.IsEmpty && Point3.IsEmpty;

        public IEnumerable<DoublePoint> ToPolygon()
        {
            yield return Point1;
            yield return Point2;
            yield return Point3;
        }

        public double GetArea(SizeUnitId sourceUnitId, SizeUnitId destUnitId)
        {
            // The cross product is twice the signed area. Example: (0,0), (4,0), (0,3) gives 4·3 −
            // 0·0 = 12.
            double cross = (Point2.X - Point1.X) * (Point3.Y - Point1.Y) - (Point3.X - Point1.X) * (Point2.Y - Point1.Y);
            double factor = SizeUnit.Convert(sourceUnitId, destUnitId, 1);
            // Abs drops the orientation, and a length factor f scales the area by f², so the
            // example above gives 6 in the same unit.
            return Math.Abs(cross) / 2 * factor * factor;
        }

        public IEnumerator<DoublePoint> GetEnumerator() => ToPolygon().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
