/*
 * Checks the geometry helpers against figures worked out by hand. An L-shaped hexagon is used for
 * area, perimeter, volume and unit conversion, and for its triangulation. Pairs of squares are
 * clipped, both overlapping and not crossing. The tests also solve a right-angled triangle from a
 * line's two end points and offset a square outward and inward. The tests share only the static L
 * and the Square builder, neither of which they change.
 */
using System.Linq;
using AlveFen.Common.Geometry;
using Xunit;

namespace AlveFen.Common.Tests
{
    public class GeometryTests
    {
        // An L of 4 x 4 cm with the 2 x 2 cm square at the bottom right cut away (screen coordinates, clockwise).
        private static readonly DoublePoint[] L =
        {
            new DoublePoint(0, 0), new DoublePoint(4, 0), new DoublePoint(4, 2),
            new DoublePoint(2, 2), new DoublePoint(2, 4), new DoublePoint(0, 4)
        };

        /// <summary>
        /// Builds an axis-aligned square clockwise in screen coordinates, starting at its top left
        /// corner; for example, Square(5, 5, 10) gives (5,5), (15,5), (15,15), (5,15).
        /// </summary>
        private static DoublePoint[] Square(double left, double top, double size)
        {
            return new[] { new DoublePoint(left, top), new DoublePoint(left + size, top), new DoublePoint(left + size, top + size), new DoublePoint(left, top + size) };
        }

        [Fact]
        public void AreaPerimeterAndVolumeAreConvertedBetweenUnits()
        {
            // The L is the 4 x 4 square less the 2 x 2 cut, so 16 - 4 = 12 cm²; the third argument
            // of Assert.Equal is the number of decimal places compared.
            Assert.Equal(12, L.GetArea(SizeUnitId.cm, SizeUnitId.cm), 9);
            Assert.Equal(0.0012, L.GetArea(SizeUnitId.cm, SizeUnitId.m), 9);       // cm² -> m²: factor 0.01²
            Assert.Equal(0.16, L.GetPerimeter(SizeUnitId.cm, SizeUnitId.m), 9);     // 4+2+2+2+2+4 cm
            Assert.Equal(0.00012, L.GetVolume(10, SizeUnitId.cm, SizeUnitId.m), 12); // 12 cm² x 10 cm = 120 cm³
            Assert.Equal(2.54, SizeUnit.Convert(SizeUnitId.inch, SizeUnitId.cm, 1), 9);
        }

        [Fact]
        public void ConcavePolygonIsTriangulatedByEarsOnly()
        {
            // ToList materialises the triangles once, so the asserts below index and enumerate the
            // same list.
            var triangles = L.GetTriangulation().ToList();

            Assert.Equal(VertexType.Concave, L.GetVertexType(new DoublePoint(2, 2)));
            Assert.Equal(4, triangles.Count);                                        // n - 2
            Assert.NotEqual(new DoublePoint(2, 2), triangles[0].Point2);             // the concave vertex is no ear
            Assert.Equal(12, triangles.Sum(t => t.GetArea(SizeUnitId.cm, SizeUnitId.cm)), 9);
            // No triangle may hold any other vertex of the L; Except first removes the triangle's
            // own three corners from the points checked.
            Assert.All(triangles, t => Assert.False(t.IsSomePointInside(L.Except(t), false)));
        }

        [Theory]
        [InlineData(PolygonClipperMethod.Intersection, 25)]
        [InlineData(PolygonClipperMethod.Difference, 75)]
        [InlineData(PolygonClipperMethod.Union, 175)]
        public void OverlappingRectanglesAreClipped(PolygonClipperMethod method, double area)
        {
            // The squares overlap in [5,10] x [5,10], which is 25; Difference leaves 100 - 25 = 75
            // and Union 100 + 100 - 25 = 175, each as one polygon.
            var result = PolygonClipper.Execute(Square(0, 0, 10), Square(5, 5, 10), method).SelectPolygons().ToList();

            Assert.Single(result);
            Assert.Equal(area, result[0].GetArea(), 9);
        }

        [Fact]
        public void RectanglesWithoutCrossingAreClippedWhole()
        {
            var inside = PolygonClipper.Execute(Square(2, 2, 2), Square(0, 0, 10)).SelectPolygons().Single();
            // A subject that does not touch the clip comes through Difference unchanged.
            var apart = PolygonClipper.Execute(Square(20, 20, 2), Square(0, 0, 10), PolygonClipperMethod.Difference).SelectPolygons().Single();
            // Difference of a subject lying wholly inside the clip removes all of it, so no
            // polygon is left.
            var swallowed = PolygonClipper.Execute(Square(2, 2, 2), Square(0, 0, 10), PolygonClipperMethod.Difference);

            Assert.True(inside.EqualsX(Square(2, 2, 2)));     // the subject inside the clip is the intersection
            Assert.True(apart.EqualsX(Square(20, 20, 2)));
            Assert.Empty(swallowed);
        }

        [Fact]
        public void TriangleOfALineIsSolvedFromItsPoints()
        {
            // From (1,1) to (4,5) the legs are dx = 3 and dy = 4, so the hypotenuse is 5 and Alpha
            // is atan2(4, 3).
            var line = new RightAngledTriangleLine(new DoublePoint(1, 1), new DoublePoint(4, 5));

            Assert.Equal(5, line.Hypotenuse, 9);
            Assert.Equal(System.Math.Atan2(4, 3), line.Alpha, 9);
        }

        [Fact]
        public void OffsetOfRectangleGrowsAndShrinksIt()
        {
            // An offset of 1 moves every side outward by 1, so the 10-wide square becomes 12 wide
            // from (-1,-1); -1 gives 8 wide from (1,1), and Single requires one polygon each time.
            var grown = Square(0, 0, 10).GetOffset(1).Single();
            var shrunk = Square(0, 0, 10).GetOffset(-1).Single();   // the corner loops of the raw offset are cut away

            Assert.True(grown.EqualsX(Square(-1, -1, 12), PolygonEqualityComparerOption.Round, 9));
            Assert.True(shrunk.EqualsX(Square(1, 1, 8), PolygonEqualityComparerOption.Round, 9));
        }
    }
}
