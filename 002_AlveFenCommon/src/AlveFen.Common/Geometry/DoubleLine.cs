using System;
using System.Collections.Generic;
using System.Linq;

namespace AlveFen.Common.Geometry
{
    /// <summary>
    /// A line segment from Point1 to Point2.
    /// </summary>
    public struct DoubleLine : IEquatable<DoubleLine>
    {
        private const double Epsilon = 1e-12;

        public DoubleLine(DoublePoint point1, DoublePoint point2)
        {
            Point1 = point1;
            Point2 = point2;
        }

        public DoubleLine(double x1, double y1, double x2, double y2)
            : this(new DoublePoint(x1, y1), new DoublePoint(x2, y2))
        { }

        public DoublePoint Point1 { get; set; }

        public DoublePoint Point2 { get; set; }

        public DoublePoint Centroid => new DoublePoint((Point1.X + Point2.X) / 2, (Point1.Y + Point2.Y) / 2);

        public double Length => Math.Sqrt(DX * DX + DY * DY);

        /// <summary>
        /// The direction of the line in radians.
        /// </summary>
        public double Angle => Math.Atan2(DY, DX);

        /// <summary>
        /// The normal of unit length; it points outwards of a clockwise polygon.
        /// </summary>
        public DoublePoint UnitNormal
        {
            get
            {
                var length = Length;
                return length == 0 ? new DoublePoint(0, 0) : new DoublePoint(DY / length, -DX / length);
            }
        }

        private double DX => Point2.X - Point1.X;

        private double DY => Point2.Y - Point1.Y;

        /// <summary>
        /// The edges of the closed polygon; the closing edge from the last to the first point comes first.
        /// </summary>
        public static IEnumerable<DoubleLine> GetLines(IEnumerable<DoublePoint> polygon)
        {
            var points = polygon.ToList();
            if (points.Count == 0)
                yield break;
            var previous = points[points.Count - 1];
            foreach (var point in points)
            {
                yield return new DoubleLine(previous, point);
                previous = point;
            }
        }

        public DoublePoint IntersectLine(DoubleLine other)
        {
            return IntersectLine(other, false, false, false);
        }

        public DoublePoint IntersectLine(DoublePoint point1, DoublePoint point2)
        {
            return IntersectLine(new DoubleLine(point1, point2));
        }

        /// <summary>
        /// The crossing point of both lines, empty when there is none.
        /// </summary>
        /// <param name="infinite">this line is taken as an infinite line</param>
        /// <param name="otherInfinite">the other line is taken as an infinite line</param>
        /// <param name="excludeEnds">a crossing at an end point of a segment does not count</param>
        public DoublePoint IntersectLine(DoubleLine other, bool infinite, bool otherInfinite, bool excludeEnds)
        {
            double d = DX * other.DY - DY * other.DX;
            if (Math.Abs(d) < Epsilon)
                return new DoublePoint();
            double ex = other.Point1.X - Point1.X, ey = other.Point1.Y - Point1.Y;
            double t = (ex * other.DY - ey * other.DX) / d;
            double u = (ex * DY - ey * DX) / d;
            if ((!infinite && !IsOnSegment(t, excludeEnds)) || (!otherInfinite && !IsOnSegment(u, excludeEnds)))
                return new DoublePoint();
            return new DoublePoint(Point1.X + t * DX, Point1.Y + t * DY);
        }

        /// <summary>
        /// Whether the point lies on the line, compared with the given number of decimals.
        /// </summary>
        public bool IntersectPoint(DoublePoint point, bool infinite, int precision)
        {
            var length = Length;
            if (length == 0)
                return point.Round(precision) == Point1.Round(precision);
            double ex = point.X - Point1.X, ey = point.Y - Point1.Y;
            if (Math.Round((ex * DY - ey * DX) / length, precision) != 0)
                return false;
            double along = Math.Round((ex * DX + ey * DY) / length, precision);
            return infinite || (along >= 0 && along <= Math.Round(length, precision));
        }

        private static bool IsOnSegment(double t, bool excludeEnds)
        {
            return excludeEnds ? t > Epsilon && t < 1 - Epsilon : t >= -Epsilon && t <= 1 + Epsilon;
        }

        public bool Equals(DoubleLine other) => Point1 == other.Point1 && Point2 == other.Point2;

        public override bool Equals(object obj) => obj is DoubleLine other && Equals(other);

        public override int GetHashCode() => HashCode.Combine(Point1, Point2);

        public static bool operator ==(DoubleLine left, DoubleLine right) => left.Equals(right);

        public static bool operator !=(DoubleLine left, DoubleLine right) => !left.Equals(right);
    }
}
