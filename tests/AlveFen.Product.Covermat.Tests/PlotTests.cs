using System.Linq;
using AlveFen.Product.Covermat.Controller;
using AlveFen.Common.Graphics;
using AlveFen.Product.Covermat.Model;
using AlveFen.Product.Covermat.ViewModel;
using Xunit;
using static AlveFen.Product.Covermat.Tests.CMatTestApp;

namespace AlveFen.Product.Covermat.Tests
{
    public class PlotTests
    {
        [Fact]
        public void PlotEditing_ModesPolygonsVerticesOrderAndLayers()
        {
            Start();
            var context = NewProject();
            var plot = context.Project.Plots.Single();

            Run("Plot", "CmdPlotModeInsertPolygon");
            Assert.Equal(CMatPlotMode.InsertPolygon, context.PlotMode);
            Assert.True(Command("Plot", "CmdPlotModeInsertPolygon").IsChecked);
            var page = ProjectPage(context).GetChildren("Plots").OfType<CMatPlotViewModel>().Single();
            IGphEditable canvas = page.Graphics;                        // clicks on the plot canvas, snapped to the raster of 10
            // (1,2) snaps to (0,0), (1999,0) to (2000,0), (2000,2001) to (2000,2000) and (0,1998)
            // to (0,2000).
            foreach (var click in new[] { P(1, 2), P(1999, 0), P(2000, 2001), P(0, 1998) })
            {
                canvas.HandleTake(click, page.Scale);
                canvas.HandleTakeRelease(click, page.Scale);
            }
            canvas.HandleComplete(P(0, 1998), page.Scale);                // the second click of a double click ends the series
            // An empty Run waits for the work dispatcher and pumps the UI, so the new polygon can
            // be read.
            Run(() => { });                                             // the canvas wrote it on the work dispatcher
            var first = (CMatPlotPolygon)plot.Objects.Single();
            Assert.Equal(new[] { P(0, 0), P(2000, 0), P(2000, 2000), P(0, 2000) }, first.Points);
            Assert.Equal(CMatPlotMode.Move, context.PlotMode);          // back to moving
            CMatPlotPolygon second = null;
            Run(() => second = plot.AddPolygon(new[] { P(200, 0), P(300, 0), P(300, 100) }));
            Assert.Equal(new[] { second, first }, plot.Objects);       // a new polygon comes first
            canvas.HandleTake(P(280, 20), page.Scale);                  // a click inside it picks it, not the polygon under it
            canvas.HandleTakeRelease(P(280, 20), page.Scale);
            Run(() => { });
            Assert.True(context.Selected.Contains(second));

            canvas.HandleTake(P(1000, 1000), page.Scale);               // select it, then drag its edge (2000,0)-(2000,2000)
            canvas.HandleTakeRelease(P(1000, 1000), page.Scale);
            GphOutputMeasuring.Execute(page.Scale, page.Graphics);     // a render places the edge anchors
            canvas.HandleTake(P(2000, 1000), page.Scale);
            // 2401 snaps to 2400, so the edge and both its corners move 400 to the right.
            canvas.HandleMove(P(2401, 1000), page.Scale);
            canvas.HandleTakeRelease(P(2401, 1000), page.Scale);
            Run(() => { });
            Assert.Equal(new[] { P(0, 0), P(2400, 0), P(2400, 2000), P(0, 2000) }, first.Points);
            Assert.True(context.Selected.Contains(first));
            Run("Common", "CmdUndo");                                  // the drag is one undo step
            Assert.Equal(new[] { P(0, 0), P(2000, 0), P(2000, 2000), P(0, 2000) }, first.Points);
            Run("Common", "CmdRedo");

            // The polygon is selected before its vertex; the vertex command works on the selected
            // vertex.
            Run(() => { context.Select(first); context.Select(first.Vertexes.ElementAt(1)); });
            Run("PlotPolygonVertex", "CmdPlotPolygonVertexNew");       // in the middle of the edge to the next vertex
            // (2400,1000) is the middle of the edge from (2400,0) to (2400,2000).
            Assert.Equal(new[] { P(0, 0), P(2400, 0), P(2400, 1000), P(2400, 2000), P(0, 2000) }, first.Points);
            Run(() => context.Select(first.Vertexes.First()));
            Run("PlotObject", "CmdDelete");                            // the shared delete key takes the vertex first
            Assert.Equal(new[] { P(2400, 0), P(2400, 1000), P(2400, 2000), P(0, 2000) }, first.Points);
            canvas.HandleTake(P(2000, 1500), page.Scale);               // a drag after the delete moves the corners that are there
            // 2101 snaps to 2100, so every corner moves 100 to the right.
            canvas.HandleMove(P(2101, 1500), page.Scale);
            canvas.HandleTakeRelease(P(2101, 1500), page.Scale);
            Run(() => { });
            Assert.Equal(new[] { P(2500, 0), P(2500, 1000), P(2500, 2000), P(100, 2000) }, first.Points);

            // With no vertex selected, the object commands act on the selected polygon.
            Run(() => context.UnSelectAll(typeof(CMatPlotPolygonVertex)));
            // The selected polygon is already last in the objects, at the back.
            Assert.False(Command("PlotObject", "CmdPlotObjectBringToBack").IsEnabled);
            Run("PlotObject", "CmdPlotObjectBringToFront");
            Assert.Equal(new[] { first, second }, plot.Objects);
            Run("PlotObject", "CmdPlotObjectBringToBack");
            Assert.Equal(new[] { second, first }, plot.Objects);
            Run(() => context.Select(second));
            Run("PlotObject", "CmdPlotObjectDelete");                  // the front object goes
            Assert.Equal(new[] { first }, plot.Objects.Where(o => o.IsActive));
            Run(() => context.Select(first));
            Assert.False(Command("PlotObject", "CmdPlotObjectBringToFront").IsEnabled);   // the object now in front

            Assert.False(Command("PlotLayer", "CmdPlotLayerDelete").IsEnabled);     // the last layer stays
            Run("PlotLayer", "CmdPlotLayerNew");
            Assert.Equal(2, plot.Layers.Count(l => l.IsActive));
            Run("PlotLayer", "CmdPlotLayerDelete");
            Assert.Single(plot.Layers, l => l.IsActive);
            // After the delete, the remaining layer is selected.
            Assert.True(context.Selected.Contains(plot.Layers.First(l => l.IsActive)));
        }

        [Fact]
        public void DeletingALayer_AndItsUndo_KeepTheSelectedLayerDrawn_WithItsCoverings()
        {
            Start();
            var context = NewProject();
            var plot = context.Project.Plots.Single();
            var first = plot.Layers.Single();
            Run("PlotLayer", "CmdPlotLayerNew");                        // the second layer, selected
            var second = plot.Layers.Last();
            CMatPlotPolygon polygon = null;
            Run(() => polygon = plot.AddPolygon(new[] { P(0, 0), P(1000, 0), P(1000, 500), P(0, 500) }));
            Run(() => context.Select(polygon));
            Run("Covering", "CmdCoveringCreateFlooring");               // on the second layer
            // The plot graphics are taken once; the asserts below read the same instance after the
            // delete and after the undo.
            var graphics = ProjectPage(context).GetChildren("Plots").OfType<CMatPlotViewModel>().Single().Graphics;

            Run(() => context.Select(first));
            Run("PlotLayer", "CmdPlotLayerDelete");                     // the second layer is refreshed: now the first
            Assert.Single(graphics.SelectedLayer.Coverings);
            Run("Common", "CmdUndo");                                   // refreshed again while selected
            Assert.Same(second, graphics.SelectedLayer.Observable);
            Assert.Single(graphics.SelectedLayer.Coverings);
        }
    }
}
