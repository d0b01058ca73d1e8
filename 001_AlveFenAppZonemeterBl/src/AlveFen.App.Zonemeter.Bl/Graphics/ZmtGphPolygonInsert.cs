/*
 * Draws a new polygon on a plot. While the project context is in InsertPolygon mode, the tool is
 * selected, accepts vertices, and shows top and right dimensions of the points placed so far. When
 * editing ends, an action on the work dispatcher adds the polygon to the plot if it has at least
 * three points. That action then clears the vertices, deselects the tool and returns the context
 * to Move mode.
 */
using System;
using System.Linq;
using AlveFen.Common.Graphics;
using AlveFen.Common.Geometry;
using AlveFen.App.Zonemeter.Controller;  
using AlveFen.App.Zonemeter.Model;
using AlveFen.FFrx.Threading;

namespace AlveFen.App.Zonemeter.Graphics
{
    public class ZmtGphPolygonInsert : GphPolygonInsert
    {
        GphDimensionSet
            dimensions;
        public ZmtGphPolygonInsert(GphObject parent, ZmtPlot observable)
        {
            AssignParent(parent);
            Observable = observable;
            Tag = observable;
            Polygon.BorderDash.Thickness = 2;

            dimensions = new GphDimensionSet(GphPosition.Top | GphPosition.Right);
            dimensions.SingleObject = Points;
            dimensions[GphPosition.Top].WithZeroPoint = true;
            dimensions[GphPosition.Right].WithZeroPoint = true;
            dimensions.Visibility = GphVisibility.Display;
        }

        public ZmtPlot Observable {get;private set;}

        protected override DoublePoint DoTransformPosition(DoublePoint position, bool applyraster)
        {
            if (applyraster)
                return position.ApplyRaster(Observable.ParentProject.UnitSettings.ScaleRaster);
            else
                return position;
        }
        protected override bool DoPermitEdit()
        {
            ZmtProjectContext ct;
            // Selection is recomputed from the mode on every permission check, so leaving
            // InsertPolygon mode deselects the tool.
            IsSelected = Observable.TryFindSomeParent<ZmtProjectContext>(out ct) && ct.PlotMode == ZmtPlotMode.InsertPolygon;
            return base.DoPermitEdit();
        }
        protected override void DoEdited(bool isMoved)
        {
            base.DoEdited(isMoved);
            var points = Points.ToArray<DoublePoint>();
            WorkDispatcher.GetInstance().Invoke(new Action(() =>
                {
                    // For example, two clicks give two points and no polygon is added; the
                    // clearing and the switch back to Move happen in every case.
                    if (points.Count() > 2) { Observable.AddPolygon(points); }  // nur sinnvolle Polygone
                    ClearVertices();
                    IsSelected = false;
                    Refresh() ;
                    Observable.ParentProject.ProjectContext.PlotMode = ZmtPlotMode.Move;
                }));
        }
        protected override void DoRender(IGphOutput output)
        {
            base.DoRender(output);
            if (IsSelected) { dimensions.Render(output); }
        }
    }
}
