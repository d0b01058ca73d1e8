/*
 * Drives the graphics editing and output code through IGphEditable as a pointer would, with take,
 * move, release and complete calls in world coordinates. PolygonEdit records each DoEdited call
 * and can refuse child edits. SelectedSquare prepares a selected 10 x 10 square whose anchors have
 * positions, and the drag tests start from it. The last test renders a list of graphics to SVG and
 * checks element order, scaled coordinates, the gradient definition and text alignment.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using AlveFen.Common.Geometry;
using AlveFen.Common.Graphics;
using Xunit;

namespace AlveFen.Common.Tests
{
    public class GraphicsTests
    {
        /// <summary>
        /// Keeps each DoEdited isMoved flag in call order; while Locked, DoPermitChildEdit returns
        /// false without asking the base, so anchor drags are refused.
        /// </summary>
        private class PolygonEdit : GphPolygonEdit
        {
            public PolygonEdit(IEnumerable<DoublePoint> points) : base(points) { }
            public List<bool> Edits { get; } = new List<bool>();
            public bool Locked { get; set; }
            protected override bool DoPermitChildEdit(GphObject child) => !Locked && base.DoPermitChildEdit(child);
            protected override void DoEdited(bool isMoved) { Edits.Add(isMoved); base.DoEdited(isMoved); }
        }

        private static DoublePoint P(double x, double y) => new DoublePoint(x, y);

        /// <summary>
        /// Each call builds a fresh plot, so every test starts from the same untouched square; the
        /// select must come before the measuring pass, which places the edge anchors.
        /// </summary>
        private static (GphObjectList plot, PolygonEdit polygon) SelectedSquare()
        {
            var polygon = new PolygonEdit(new[] { P(0, 0), P(10, 0), P(10, 10), P(0, 10) });
            var plot = new GphObjectList(null, new GphObject[] { polygon });
            IGphEditable edit = plot;
            edit.HandleTake(P(5, 5), null);                          // selects the polygon: its anchors appear
            edit.HandleTakeRelease(P(5, 5), null);
            GphOutputMeasuring.Execute((GphScale)null, plot);        // a render places the edge anchors
            return (plot, polygon);
        }

        [Fact]
        public void DraggingVertexAnchorMovesThePointAndReportsTheEdit()
        {
            var (plot, polygon) = SelectedSquare();
            IGphEditable edit = plot;
            var edited = new List<IGphEditable>();
            // The handler is attached after SelectedSquare, so the selecting click is not counted
            // in edited.
            edit.Edited += edited.Add;

            edit.HandleTake(P(10.5, -0.5), null);                   // within the anchor of vertex (10,0)
            edit.HandleMove(P(13.5, 1.5), null);
            Assert.True(edit.IsEditing);
            edit.HandleTakeRelease(P(13.5, 1.5), null);

            // The pointer moved from (10.5,-0.5) to (13.5,1.5), a delta of (3,2), so vertex (10,0)
            // moves by that delta to (13,2), not to the pointer position.
            Assert.Equal(new[] { P(0, 0), P(13, 2), P(10, 10), P(0, 10) }, polygon.Points);
            Assert.Equal(new[] { false, true }, polygon.Edits);      // the selecting click did not move
            Assert.Single(edited);
            Assert.False(edit.IsEditing);
            // The dragged vertex, index 1, stays selected after the release.
            Assert.True(polygon.Vertices.ItemFromIndex(1).IsSelected);
        }

        [Fact]
        public void DraggingEdgeAnchorMovesBothEndsUnlessForbidden()
        {
            var (plot, polygon) = SelectedSquare();
            IGphEditable edit = plot;

            edit.HandleTake(P(10, 5), null);                         // the anchor of the edge (10,0)-(10,10)
            edit.HandleMove(P(12, 5), null);
            // The edge drag of +2 in x moves both ends, (10,0) and (10,10), to x = 12.
            edit.HandleTakeRelease(P(12, 5), null);
            // While locked, the vertex drag from (12,0) to (20,0) is refused: the points stay as
            // the edge drag left them and Edits gains no entry.
            polygon.Locked = true;
            edit.HandleTake(P(12, 0), null);
            edit.HandleMove(P(20, 0), null);
            edit.HandleTakeRelease(P(20, 0), null);

            Assert.Equal(new[] { P(0, 0), P(12, 0), P(12, 10), P(0, 10) }, polygon.Points);
            Assert.Equal(new[] { false, true }, polygon.Edits);
        }

        [Fact]
        public void InsertSeriesDropsARepeatedLastClick()
        {
            TstAppController.Start();                                // the scale asks the UI for its pixels per inch
            var insert = new GphPolygonInsert();
            IGphEditable edit = new GphObjectList(null, new GphObject[] { insert });
            var scale = new GphScale() { UnitSize = 1, UnitDistance = 10 };

            // The fourth click repeats (10,10) and is dropped, so three points remain.
            foreach (var click in new[] { P(0, 0), P(10, 0), P(10, 10), P(10, 10) })
            {
                edit.HandleTake(click, scale);
                edit.HandleTakeRelease(click, scale);
            }
            // Completing at the last point ends the series without adding another point.
            edit.HandleComplete(P(10, 10), scale);

            Assert.Equal(new[] { P(0, 0), P(10, 0), P(10, 10) }, insert.Points);
        }

        [Fact]
        public void SvgOutputHoldsScaledElementsOfVisibleGraphics()
        {
            var scale = new GphScale() { UnitSize = 1, UnitDistance = 10, Origin = P(1, 2) };   // x -> 10x + 10, y -> 10y + 20
            var polygon = new GphPolygon(new[] { P(0, 0), P(2, 0), P(2, 1) });
            polygon.FillBrush = new GphBrush(0x0000FF) { ColorTo = 0xFF0000, Style = GphBrushStyle.RadialGradient };
            var text = new GphText(P(1, 1), "Hi") { HorizontalAlignment = GphTextHorizontalAlignment.Center, VerticalAlignment = GphTextVerticalAlignment.Center };
            // This line is visible only when printing, so the Display output leaves it out.
            var printOnly = new GphLine(P(0, 0), P(9, 9)) { Visibility = GphVisibility.Printing };
            var output = new GphSvgOutput(200, 100) { Scale = scale, Visibility = GphVisibility.Display };

            new GphObjectList(null, new GphObject[] { new GphLine(P(0, 0), P(3, 4)), polygon, text, printOnly }).Render(output);

            XNamespace svg = "http://www.w3.org/2000/svg";
            var root = output.Output.Root;
            Assert.Equal(svg + "svg", root.Name);
            // The defs element comes first and holds the gradient the polygon's fill refers to.
            Assert.Equal(new[] { "defs", "line", "polygon", "text" }, root.Elements().Select(e => e.Name.LocalName));
            var line = root.Element(svg + "line");
            // The line (0,0)-(3,4) maps to (10,20)-(40,60); it has no pen set and is drawn in
            // black.
            Assert.Equal(new[] { "10", "20", "40", "60", "#000000" }, new[] { "x1", "y1", "x2", "y2", "stroke" }.Select(a => (string)line.Attribute(a)));
            var shape = root.Element(svg + "polygon");
            // (0,0), (2,0), (2,1) map to 10,20, 30,20 and 30,30.
            Assert.Equal("10,20 30,20 30,30", (string)shape.Attribute("points"));
            // The id joins with # the decimal colours, 0x0000FF = 255 and 0xFF0000 = 16711680, the
            // style name and a trailing 1.
            Assert.Equal("url(#255#16711680#RadialGradient#1)", (string)shape.Attribute("fill"));
            var gradient = root.Element(svg + "defs").Element(svg + "radialGradient");
            Assert.Equal("50%", (string)gradient.Attribute("r"));
            // The stops list ColorTo first and the brush colour second.
            Assert.Equal(new[] { "#FF0000", "#0000FF" }, gradient.Elements(svg + "stop").Select(s => (string)s.Attribute("stop-color")));
            var label = root.Element(svg + "text");
            // The text anchor (1,1) maps to (20,30), and the Center alignments become middle and
            // central.
            Assert.Equal(new[] { "20", "30", "middle", "central", "Hi" }, new[] { (string)label.Attribute("x"), (string)label.Attribute("y"), (string)label.Attribute("text-anchor"), (string)label.Attribute("alignment-baseline"), label.Value });
        }
    }
}
