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
            foreach (var click in new[] { P(1, 2), P(99, 0), P(100, 101), P(0, 98) })
            {
                canvas.HandleTake(click, page.Scale);
                canvas.HandleTakeRelease(click, page.Scale);
            }
            canvas.HandleComplete(P(0, 98), page.Scale);                // the second click of a double click ends the series
            Pump(() => plot.Objects.Any() && context.PlotMode == CMatPlotMode.Move);
            var first = (CMatPlotPolygon)plot.Objects.Single();
            Assert.Equal(new[] { P(0, 0), P(100, 0), P(100, 100), P(0, 100) }, first.Points);
            Assert.Equal(CMatPlotMode.Move, context.PlotMode);          // back to moving
            CMatPlotPolygon second = null;
            Run(() => second = plot.AddPolygon(new[] { P(200, 0), P(300, 0), P(300, 100) }));
            Assert.Equal(new[] { second, first }, plot.Objects);       // a new polygon comes first

            Run(() => first.ChangePoints(new[] { P(0, 0), P(120, 0), P(120, 100), P(0, 100) }));   // moved, as the editor writes it
            Assert.Equal(P(120, 0), first.Vertexes.ElementAt(1).Point);

            Run(() => { context.Select(first); context.Select(first.Vertexes.ElementAt(1)); });
            Run("PlotPolygonVertex", "CmdPlotPolygonVertexNew");       // in the middle of the edge to the next vertex
            Assert.Equal(new[] { P(0, 0), P(120, 0), P(120, 50), P(120, 100), P(0, 100) }, first.Points);
            Run(() => context.Select(first.Vertexes.First()));
            Run("PlotObject", "CmdDelete");                            // the shared delete key takes the vertex first
            Assert.Equal(new[] { P(120, 0), P(120, 50), P(120, 100), P(0, 100) }, first.Points);

            Run(() => context.UnSelectAll(typeof(CMatPlotPolygonVertex)));
            Assert.False(Command("PlotObject", "CmdPlotObjectBringToBack").IsEnabled);
            Run("PlotObject", "CmdPlotObjectBringToFront");
            Assert.Equal(new[] { first, second }, plot.Objects);
            Run("PlotObject", "CmdPlotObjectBringToBack");
            Assert.Equal(new[] { second, first }, plot.Objects);
            Run("PlotObject", "CmdPlotObjectDelete");
            Assert.Equal(new[] { second }, plot.Objects.Where(o => o.IsActive));

            Assert.False(Command("PlotLayer", "CmdPlotLayerDelete").IsEnabled);     // the last layer stays
            Run("PlotLayer", "CmdPlotLayerNew");
            Assert.Equal(2, plot.Layers.Count(l => l.IsActive));
            Run("PlotLayer", "CmdPlotLayerDelete");
            Assert.Single(plot.Layers, l => l.IsActive);
            Assert.True(context.Selected.Contains(plot.Layers.First(l => l.IsActive)));
        }
    }
}
