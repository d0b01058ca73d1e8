/*
 * Groups the coverings of one plot layer into a drawable set, with a dimension set over all their
 * polygon points. Coverings are added, rebuilt or removed through UpdateCovering, which the owning
 * plot forwards, and are kept sorted by descending attached-object position. The content also
 * includes the parent plot's objects, found through the nearest CMatGphPlot above this layer.
 * Rendering draws the dimensions after the base content.
 */
using System.Collections.Generic;
using System.Linq;

using AlveFen.FFrx.Mvc;

using AlveFen.Common.Geometry;
using AlveFen.Common.Graphics;

using AlveFen.Product.Covermat.Model;

namespace AlveFen.Product.Covermat.Graphics
{
    public class CMatGphPlotLayer : GphObjectSet
    {
        private GphDimensionSet dimensions;

        public CMatGphPlotLayer(CMatPlotLayer observable)
        {
            this.Observable = observable;
            this.Tag = observable;

            this.Coverings = new GphObjectList<CMatGphCovering>(this);

            this.IsObservableSelected = false;

            this.dimensions = new GphDimensionSet();
            // The query is deferred, so the dimensions follow the coverings present at render
            // time. Cast<GphPolygon> holds because a covering adds only polygons to its Objects.
            this.dimensions.MultipleObjects = this.Coverings.SelectMany(c => c.Objects.Cast<GphPolygon>()).Select(o => o.Points);
            this.dimensions.Visibility = GphVisibility.Display;
        }

        public CMatPlotLayer Observable { get; private set; }

        public bool IsObservableSelected { get; set; }

        //  Objects

        public GphObjectList<GphObject> Objects
        {
            get
            {
                // Returns null while the layer has no plot above it, and GetContent then shows
                // only the coverings.
                if (this.TryFindSomeParent<CMatGphPlot>(out var parent))
                {
                    return parent.Objects;
                }
                else
                {
                    return null;
                }
            }
        }

        //  Coverings

        public GphObjectList<CMatGphCovering> Coverings { get; private set; }

        //  Services

        public static int Compare(CMatGphPlotLayer left, CMatGphPlotLayer right)
        {
            // Sorts ascending by model layer position, the opposite direction from
            // CMatGphCovering.Compare.
            return left.Observable.Position.CompareTo(right.Observable.Position);
        }

        public void UpdateCovering(CMatCovering observable, MvcObservableStatus status)
        {
            // A covering that belongs to another layer leaves this one untouched, with no sort and
            // no refresh.
            if (this.Observable == observable.ParentLayer)
            {
                switch (status)
                {
                    case MvcObservableStatus.Add:
                        this.Coverings.Add(new CMatGphCovering(observable));
                        break;

                    case MvcObservableStatus.Refresh: 
                        // A refresh rebuilds the graphic only if one was already present; an
                        // unknown covering is not added here.
                        if (this.Coverings.TryFindAndRemove(observable))
                        {
                            this.Coverings.Add(new CMatGphCovering(observable));
                        }
                        break;

                    case MvcObservableStatus.Remove:
                        this.Coverings.TryFindAndRemove(observable);
                        break;
                }

                // Re-sorting after each change places new coverings by position instead of at the
                // end of the list.
                this.Coverings.Sort(CMatGphCovering.Compare);

                this.Coverings.Refresh();
            }
        }
        //  Overrides

        protected override IEnumerable<GphObject> GetContent()
        {
            var objects = this.Coverings.Cast<GphObject>();

            if (this.Objects != null)
            {
                objects = objects.Union(this.Objects);
            }

            return objects;
        }

        protected override void DoRender(IGphOutput output)
        {
            // The dimensions render after the base content, so they are drawn over the coverings
            // and objects.
            base.DoRender(output);

            this.dimensions.Render(output);
        }
    }
}
