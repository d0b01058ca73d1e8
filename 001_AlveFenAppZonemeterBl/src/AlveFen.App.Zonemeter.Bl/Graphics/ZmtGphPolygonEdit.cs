/*
 * Edits an existing plot polygon on the drawing surface. It draws a caption with the polygon's
 * name at the centroid, and while the polygon is selected it also shows top and right dimension
 * lines. Graphic selection of the shape and of its vertex anchors is mirrored into the model's MVC
 * context. Dragging is allowed only while the owning project context is in Move mode. When a move
 * ends, the new points are handed to the work dispatcher to update the model, and Update pulls the
 * points and name back from the model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AlveFen.FFrx.Common;
using AlveFen.FFrx.Common.Objects;
using AlveFen.FFrx.Mvc;
using AlveFen.FFrx.Threading;
using AlveFen.Common.Graphics;
using AlveFen.Common.Geometry;
using AlveFen.App.Zonemeter.Controller;
using AlveFen.App.Zonemeter.Model;

namespace AlveFen.App.Zonemeter.Graphics
{
    public class ZmtGphPolygonEdit : GphPolygonEdit
    {
        private GphDimensionSet dimensions;
        private GphText caption;

        public ZmtGphPolygonEdit(ZmtPlotPolygon observable)
            : base(observable.Points)
        {
            Observable = observable;
            Tag = observable;
            Polygon.BorderDash.Thickness = 2;
            SelectionGroup = GetType().Name;

            dimensions = new GphDimensionSet(GphPosition.Top | GphPosition.Right);
            // Dimension lines are drawn for this shape's points on the top and right sides, each
            // including the zero point.
            dimensions.SingleObject = Points;
            dimensions[GphPosition.Top].WithZeroPoint = true;
            dimensions[GphPosition.Right].WithZeroPoint = true;
            dimensions.Visibility = GphVisibility.Display;
      
            caption = new GphText();
            caption.HorizontalAlignment = GphTextHorizontalAlignment.Center;
            caption.VerticalAlignment = GphTextVerticalAlignment.Center;

            // Fills the caption text and position before the first render.
            Update();
        }

        public ZmtPlotPolygon Observable {get;private set;}
        public override IEnumerable<MvcCommand> Commands
        {
            get { return ZmtAppController.GetInstance().Commands["PlotObject"]; }
        }

        public void Update()
        {
            Points = Observable.Points;
            caption.Text = Observable.Name;
            caption.Origin = Points.GetCentroid();
        }


        public override IEnumerable<MvcCommand> ChildCommands(GphObject child)
        {
            if (child is GphAnchorEdit) { return ZmtAppController.GetInstance().Commands["PlotPolygonVertex"]; }
            return base.ChildCommands(child);
        }

        protected override void DoSelectionChanged()
        {
            base.DoSelectionChanged();
            // Reports the graphic selection to the model's context so other observers follow it.
            Observable.MvcContext.UpdateSelection(Observable, IsSelected);
        }
        protected override void DoChildSelectionChanged(GphObject child)
        {
            base.DoChildSelectionChanged(child);
            var anchor = child as GphAnchorEdit;
            if (anchor != null)
            {
                // The vertex is matched by exact equality between its point and the anchor's
                // centroid; if none matches, the model selection is left unchanged.
                var vertex = Observable.Vertexes.Where(e => e.Point == anchor.Anchor.Centroid).SingleOrEverDefault();
                if (vertex != null)
                {
                    Observable.MvcContext.Select(vertex, child.IsSelected);
                }
            }
        }
        protected override DoublePoint DoTransformPosition(DoublePoint position, bool applyraster)
        {
            if (applyraster)
            {
                // With raster on, positions snap to the project's ScaleRaster; otherwise they pass
                // through unchanged.
                return position.ApplyRaster(Observable.ParentPlot.ParentProject.UnitSettings.ScaleRaster);
            }
            else
            {
                return position;
            }
        }
        protected override bool DoPermitEdit()
        {
            ZmtProjectContext ct;
            // Editing needs the base permission plus a parent project context in Move mode;
            // without such a context it is refused.
            return base.DoPermitEdit() && Observable.TryFindSomeParent<ZmtProjectContext>(out ct) && ct.PlotMode == ZmtPlotMode.Move;
        }
        protected override bool DoPermitChildEdit(GphObject child)
        {
            // Vertex edits follow the same Move-mode rule as the whole shape.
            return DoPermitEdit() && base.DoPermitChildEdit(child);
        }
        protected override void DoProcessEdit(DoublePoint position, GphScale scale)
        {
            base.DoProcessEdit(position, scale);
            // Keeps the caption centred while the shape is dragged.
            caption.Origin = Points.GetCentroid();
        }
        protected override void DoProcessChildEdit(GphObject child, DoublePoint position)
        {
            base.DoProcessChildEdit(child, position);
            caption.Origin = Points.GetCentroid();
        }
        protected override void DoEdited(bool isMoved)
        {
            base.DoEdited(isMoved);
            // Only a finished move writes back; the points are copied to an array first so the
            // queued action uses the positions from the end of the edit.
            if (!isMoved) { return; }
            var points = Points.ToArray<DoublePoint>();
            WorkDispatcher.GetInstance().Invoke(new Action(() => { Observable.ChangePoints(points); }));
        }
        protected override void DoRender(IGphOutput output)
        {
            base.DoRender(output);
            caption.Render(output);
            // The caption is always drawn, but the dimensions are drawn only while the shape is
            // selected.
            if (IsSelected) { dimensions.Render(output); }
        }
    }
}
