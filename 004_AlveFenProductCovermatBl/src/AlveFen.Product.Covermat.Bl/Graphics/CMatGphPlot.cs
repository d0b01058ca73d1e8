/*
 * Keeps the graphics of one plot in step with its model. Each plot-object, layer or covering
 * notification adds, refreshes or removes the matching graphic, then re-sorts and refreshes the
 * affected list. Only the selected layer is drawn, together with the polygon-insert tool and the
 * plot's editable polygons. While an edit is moving, all layers are hidden, and they are shown
 * again once the edit ends.
 */
using System.Collections.Generic;
using System.Linq;

using AlveFen.FFrx.Mvc;
using AlveFen.FFrx.Threading;

using AlveFen.Common.Geometry;
using AlveFen.Common.Graphics;

using AlveFen.Product.Covermat.Model;

namespace AlveFen.Product.Covermat.Graphics
{
    public class CMatGphPlot : GphObjectSet
    {
        public CMatGphPlot(CMatPlot observable)
        {
            this.Observable = observable;

            // PolygonInsert is created once per plot and is always the first item of the content.
            this.PolygonInsert = new CMatGphPolygonInsert(this, this.Observable);

            this.Objects = new GphObjectList<GphObject>(this);

            this.Layers = new GphObjectList<CMatGphPlotLayer>(this);
        }

        public CMatPlot Observable { get; private set; }

        public CMatGphPolygonInsert PolygonInsert { get; private set; }

        public GphObjectList<GphObject> Objects { get; private set; }

        //  Layers

        public GphObjectList<CMatGphPlotLayer> Layers { get; private set; }

        /// <summary>
        /// The layer whose IsObservableSelected flag is set, which only the Select and UnSelect
        /// cases of UpdateLayer change; when no layer is flagged, GetContent draws no layer.
        /// </summary>
        public CMatGphPlotLayer SelectedLayer => this.Layers.Where(l => l.IsObservableSelected).SingleOrEverDefault();

        //  Services

        public void UpdateObject(CMatPlotObject observable, MvcObservableStatus status)
        {
            // Add and Refresh handle only polygons and throw InvalidOperationException for any
            // other plot object. Remove takes whatever graphic FindAndRemove matches to the
            // observable, of any type.
            switch (status)
            {
                case MvcObservableStatus.Add:
                    if (observable is CMatPlotPolygon)
                    {
                        this.Objects.Add(new CMatGphPolygonEdit(observable as CMatPlotPolygon));
                    }
                    else
                    {
                        throw new System.InvalidOperationException("Unknown Plot-Object!");
                    }
                    break;

                case MvcObservableStatus.Refresh:
                    // A refresh copies the new points into the existing edit graphic instead of
                    // building a new one.
                    if (observable is CMatPlotPolygon)
                    {
                        (this.Objects.Find(observable) as CMatGphPolygonEdit).Points = observable.Points;
                    }
                    else
                    {
                        throw new System.InvalidOperationException("Unknown Plot-Object!");
                    }
                    break;

                case MvcObservableStatus.Remove:
                    this.Objects.FindAndRemove(observable);
                    break;

            }

            this.Objects.SortByTag<CMatPlotObject>((x, y) => (y.Position - x.Position)); // Position 1 (the front) drawn last, located first

            // Runs after every status, Remove included, so the list redraws in its new order.
            this.Objects.Refresh();
        }

        public void UpdateLayer(CMatPlotLayer observable, MvcObservableStatus status)
        {
            // Every case ends with a re-sort by layer position, so a refreshed layer moves to its
            // new place in the list.
            switch (status)
            {
                case MvcObservableStatus.Add:
                    this.Layers.Add(new CMatGphPlotLayer(observable));
                    break;

                case MvcObservableStatus.Refresh:
                    var refreshed = this.Layers.Find(observable); // the same graphic: a new one would lose the layer's selection and coverings
                    this.Layers.FindAndRemove(observable);
                    this.Layers.Add(refreshed);
                    break;

                case MvcObservableStatus.Remove:
                    this.Layers.FindAndRemove(observable);
                    break;

                // SelectedLayer reads this flag, so selecting a layer decides which one GetContent
                // draws.
                case MvcObservableStatus.Select:
                case MvcObservableStatus.UnSelect:
                    this.Layers.Find(observable).IsObservableSelected = (status == MvcObservableStatus.Select);
                    break;
            }

            this.Layers.Sort(CMatGphPlotLayer.Compare);

            this.Layers.Refresh();
        }

        public void UpdateCovering(CMatCovering observable, MvcObservableStatus status)
        {
            // A covering whose parent layer has no graphic here is ignored. The layer's own
            // UpdateCovering checks the parent again.
            if (this.Layers.TryFind(observable.ParentLayer, out var parentLayer))
            {
                parentLayer.UpdateCovering(observable, status);
            }
        }

        //  Overrides

        protected override IEnumerable<GphObject> GetContent()
        {
            var objects = this.PolygonInsert.AsSingle().Cast<GphObject>();

            // Layers.Visibility is None during a move edit, which hides the selected layer until
            // DoEdited sets it back to All.
            if ((this.SelectedLayer != null) && (this.Layers.Visibility > GphVisibility.None))
            {
                objects = objects.Union(this.SelectedLayer.AsSingle());
            }

            // Union keeps first occurrences, so the order is insert tool, then selected layer,
            // then plot objects.
            objects = objects.Union(this.Objects);

            return objects;
        }

        protected override bool DoHandleTake(DoublePoint position, GphScale scale)
        {
            // A take that locates nothing clears the selection of every child before the base
            // handling runs.
            if (!this.DoHandleLocate(position, scale))
            {
                this.UnSelectChildren(null);
            }

            return base.DoHandleTake(position, scale);
        }

        protected override bool DoHandleMove(DoublePoint position, GphScale scale)
        {
            // Layers are hidden only while an edit is active, so plain pointer moves leave them
            // visible.
            if (this.IsEditing) { this.Layers.Visibility = GphVisibility.None; }

            return base.DoHandleMove(position, scale);
        }

        protected override void DoEdited(bool isMoved)
        {
            // Undoes the hiding done in DoHandleMove by setting all layers visible through
            // WorkDispatcher's Invoke.
            WorkDispatcher.GetInstance().Invoke(() => { this.Layers.Visibility = GphVisibility.All; });

            base.DoEdited(isMoved);
        }
    }
}
