/*
 * Adapts the generic polygon editor to an existing plot polygon. It filters commands from the main
 * view model, mirrors graphical selection into the MVC context, snaps positions to the project's
 * raster, and allows editing only in Move mode. Moved points are written back to the model on the
 * work dispatcher. Dimension lines are drawn only while the polygon is selected.
 */
using AlveFen.Common.Geometry;
using AlveFen.Common.Graphics;
using AlveFen.FFrx.Common.Objects;
using AlveFen.FFrx.Mvc;
using AlveFen.FFrx.Threading;
using AlveFen.Product.Covermat.Controller;
using AlveFen.Product.Covermat.Model;
using AlveFen.Product.Covermat.ViewModel;
using System.Collections.Generic;
using System.Linq;

namespace AlveFen.Product.Covermat.Graphics
{
    public class CMatGphPolygonEdit : GphPolygonEdit
    {
        public CMatGphPolygonEdit(CMatPlotPolygon observable) : base(observable.Points)
        {
            Observable = observable;
            Tag = observable;
            Polygon.BorderDash.Thickness = 2;
            // Using the type name as the selection group places all polygon editors in one
            // selection group.
            SelectionGroup = GetType().Name;

            dimensions = new GphDimensionSet();
            dimensions.SingleObject = Points;
            dimensions[GphPosition.Left].WithZeroPoint = true;
            dimensions[GphPosition.Bottom].WithZeroPoint = true;
            dimensions.Visibility = GphVisibility.Display;
        }

        public CMatPlotPolygon Observable { get; private set; }
        public override IEnumerable<MvcCommand> Commands
        {
            get
            {
                return CMatMainViewModel.GetInstance().Commands[nameof(CMatProjectContext.PlotObject)].Where(c => c.IsVisible);
            }
        }

        /// <summary>
        /// Vertex handles get the visible PlotPolygonVertex commands, edges get null, and any other
        /// child falls back to the base commands.
        /// </summary>
        public override IEnumerable<MvcCommand> ChildCommands(GphObject child)
        {
            if (Vertices.Contains(child))
            {
                return CMatMainViewModel.GetInstance().Commands[nameof(CMatProjectContext.PlotPolygonVertex)].Where(c => c.IsVisible);
            }
            else if (Edges.Contains(child))
            {
                return null;
            }
            else
            {
                return base.ChildCommands(child);
            }
        }


        private GphDimensionSet dimensions;

        /// <summary>
        /// Selecting or deselecting the whole polygon also clears every vertex selection in the
        /// model and every vertex and edge handle, so no stale child selection survives.
        /// </summary>
        protected override void DoSelectionChanged()
        {
            base.DoSelectionChanged();

            Observable.MvcContext.UpdateSelection(Observable, this.IsSelected);
            Observable.MvcContext.UnSelectAll(typeof(CMatPlotPolygonVertex));
            Vertices.UnSelectChildren();
            Edges.UnSelectChildren();
        }

        /// <summary>
        /// The model vertex is matched by exact equality between its Point and the anchor's
        /// centroid. If no vertex matches, or the child is not a selected vertex, all vertex
        /// selections are cleared. Selecting a vertex also clears edge selections.
        /// </summary>
        protected override void DoChildSelectionChanged(GphObject child)
        {
            base.DoChildSelectionChanged(child);

            CMatPlotPolygonVertex vertex;
            if (Vertices.Contains(child) && (child.IsSelected) && (child is GphAnchorEdit anchor))
            {
                vertex = Observable.Vertexes.Where(e => e.Point == anchor.Anchor.Centroid).FirstOrDefault();
            }
            else
            {
                vertex = null;
            }
            
            if (vertex != null)
            {
                Observable.MvcContext.UpdateSelection(vertex, true);
            }
            else {
                Observable.MvcContext.UnSelectAll(typeof(CMatPlotPolygonVertex));
                Vertices.UnSelectChildren();
            }

            if (Vertices.Contains(child) && (child.IsSelected))
            {
                Edges.UnSelectChildren();
            }

        }

        /// <summary>
        /// When applyraster is true, the position is snapped to the ScaleRaster of the plot's
        /// parent project; otherwise it passes through unchanged.
        /// </summary>
        protected override DoublePoint DoTransformPosition(DoublePoint position, bool applyraster)
        {
            if (applyraster)
            {
                return position.ApplyRaster(Observable.ParentPlot.ParentProject.UnitSettings.ScaleRaster);
            }
            return position;
        }

        protected override bool DoPermitEdit()
        {
            // Editing requires the base permission, a CMatProjectContext ancestor of the model
            // polygon, and that context being in Move mode.
            return base.DoPermitEdit() && Observable.TryFindSomeParent(out CMatProjectContext projectContext) && projectContext.PlotMode == CMatPlotMode.Move;
        }

        protected override bool DoPermitChildEdit(GphObject child)
        {
            return DoPermitEdit() && base.DoPermitChildEdit(child);
        }
        /// <summary>
        /// The points are copied to an array before dispatching, so the model receives the
        /// positions as they were when the edit ended. Edits that did not move anything do not
        /// touch the model.
        /// </summary>
        protected override void DoEdited(bool isMoved)
        {
            base.DoEdited(isMoved);

            if (isMoved) {
                var points = Points.ToArray();
                WorkDispatcher.GetInstance().Invoke(() =>
                {
                    Observable.ChangePoints(points);
                });
            }
           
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
