/*
 * Draws a new polygon on a plot and turns it into a model polygon when input finishes. The tool
 * counts as selected, and shows its dimensions, only while the project context is in InsertPolygon
 * mode. After input, the points are added on the work dispatcher, the mode returns to Move, and
 * the tool is reset.
 */
using AlveFen.Common.Geometry;
using AlveFen.Common.Graphics;
using AlveFen.FFrx.Threading;
using AlveFen.Product.Covermat.Controller;
using AlveFen.Product.Covermat.Model;
using System.Linq;

namespace AlveFen.Product.Covermat.Graphics
{
    public class CMatGphPolygonInsert : GphPolygonInsert
    {
        public CMatGphPolygonInsert(GphObject parent, CMatPlot observable)
        {
            AssignParent(parent);
            Observable = observable;
            Tag = observable;
            Polygon.BorderDash.Thickness = 2;

            dimensions = new GphDimensionSet();
            dimensions.SingleObject = Points;
            dimensions[GphPosition.Left].WithZeroPoint = true;
            dimensions[GphPosition.Bottom].WithZeroPoint = true;
            dimensions.Visibility = GphVisibility.Display;
        }

        public CMatPlot Observable { get; private set; }

        private GphDimensionSet dimensions;

        protected override DoublePoint DoTransformPosition(DoublePoint position, bool applyraster)
        {
            if (applyraster)
            {
                return position.ApplyRaster(Observable.ParentProject.UnitSettings.ScaleRaster);
            }
            return position;
        }

        /// <summary>
        /// IsSelected is set here as a side effect, so the check for InsertPolygon mode also
        /// controls whether the dimensions render.
        /// </summary>
        protected override bool DoPermitEdit()
        {
            IsSelected = Observable.TryFindSomeParent(out CMatProjectContext projectContext) && projectContext.PlotMode == CMatPlotMode.InsertPolygon;
            return base.DoPermitEdit();
        }


        protected override void DoEdited(bool isMoved)
        {
            base.DoEdited(isMoved);

            // Snapshot of the drawn points. Two or fewer points produce no polygon, yet the mode
            // still resets to Move and the vertices are cleared.
            var points = Points.ToArray();
            WorkDispatcher.GetInstance().Invoke(() =>
            {
                if (points.Length > 2)
                {
                    Observable.AddPolygon(points);
                }
                Observable.ParentProject.ProjectContext.PlotMode = CMatPlotMode.Move;
                ClearVertices();
                IsSelected = false;
            });
        }
        protected override void DoRender(IGphOutput output)
        {
            base.DoRender(output);
            if (IsSelected)
            {
                dimensions.Render(output);
            }
        }
    }
}
