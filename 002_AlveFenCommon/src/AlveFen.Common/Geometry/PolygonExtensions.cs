using AlveFen.Common.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace AlveFen.Common.Geometry
{
    public static class PolygonExtensions
    {
        #region Comparison, Inclusion
        public static bool EqualsX(this IEnumerable<DoublePoint> source, IEnumerable<DoublePoint> polygon, PolygonEqualityComparerOption options = PolygonEqualityComparerOption.None, int roundFactor = 0)
        {
            PolygonEqualityComparer pec = new PolygonEqualityComparer(options, roundFactor);
            return pec.Equals(source, polygon);
        }
        /// <summary>
        /// Returns whether the polygon is in the same plane as both original and stretched versions of the polygon.
        /// </summary>
        /// <param name="source">source polygon</param>
        /// <param name="polygon">tested polygon</param>
        /// <param name="tolerance">tolerance of search</param>
        /// <returns>true or false</returns>
        /// <param name="options">Custom equality check parameters</param>
        /// <param name="roundFactor">Rounding decimal places (0 to 15) used with the Round option; 0 rounds to whole numbers.</param>
        public static bool CompareX(this IEnumerable<DoublePoint> source, IEnumerable<DoublePoint> polygon, double tolerance = 0, PolygonEqualityComparerOption options = PolygonEqualityComparerOption.None, int roundFactor = 0)
        {
            PolygonEqualityComparer pec = new PolygonEqualityComparer(options, roundFactor);
            return pec.Compare(source, polygon, tolerance);
        }
        /// <summary>
        /// Returns whether the polygon is in the same plane as both original and stretched versions of the polygon.
        /// </summary>
        /// <param name="source">Array of source polygons</param>
        /// <param name="polygon">tested polygon</param>
        /// <param name="tolerance">Tolerance of search</param>
        /// <param name="options">Custom equality check parameters</param>
        /// <param name="roundFactor">Rounding decimal places (0 to 15) used with the Round option; 0 rounds to whole numbers.</param>
        /// <returns>true or false</returns>
        public static bool ContainsX(this IEnumerable<IEnumerable<DoublePoint>> source, IEnumerable<DoublePoint> polygon, double tolerance = 0, PolygonEqualityComparerOption options = PolygonEqualityComparerOption.None, int roundFactor = 0)
        {
            PolygonEqualityComparer pec = new PolygonEqualityComparer(options, roundFactor);
            foreach (IEnumerable<DoublePoint> p in source)
                if (pec.Compare(polygon, p, tolerance))
                    return true;
            return false;
        }
        /// <summary>
        /// Returns array of polygons that are the exception from the sender. Matches by points.
        /// </summary>
        /// <param name="source">Source polygon</param>
        /// <param name="polygons">Search array of polygons</param>
        /// <param name="tolerance">Search tolerance</param>
        /// <returns>Array of polygons that are different from source</returns>
        public static IEnumerable<IEnumerable<DoublePoint>> ExceptX(this IEnumerable<IEnumerable<DoublePoint>> source, IEnumerable<IEnumerable<DoublePoint>> polygons, double tolerance = 0, PolygonEqualityComparerOption options = PolygonEqualityComparerOption.None, int roundFactor = 0)
        {
            // This is lazy, and every source polygon is compared against all of polygons, so the
            // cost is the product of the two counts.
            return source.Where(p => !polygons.ContainsX(p, tolerance, options, roundFactor));
        }
        #endregion


        #region Attributes

        /// <summary>
        /// Gets the index of a specified point in a polygon. -1 if point is not in the polygon.
        /// </summary>
        /// <returns>Index</returns>
        public static int IndexOfPoint(this IEnumerable<DoublePoint> source, DoublePoint point, double tolerance = 0)
        {
            int count = 0;
            foreach (DoublePoint operPoint in source)
            {
                // The first point within tolerance wins.
                if (operPoint.Compare(point, tolerance))
                    return count;
                count++;
            }
            return -1;
        }
        /// <summary>
        /// Returns a string representing a polygon in x and y coordinates, divided by a "\r\n".
        /// </summary>
        /// <returns>string</returns>
        public static string ToStringX(this IEnumerable<DoublePoint> source)
        {
            string res = "";
            foreach (DoublePoint point in source)
                res += (string.IsNullOrEmpty(res) ? "" : "\r\n") + point.ToString();
            return res;
        }
        /// <summary>
        /// Converts each polygon in the sender to a string representation.
        /// </summary>
        /// <returns>string</returns>
        public static string ToStringX(this IEnumerable<IEnumerable<DoublePoint>> source)
        {
            string res = "";
            foreach (IEnumerable<DoublePoint> polygon in source)
                res += (string.IsNullOrEmpty(res) ? "" : "\r\n\r\n") + polygon.ToStringX();
            return res;
        }
        /// <summary>
        /// Returns the left x coordinate of the rectangle bounding the polygon.
        /// </summary>
        /// <returns>Left</returns>
        public static double GetLeft(this IEnumerable<DoublePoint> source)
        {
            // Empty input returns double.MaxValue, which GetBounds guards against. Top is the
            // smallest Y, so Y grows downward.
            double res = double.MaxValue;
            foreach (DoublePoint point in source)
                if (point.X < res)
                    res = point.X;
            return res;
        }
        /// <summary>
        /// Returns the x-coordinate of the right rectangle that limits the polygon.
        /// </summary>
        /// <returns>Right</returns>
        public static double GetRight(this IEnumerable<DoublePoint> source)
        {
            // Empty input returns double.MinValue.
            double res = double.MinValue;
            foreach (DoublePoint point in source)
                if (point.X > res)
                    res = point.X;
            return res;
        }
        /// <summary>
        /// Returns the y-coordinate of the top rectangle that limits the polygon.
        /// </summary>
        /// <returns>Top</returns>
        public static double GetTop(this IEnumerable<DoublePoint> source)
        {
            double res = double.MaxValue;
            foreach (DoublePoint point in source)
                if (point.Y < res)
                    res = point.Y;
            return res;
        }
        /// <summary>
        /// Returns the y-coordinate of the bottom rectangle that limits the polygon.
        /// </summary>
        /// <returns>Bottom</returns>
        public static double GetBottom(this IEnumerable<DoublePoint> source)
        {
            double res = double.MinValue;
            foreach (DoublePoint point in source)
                if (point.Y > res)
                    res = point.Y;
            return res;
        }
        /// <summary>
        /// Returns a rectangle surrounding the polygon.
        /// </summary>
        /// <returns>rectangle</returns>
        public static DoubleRect GetBounds(this IEnumerable<DoublePoint> source)
        {
            if (source.IsEmpty())
                return new DoubleRect();

            return new DoubleRect(source.GetLeft(), source.GetTop(), source.GetRight(), source.GetBottom());
        }
        /// <summary>
        /// Returns a rectangle surrounding of all polygons.
        /// </summary>
        /// <returns>rectangle</returns>
        public static DoubleRect GetBounds(this IEnumerable<IEnumerable<DoublePoint>> polygons)
        {
            var res = new DoubleRect();
            if (polygons.IsEmpty())
                return new DoubleRect(0, 0, 0, 0);

            // The first polygon's bounds seed the result, so the empty-input sentinels never enter
            // the union. Source is enumerated more than once.
            res = polygons.First().GetBounds();
            foreach (IEnumerable<DoublePoint> polygon in polygons.Skip(1))
            {
                res = res.Expand(polygon.GetBounds());
            }
            return res;
        }
        /// <summary>
        /// Returns the center of the polygon.
        /// </summary>
        /// <returns>Point</returns>
        public static DoublePoint GetCentroid(this IEnumerable<DoublePoint> source)
        {
            List<DoublePoint> polygon = source.ToList();
            int n = polygon.Count;
            // sum accumulates twice the signed area through the shoelace terms, so X / (3 * sum)
            // is the usual sum / (6 * area) centroid. The sign convention cancels between
            // numerator and denominator.
            double cent = 0, sum = 0, X = 0, Y = 0;
            // j starts at the last vertex so the closing edge is included. Example:
            // (0,0),(1,0),(1,1),(0,1) gives sum 2, X 3 and Y 3, so the centroid is (0.5, 0.5).
            int j = n - 1;
            for (int i = 0; i < n; i++)
            {
                cent = (polygon[j].X * polygon[i].Y) - (polygon[i].X * polygon[j].Y);
                sum += cent;
                X += (polygon[j].X + polygon[i].X) * cent;
                Y += (polygon[j].Y + polygon[i].Y) * cent;
                j = i;
            }
            // Zero area (empty, one or two points, or all collinear) returns the default point
            // instead of dividing by zero.
            if (sum != 0)
                return new DoublePoint(X / (3 * sum), Y / (3 * sum));
            else
                return new DoublePoint();
        }
        /// <summary>
        /// Move the polygon by centre to a new position.
        /// </summary>
        public static IEnumerable<DoublePoint> SetCentroid(this IEnumerable<DoublePoint> source, DoublePoint centroid)
        {
            // The offset is computed once, but the returned sequence is lazy and re-enumerates
            // source each time it is read.
            var cent = source.GetCentroid();
            var delta = centroid - cent;
            return source.Select(p => p + delta);
        }
        /// <summary>
        /// Returns the doubled directional area of an unclosed polygon.
        /// </summary>
        public static double GetDirectionArea(this IEnumerable<DoublePoint> source)
        {
            // This is a trapezoid sum over every edge, including the closing one. Example:
            // (0,0),(1,0),(1,1),(0,1) gives -1. With Y growing downward, as GetTop assumes, that
            // order is clockwise on screen and the result is negative.
            double res = 0;
            foreach (var line in source.GetLines())
                res += (line.Point2.X - line.Point1.X) * (line.Point2.Y + line.Point1.Y) / 2;
            return res;
        }
        /// <summary>
        /// Returns the point of the polygon located at the delta distance from the current one.
        /// The point must be in the polygon.
        /// The delta and the index of the points are assumed to be cyclical.
        /// </summary>
        public static DoublePoint GetDeltaPoint(this IEnumerable<DoublePoint> source, DoublePoint point, int delta)
        {
            var src = source.ToList();
            int count = src.Count();
            // IndexOf uses exact equality and takes the first match. A point that is not present
            // gives the default point.
            int index = src.IndexOf(point);
            if (index < 0)
                return new DoublePoint();

            index += delta;
            // These loops wrap any delta, even one larger than count. Example: count 5, index 4
            // and delta 7 give 11, then 6, then 1.
            while (index < 0)
                index = count + index;
            while (index >= count)
                index -= count;

            return src[index];
        }
        /// <summary>
        /// Returns the point preceding the point in the polygon.
        /// The point must be in the polygon.
        /// The delta and the index of the points are assumed to be cyclical.
        /// </summary>
        public static DoublePoint GetPreviousPoint(this IEnumerable<DoublePoint> source, DoublePoint point)
        {
            return source.GetDeltaPoint(point, -1);
        }
        /// <summary>
        /// Returns the point following the point in the polygon.
        /// The point must be in the polygon.
        /// The delta and the index of the points are assumed to be cyclical.
        /// </summary>
        public static DoublePoint GetNextPoint(this IEnumerable<DoublePoint> source, DoublePoint point)
        {
            return source.GetDeltaPoint(point, 1);
        }
        /// <summary>
        /// Returns the vertex type.
        /// </summary>
        public static VertexType GetVertexType(this DoubleTriangle vertex, bool isclockwise)
        {
            // Rounding to 12 decimals makes nearly collinear triples Linear. Unknown is reached
            // only when the area is NaN.
            var area = Math.Round(PolygonExtensions.GetDirectionArea(vertex.ToPolygon()), 12);
            if (area == 0)
                return VertexType.Linear;
            else if (isclockwise ? (area < 0) : (area > 0))
                return VertexType.Convex;
            else if (isclockwise ? (area > 0) : (area < 0))
                return VertexType.Concave;
            else
                return VertexType.Unknown;
        }
        /// <summary>
        /// Returns the vertex type.
        /// </summary>
        public static VertexType GetVertexType(this DoublePoint point, DoublePoint previousPoint, DoublePoint nextPoint, bool isclockwise)
        {
            return new DoubleTriangle(previousPoint, point, nextPoint).GetVertexType(isclockwise);
        }
        /// <summary>
        /// Returns the type of vertex at the point of the polygon.
        /// The point must be in the polygon.
        /// </summary>
        public static VertexType GetVertexType(this IEnumerable<DoublePoint> source, DoublePoint point, bool isclockwise)
        {
            var previousPoint = source.GetPreviousPoint(point);
            var nextPoint = source.GetNextPoint(point);
            return point.GetVertexType(previousPoint, nextPoint, isclockwise);
        }
        /// <summary>
        /// Returns the type of vertex at the point of the polygon.
        /// The point must be in the polygon.
        /// </summary>
        public static VertexType GetVertexType(this IEnumerable<DoublePoint> source, DoublePoint point)
        {
            return source.GetVertexType(point, source.IsClockwise());
        }
        /// <summary>
        /// Return whether a polygon vertex is an ear.
        /// </summary>
        /// <param name="vertex">Vertex to test.</param>
        /// <param name="vertexType">Vertex type can be specified or it will be determined automatically.</param>
        public static bool IsVertexAEar(this IEnumerable<DoublePoint> source, DoubleTriangle vertex, bool isclockwise, VertexType vertexType = VertexType.Unknown)
        {
            if (vertexType == VertexType.Unknown)
                vertexType = vertex.GetVertexType(isclockwise);
            // Except removes the triangle's own points, and collapses duplicates, before the test.
            // Border points count as inside, so a vertex touching the ear also disqualifies it.
            return (vertexType == VertexType.Convex) && !vertex.IsSomePointInside(source.Except(vertex.ToPolygon()));
        }
        /// <summary>
        /// Return whether a point belonging ot a polygon vertex is an ear.
        /// </summary>
        /// <param name="point">Point belonging to the polygon.</param>
        /// <param name="vertexType">Vertex type can be specified or it will be determined automatically.</param>
        public static bool IsVertexAEar(this IEnumerable<DoublePoint> source, DoublePoint point, bool isclockwise, VertexType vertexType = VertexType.Unknown)
        {
            var previousPoint = source.GetPreviousPoint(point);
            var nextPoint = source.GetNextPoint(point);
            var vertex = new DoubleTriangle(previousPoint, point, nextPoint);
            return source.IsVertexAEar(vertex, isclockwise, vertexType);
        }
        /// <summary>
        /// Return whether a point belonging ot a polygon vertex is an ear.
        /// </summary>
        /// <param name="point">Point belonging to the polygon.</param>
        /// <param name="vertexType">Vertex type can be specified or it will be determined automatically.</param>
        public static bool IsVertexAEar(this IEnumerable<DoublePoint> source, DoublePoint point, VertexType vertexType = VertexType.Unknown)
        {
            return source.IsVertexAEar(point, source.IsClockwise(), vertexType);
        }
        /// <summary>
        /// Return polygon vertex ears array ienumerable<DoubleTriangle>.
        /// </summary>
        /// <returns>Vertex ears array</returns>
        public static IEnumerable<DoubleTriangle> GetVertexEars(this IEnumerable<DoublePoint> source, bool isclockwise)
        {
            var vertex = new Queue<DoublePoint>();
            // The first two points are appended so the window of three wraps around. Each vertex
            // is tested once as the middle point, and the last window is (last, first, second).
            foreach (var point in source.Concat(source.Take(2)))
            {
                vertex.Enqueue(point);
                while (vertex.Count > 3)
                    vertex.Dequeue();
                if (vertex.Count == 3)
                {
                    var t = new DoubleTriangle(vertex);
                    if (source.IsVertexAEar(t, isclockwise))
                        yield return t;
                }
            }
        }
        /// <summary>
        /// Return polygon vertex ears array ienumerable<DoubleTriangle>.
        /// </summary>
        /// <returns>Vertex ears array</returns>
        public static IEnumerable<DoubleTriangle> GetVertexEars(this IEnumerable<DoublePoint> source)
        {
            return source.GetVertexEars(source.IsClockwise());
        }
        /// <summary>
        /// Return polygon cut a vertex ear from polygon.
        /// </summary>
        /// <returns>Cutting polygon</returns>
        public static IEnumerable<DoublePoint> CutVertexEar(this IEnumerable<DoublePoint> source, DoubleTriangle ear)
        {
            // Every point equal to the ear's middle point is removed, so a duplicated vertex is
            // dropped everywhere.
            return source.Where(p => p != ear.Point2);
        }
        /// <summary>
        /// Return polygon triangulation.
        /// </summary>
        /// <returns>Array of triangles</returns>
        public static IEnumerable<DoubleTriangle> GetTriangulation(this IEnumerable<DoublePoint> source)
        {
            // Each level removes one vertex and recomputes orientation and ears, so the work grows
            // at least with the square of the point count. Recursion stops when no ear is found; a
            // triangle yields itself, then the two points left have none.
            var res = source.GetVertexEars().FirstOrDefault();
            if ((!res.IsEmpty))
            {
                yield return res;
                foreach (var tri in source.CutVertexEar(res).GetTriangulation())
                    yield return tri;
            }
        }
        /// <summary>
        /// Returns a collection of lines taking into account the closing side of the polygon.
        /// </summary>
        public static IEnumerable<DoubleLine> GetLines(this IEnumerable<DoublePoint> source)
        {
            return DoubleLine.GetLines(source);
        }
        /// <summary>
        /// Returns the intersection of the polygon and the line.
        /// </summary>
        public static IEnumerable<DoublePoint> IntersectLine(this IEnumerable<DoublePoint> source, DoublePoint linePoint1, DoublePoint linePoint2)
        {
            var res = new List<DoublePoint>();
            // Starting from the last point makes the closing edge the first one tested. Empty
            // input yields an empty list.
            var previous = source.LastOrDefault();
            foreach (DoublePoint p in source)
            {
                var ip = new DoubleLine(previous, p).IntersectLine(linePoint1, linePoint2);
                // A crossing equal to the edge's start was already reported as the end of the
                // previous edge, so it is skipped to avoid a duplicate.
                if (!ip.IsEmpty && ip != previous)
                    res.Add(ip);
                previous = p;
            }
            return res;
        }
        /// <summary>
        /// Checks whether all polygon points overlap another polygon line or are inside a polygon.
        /// </summary>
        public static bool IsValid(this IEnumerable<DoublePoint> source, int precision = 12)
        {
            var lines = source.GetLines().ToList();
            // Fewer than three edges cannot enclose an area.
            if (lines.Count <= 2)
                return false;
            foreach (DoubleLine line1 in lines)
                foreach (DoubleLine line2 in lines)
                    if (line1 != line2)
                    {
                        var p = line1.IntersectLine(line2).Round(precision);
                        if (!p.IsEmpty)
                        {
                            // A crossing is allowed only at an endpoint shared by both edges, as
                            // between adjacent edges; any other crossing makes the polygon
                            // invalid. Every pair is checked in both orders.
                            if ((p == line1.Point1.Round(precision)) || (p == line1.Point2.Round(precision)))
                            {
                                if (p == line2.Point1.Round(precision))
                                    continue;
                                else if (p == line2.Point2.Round(precision))
                                    continue;
                            }
                            return false;
                        }
                    }
            return true;
        }
        /// <summary>
        /// Returns true if the polygon is clockwise - otherwise it returns false.
        /// </summary>
        public static bool IsClockwise(this IEnumerable<DoublePoint> source)
        {
            // Zero area, including empty or collinear input, counts as clockwise.
            return GetDirectionArea(source) <= 0;
        }
        /// <summary>
        /// Returns whether the polygon contains the point. Prints whether the point is on the border of the polygon.
        /// </summary>
        /// <param name="point">Desired point</param>
        /// <param name="onBorder">Whether point is on the border of the polygon</param>
        /// <param name="includeBorder">Whether the point is considered within the polygon boundaries.</param>
        public static bool IsPointInside(this IEnumerable<DoublePoint> source, DoublePoint point, out bool onBorder, bool includeBorder = true, int borderPrecision = 12)
        {
            // The border test runs first, so a point on an edge gets a definite answer and does
            // not depend on the ray cast.
            onBorder = source.IsPointOnBorder(point, borderPrecision);
            var res = onBorder;

            if (!res)
            {
                var points = source.ToArray();
                int count = points.Length;
                // This is an even-odd ray cast along +X, and l trails i so the first pair is
                // (last, first). The first condition passes only when the two Y values differ, so
                // the division never divides by zero.
                for (int i = 0, l = count - 1; i < count; l = i++)
                    if (((points[i].Y > point.Y) != (points[l].Y > point.Y)) && (point.X < (points[l].X - points[i].X) * (point.Y - points[i].Y) / (points[l].Y - points[i].Y) + points[i].X))
                        res = !res;
            }
            if (!includeBorder && onBorder)
                return false;
            return res;
        }
        /// <summary>
        /// Returns whether the polygon contains the point.
        /// </summary>
        /// <param name="point">Desired point</param>
        /// <param name="includeBorder">Whether the point is considered within the polygon boundaries.</param>
        public static bool IsPointInside(this IEnumerable<DoublePoint> source, DoublePoint point, bool includeBorder = true, int borderPrecision = 12)
        {
            bool onBorder;
            return source.IsPointInside(point, out onBorder, includeBorder, borderPrecision);
        }
        /// <summary>
        /// Returns whether the polygon contains at least one point from the list.
        /// </summary>
        /// <param name="points">Array of points</param>
        /// <param name="includeBorder">Whether to check for points on the border of the polygon</param>
        public static bool IsSomePointInside(this IEnumerable<DoublePoint> source, IEnumerable<DoublePoint> points, bool includeBorder = true)
        {
            foreach (DoublePoint p in points)
                if (source.IsPointInside(p, includeBorder))
                    return true;
            return false;
        }
        /// <summary>
        /// Checks whether the point is outside the polygon.
        /// </summary>
        /// <param name="includeBorder">Whether to check for points on the border of the polygon</param>
        public static bool IsPointOutside(this IEnumerable<DoublePoint> source, DoublePoint point, bool includeBorder = false)
        {
            // includeBorder is passed inverted. With the default false a border point counts as
            // inside and so is not outside; with true it counts as outside.
            return !source.IsPointInside(point, !includeBorder);
        }
        /// <summary>
        /// Returns whether one of the polygon lines overlaps with the point.
        /// </summary>
        public static bool IsPointOnBorder(this IEnumerable<DoublePoint> source, DoublePoint point, int precision = 12)
        {
            foreach (var line in source.GetLines())
                if (line.IntersectPoint(point, false, precision))
                    return true;
            return false;
        }
        /// <summary>
        /// Returns whether the center of the line is inside the polygon, but not equal to the beginning of the line.
        /// </summary>
        public static bool IsLineInside(this IEnumerable<DoublePoint> source, DoubleLine line, out bool onBorder, bool includeBorder = true, int borderPrecision = 12)
        {
            var centroid = line.Centroid;
            // While the test point exactly matches a polygon point, it moves halfway toward
            // Point1, so the inside test is not taken at a vertex. Example: (0,0)-(4,0) tests
            // (2,0), then (1,0), then (0.5,0). The loop stops if it reaches Point1.
            while (source.Contains(centroid) && (centroid != line.Point1))
                centroid = new DoubleLine(line.Point1, centroid).Centroid;

            return source.IsPointInside(centroid, out onBorder, includeBorder, borderPrecision);
        }
        /// <summary>
        /// Returns whether the center of the line is inside the polygon, but not equal to the beginning of the line.
        /// </summary>
        public static bool IsLineInside(this IEnumerable<DoublePoint> source, DoubleLine line, bool includeBorder = true, int borderPrecision = 12)
        {
            bool onBorder;
            return source.IsLineInside(line, out onBorder, includeBorder, borderPrecision);
        }
        /// <summary>
        /// Checks whether the source polygon points are inside the specified polygon.
        /// </summary>
        public static bool IsInside(this IEnumerable<DoublePoint> source, IEnumerable<DoublePoint> polygon)
        {
            foreach (DoublePoint point in source)
                if (!polygon.IsPointInside(point))
                    return false;
            return true;
        }
        /// <summary>
        /// Returns whether at least one point of sender or polygon is in the other polygon.
        /// </summary>
        public static bool IsIntersectedBy(this IEnumerable<DoublePoint> source, IEnumerable<DoublePoint> polygon, bool includeBorder = false)
        {
            // SplitLines adds edge midpoints to the vertices, so one polygon can be found inside
            // the other even when none of its vertices is.
            if (source.IsSomePointInside(polygon.SplitLines(), includeBorder))
                return true;
            if (polygon.IsSomePointInside(source.SplitLines(), includeBorder))
                return true;
            foreach (var ourLine in source.GetLines())
                foreach (var polyLine in polygon.GetLines())
                    if (!ourLine.IntersectLine(polyLine, false, false, !includeBorder).IsEmpty)
                        return true;
            return false;
        }
        /// <summary>
        /// Returns a polygon divided in two in the middle of each of its lines.
        /// </summary>
        public static IEnumerable<DoublePoint> SplitLines(this IEnumerable<DoublePoint> source)
        {
            foreach (var line in source.GetLines())
            {
                // Each edge yields its midpoint and then its end point, so n points become 2n.
                yield return line.Centroid;
                yield return line.Point2;
            }
        }
        /// <summary>
        /// Returns a polygon divided in two in the middle of each of its lines.
        /// </summary>
        public static IEnumerable<DoublePoint> SplitLines(this IEnumerable<DoublePoint> source, int count)
        {
            var res = source;
            // Each pass doubles the point count, so 4 points with count 3 give 32. A count of 0 or
            // less returns source unchanged.
            for (int i = 0; i < count; i++)
                res = res.SplitLines();
            return res;
        }
        /// <summary>
        /// Returns a rounded polygon.
        /// </summary>
        public static IEnumerable<DoublePoint> RoundPoints(this IEnumerable<DoublePoint> source, int decimals)
        {
            return source.Select(p => p.Round(decimals));
        }
        #endregion Attributes


        /// <summary>
        /// Returns a polygon extended or contracted in all directions.
        /// </summary>
        /// <param name="source">Source polygon</param>
        /// <param name="delta">Polygon extension size</param>
        /// <returns>Polygon</returns>
        public static IEnumerable<IEnumerable<DoublePoint>> GetOffset(this IEnumerable<DoublePoint> source, double delta)
        {
            IEnumerable<DoublePoint> res;
            if (delta == 0)
            {
                res = source;
                if (res.IsValid())
                    return new IEnumerable<DoublePoint>[] { res };
                else
                {
                    // An invalid polygon is only turned clockwise here and then left to the
                    // clipper pass.
                    if (!res.IsClockwise())
                        res = res.Reverse();
                }
            }
            else
            {
                var polygon = source.ToList();
                List<DoublePoint> resultpolygon = new List<DoublePoint>();
                List<DoublePoint> unitNormals = new List<DoublePoint>();
                //занести в список нормалей единичную нормаль от массива точек
                //и развернуть их в сторону уменьшения объекта

                if (!polygon.IsClockwise())
                    polygon.Reverse();

                var count = polygon.Count;

                unitNormals.Clear();
                // There is one normal per edge, and the last one is for the closing edge from the
                // last point back to the first. The polygon needs at least one point, or indexing
                // at count - 1 fails.
                for (int i = 0; i < count - 1; i++)
                    unitNormals.Add(new DoubleLine(polygon[i], polygon[i + 1]).UnitNormal);
                unitNormals.Add(new DoubleLine(polygon[count - 1], polygon[0]).UnitNormal);

                // k2 trails k1 by one edge and starts at the closing edge. At vertex k1 the
                // incoming edge normal is therefore unitNormals[k2] and the outgoing one is
                // unitNormals[k1].
                int k2 = count - 1;
                for (int k1 = 0; k1 < count; k1++)
                {
                    // cos_a is 1 plus the dot product of the two unit normals, that is 1 plus the
                    // cosine of the turn. It is 1 at a right-angle corner and 2 for collinear
                    // edges, and it nears 0 as the edges fold back on each other.
                    double cos_a = 1 + (unitNormals[k1].X * unitNormals[k2].X + unitNormals[k1].Y * unitNormals[k2].Y);

                    // The sign of the normals' cross product times delta picks the corner side.
                    // When it is non-negative the vertex moves along the normal bisector.
                    // Otherwise three points are emitted, so there is no division by a cos_a near
                    // zero.
                    if ((unitNormals[k2].X * unitNormals[k1].Y - unitNormals[k1].X * unitNormals[k2].Y) * delta >= 0)
                    {
                        double k = (delta / cos_a);
                        // Example: normals (0,-1) and (1,0) with delta 2 give cos_a 1 and move the
                        // vertex by (2,-2), a mitred corner at distance 2 from both edges.
                        resultpolygon.Add(new DoublePoint(polygon[k1].X + (unitNormals[k2].X + unitNormals[k1].X) * k, polygon[k1].Y + (unitNormals[k2].Y + unitNormals[k1].Y) * k));
                    }
                    else
                    {
                        // Offsets along the incoming and outgoing normals, with the original
                        // vertex between them. Any self-crossing this leaves goes to the clipper
                        // pass below.
                        DoublePoint p1 = new DoublePoint(polygon[k1].X + unitNormals[k2].X * delta, polygon[k1].Y + unitNormals[k2].Y * delta);
                        DoublePoint p2 = new DoublePoint(polygon[k1].X + unitNormals[k1].X * delta, polygon[k1].Y + unitNormals[k1].Y * delta);
                        resultpolygon.Add(p1);
                        resultpolygon.Add(polygon[k1]);
                        resultpolygon.Add(p2);
                    }
                    k2 = k1;
                }
                res = resultpolygon;
            }

            // The result is clipped against itself by segments and only the clockwise pieces are
            // kept, so one input can yield several polygons or none.
            return PolygonClipper.Execute(res, res, PolygonClipperMethod.Segments)
                .Where(s => s.Clockwise).SelectPolygons();
        }
        /// <summary>
        /// Returns a polygon extended or contracted in all directions.
        /// </summary>
        /// <param name="polygons">Sourse polygons</param>
        /// <param name="delta">Polygon extension size</param>
        /// <returns>Polygon</returns>
        public static IEnumerable<IEnumerable<DoublePoint>> GetOffset(this IEnumerable<IEnumerable<DoublePoint>> source, double delta)
        {
            // Zero delta returns the polygons unchanged, without the validity check and clipper
            // pass that the single-polygon overload applies.
            if (delta == 0)
                return source;
            return source.Select(p => p.GetOffset(delta)).SelectMany(p => p);
        }


        #region Areas and Volumes N and tN
        /// <summary>
        /// Returns the area of the polygon.
        /// </summary>
        /// <param name="sourceUnitId">Units of measurement of the polygon.</param>
        /// <param name="destUnitId">Units of measurement to be returned.</param>
        public static double GetArea(this IEnumerable<DoublePoint> source, SizeUnitId sourceUnitId = SizeUnitId.inch, SizeUnitId destUnitId = SizeUnitId.inch)
        {
            var res = 0d;
            // Only the triangles found before no ear remains are summed.
            foreach (var tri in source.GetTriangulation())
                res += tri.GetArea(sourceUnitId, destUnitId);
            return res;
        }
        /// <summary>
        /// Returns the volume of a polygon square by alititude.
        /// </summary>
        /// <param name="depth">Polygon height (Z coordinate).</param>
        /// <param name="sourceUnitId">Units of measurement of the polygon and height.</param>
        /// <param name="destUnitId">Units of measurement to be returned.</param>
        public static double GetVolume(this IEnumerable<DoublePoint> source, double depth, SizeUnitId sourceUnitId = SizeUnitId.inch, SizeUnitId destUnitId = SizeUnitId.inch)
        {
            var res = source.GetArea(sourceUnitId, destUnitId);
            // Depth is converted on its own and multiplied into the area already converted by
            // GetArea.
            res *= SizeUnit.Convert(sourceUnitId, destUnitId, depth);
            return res;
        }
        /// <summary>
        /// Returns the perimeter of the polygon.
        /// </summary>
        /// <param name="sourceUnitId">Units of measurement of the polygon.</param>
        /// <param name="destUnitId">Units of measurement to be returned.</param>
        public static double GetPerimeter(this IEnumerable<DoublePoint> source, SizeUnitId sourceUnitId = SizeUnitId.inch, SizeUnitId destUnitId = SizeUnitId.inch)
        {
            var res = 0d;
            foreach (var line in source.GetLines())
                res += line.Length;
            // Edge lengths are summed in source units and converted once at the end.
            return SizeUnit.Convert(sourceUnitId, destUnitId, res);
        }
        #endregion
    }
}
