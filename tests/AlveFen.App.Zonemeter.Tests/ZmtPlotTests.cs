/*
 * Drives the plot page of a new ZONEmeter project through the test app helpers. Raster clicks go
 * to the page's graphics together with the page scale, and commands run by category and key. After
 * each step Settle waits until the work and UI dispatchers are idle, and only then is the model
 * checked. The tests cover inserting and dragging polygons, vertex commands, object order and
 * layer commands. They check points, selection, undo and which commands can execute.
 */
using System.Linq;
using AlveFen.App.Zonemeter.Controller;
using AlveFen.App.Zonemeter.Graphics;
using AlveFen.App.Zonemeter.Model;
using AlveFen.Common.Geometry;
using Xunit;

namespace AlveFen.App.Zonemeter.Tests
{
    public class ZmtPlotTests
    {
        /// <summary>
        /// Short factory for click and corner points, so the expected point arrays stay readable.
        /// </summary>
        private static DoublePoint P(double x, double y) => new DoublePoint(x, y);

        [Fact]
        public void InsertPolygon_TakesClicksOnTheRaster_AddsThePolygon_AndReturnsToMove()
        {
            var context = ZmtTestApp.NewProject();
            var page = ZmtTestApp.PlotPage(context);
            ZmtTestApp.Execute("Plot", "CmdPlotModeInsertPolygon");
            // Switching the mode marks its command as checked, which is the state a toolbar button
            // shows.
            Assert.True(ZmtTestApp.Command("Plot", "CmdPlotModeInsertPolygon").IsChecked);
            var refreshes = 0;
            page.RasterAndGraphics.Refreshed += (s, e) => refreshes++;  // the list that the page's viewport shows

            // The clicks lie a few units off the corners, such as (398, -1) and (401, 296). The
            // assertion below still expects 0,0 / 400,0 / 400,300 / 0,300, so the stored points
            // are not the raw clicks.
            foreach (var click in new[] { P(2, 3), P(398, -1), P(401, 296), P(4, 304) })
                page.Graphics.HandleTake(click, page.Scale);
            Assert.True(page.Graphics.PolygonInsert.IsSelected);         // it shows its dimension lines after every click
            // Completing at the last click's point ends the insert. Settle then lets the queued
            // work reach the model before the checks.
            page.Graphics.HandleComplete(P(4, 304), page.Scale);
            ZmtTestApp.Settle();

            var polygon = (ZmtPlotPolygon)context.Project.Plots.Single().Objects.Single();
            Assert.Equal(new[] { P(0, 0), P(400, 0), P(400, 300), P(0, 300) }, polygon.Points);
            // Once the polygon is inserted, the plot mode is Move again and the graphics hold an
            // edit object for the new polygon.
            Assert.Equal(ZmtPlotMode.Move, context.PlotMode);
            Assert.IsType<ZmtGphPolygonEdit>(page.Graphics.Objects.Single());
            Assert.NotEqual(0, refreshes);
        }

        [Fact]
        public void Move_DragsTheFrontPolygonOnTheRaster()
        {
            var context = ZmtTestApp.NewProject();
            var page = ZmtTestApp.PlotPage(context);
            var room = ZmtTestApp.AddPolygon(context, 0, 0, 400, 0, 400, 300, 0, 300);
            // Added second, so it lies in front of the room. The take at (200, 150) hits both
            // polygons, and the pillar is the one expected to be picked and moved.
            var polygon = ZmtTestApp.AddPolygon(context, 150, 100, 250, 100, 250, 200, 150, 200); // a pillar in front of the room
            ZmtTestApp.Execute("Plot", "CmdPlotModeMove");

            page.Graphics.HandleTake(P(200, 150), page.Scale);
            // The mouse moves from (200, 150) to (251, 148), a delta of (+51, -2). The expected
            // corners move by exactly (+50, 0), so the result is not the raw mouse delta.
            page.Graphics.HandleMove(P(251, 148), page.Scale);
            page.Graphics.HandleTakeRelease(P(251, 148), page.Scale);
            ZmtTestApp.Settle();

            Assert.Contains(polygon, context.Selected);
            Assert.Equal(new[] { P(200, 100), P(300, 100), P(300, 200), P(200, 200) }, polygon.Points);

            // A single undo restores all four original corners, so take, move and release are
            // recorded as one step.
            ZmtTestApp.Execute("Common", "CmdUndo"); // the whole drag is one step
            Assert.Equal(new[] { P(150, 100), P(250, 100), P(250, 200), P(150, 200) }, polygon.Points);
        }

        [Fact]
        public void VertexCommands_InsertTheMidpointAfterTheVertex_AndDeleteDownToThree()
        {
            var context = ZmtTestApp.NewProject();
            // A triangle. With only three vertices, deleting a vertex is not allowed.
            var polygon = ZmtTestApp.AddPolygon(context, 0, 0, 400, 0, 400, 300);
            context.Select(polygon);
            // Selects the second vertex, (400, 0). The vertex commands act on this selection once
            // Settle has run.
            context.Select(polygon.Vertexes.ElementAt(1));
            ZmtTestApp.Settle();
            Assert.False(ZmtTestApp.Command("PlotPolygonVertex", "CmdPlotPolygonVertexDelete").CanExecute());

            // Inserts the midpoint between the selected vertex and the next one: (400, 0) and
            // (400, 300) give (400, 150), placed right after the selected vertex.
            ZmtTestApp.Execute("PlotPolygonVertex", "CmdPlotPolygonVertexNew");
            Assert.Equal(new[] { P(0, 0), P(400, 0), P(400, 150), P(400, 300) }, polygon.Points);

            // Delete removes the vertex that is still selected, (400, 0), which leaves three
            // points.
            ZmtTestApp.Execute("PlotPolygonVertex", "CmdPlotPolygonVertexDelete");
            Assert.Equal(new[] { P(0, 0), P(400, 150), P(400, 300) }, polygon.Points);
            // Selecting another vertex makes the command be evaluated again. With three active
            // vertices left, delete is refused again.
            context.Select(polygon.Vertexes.First());
            ZmtTestApp.Settle();
            Assert.False(ZmtTestApp.Command("PlotPolygonVertex", "CmdPlotPolygonVertexDelete").CanExecute()); // the deleted one does not count
        }

        [Fact]
        public void ObjectCommands_BringToFrontAndBack_AndDelete()
        {
            var context = ZmtTestApp.NewProject();
            var a = ZmtTestApp.AddPolygon(context, 0, 0, 10, 0, 10, 10);
            var b = ZmtTestApp.AddPolygon(context, 20, 0, 30, 0, 30, 10);
            var c = ZmtTestApp.AddPolygon(context, 40, 0, 50, 0, 50, 10);
            var objects = context.Project.Plots.Single().Objects;
            // The list is newest first: c was added last and sits at index 0, so the front of the
            // drawing order is the start of the list.
            Assert.Equal(new ZmtPlotObject[] { c, b, a }, objects);

            context.Select(a);
            ZmtTestApp.Settle();
            // a is already last in the list, which is the back, so Bring to Back cannot execute.
            Assert.False(ZmtTestApp.Command("PlotObject", "CmdPlotObjectBringToBack").CanExecute());
            ZmtTestApp.Execute("PlotObject", "CmdPlotObjectBringToFront");
            Assert.Equal(new ZmtPlotObject[] { a, c, b }, objects);
            // Moved to the start of the list, a reports Position 1.
            Assert.Equal(1, a.Position);

            ZmtTestApp.Execute("PlotObject", "CmdPlotObjectBringToBack");
            Assert.Equal(new ZmtPlotObject[] { c, b, a }, objects);

            ZmtTestApp.Execute("PlotObject", "CmdPlotObjectDelete");
            // Deletion leaves a inactive and removes it from the visible set. The page's graphics
            // drop from three objects to two.
            Assert.False(a.IsActive);
            Assert.DoesNotContain(a, context.Visible);
            Assert.Equal(2, ZmtTestApp.PlotPage(context).Graphics.Objects.Count());
        }

        [Fact]
        public void LayerCommands_AddALayer_AndDeleteItWhileAnotherStays()
        {
            var context = ZmtTestApp.NewProject();
            var plot = context.Project.Plots.Single();
            // A new project has exactly one layer, and that only layer cannot be deleted.
            Assert.False(ZmtTestApp.Command("PlotLayer", "CmdPlotLayerDelete").CanExecute());

            ZmtTestApp.Execute("PlotLayer", "CmdPlotLayerNew");
            var layer = plot.Layers.Last();
            // The new layer is appended last with Position 2 and is selected. It appears as the
            // second child of the page's Layers.
            Assert.Equal(2, layer.Position);
            Assert.Contains(layer, context.Selected);
            Assert.Equal(2, ZmtTestApp.PlotPage(context).GetChildren("Layers").Count);

            ZmtTestApp.Execute("PlotLayer", "CmdPlotLayerDelete");
            Assert.False(layer.IsActive);
            // Once the layer is deleted, the selection moves to the first remaining layer.
            Assert.Contains(plot.Layers.First(), context.Selected);
            Assert.Single(ZmtTestApp.PlotPage(context).GetChildren("Layers"));
            Assert.False(ZmtTestApp.Command("PlotLayer", "CmdPlotLayerDelete").CanExecute());   // the deleted layer does not count
        }
    }
}
