/*
 * Stores one polygon vertex and walks its sibling vertices as a ring. A point change or an
 * activation change of a vertex also opens and closes a change on the parent polygon, so the
 * polygon's change encloses the vertex's.
 */
using System.Collections.Generic;
using System.Linq;

using AlveFen.FFrx.Common;
using AlveFen.FFrx.Common.Attributes;

using AlveFen.Common.Geometry;
using AlveFen.Common.Objects;

namespace AlveFen.App.Zonemeter.Model
{
    [Entity(MetaUsage.All)]
    public class ZmtPlotPolygonVertex : DataObject
    {
        public ZmtPlotPolygonVertex Prior
        {
            get
            {
                IList<ZmtPlotPolygonVertex> items = this.SiblingVertices.ToList();
                int index = items.IndexOf(this);
                // The ring wraps, so the first vertex's prior is the last. A vertex not found
                // among its siblings (index -1) returns itself.
                if (index == 0)
                    return items[items.Count - 1];
                else if (index > 0)
                    return items[index - 1];
                return this;
            }
        }

        public ZmtPlotPolygonVertex Next
        {
            get
            {
                IList<ZmtPlotPolygonVertex> items = this.SiblingVertices.ToList();
                int index = items.IndexOf(this);
                // The last vertex wraps to the first. A vertex that is not found (index -1) gets
                // items[0] when any sibling exists, and itself when there are none.
                if (index < items.Count - 1)
                    return items[index + 1];
                else if (index >= 0)
                    return items[0];
                return this;
            }
        }

        [Component(MetaUsage.All)]
        public DoublePoint Point { get; set; }

        [ManyToOne(false, MetaUsage.Internal)]
        public ZmtPlotPolygon ParentPolygon => this.Parent as ZmtPlotPolygon;

        private IEnumerable<ZmtPlotPolygonVertex> SiblingVertices => this.GetSiblingItems(true).Cast<ZmtPlotPolygonVertex>();

        public bool ChangePoint(DoublePoint point)
        {
            // Returns whether the point changed; an equal point records no undo change.
            if (point != this.Point)
            {
                this.Change(() => this.Point = point, MetaUsage.Undo);
                return true;
            }
            return false;
        }

        protected override void DoActiveChanged(bool isNew)
        {
            base.DoActiveChanged(isNew);

            // Activating or deleting a vertex changes the polygon's outline, so the polygon is
            // marked as changed.
            this.ParentPolygon.Change();
        }

        protected override void AfterBeginChange()
        {
            base.AfterBeginChange();

            // A moved vertex changes its polygon (also when an undo moves it back).
            this.ParentPolygon?.BeginChange();
        }

        protected override void BeforeEndChange()
        {
            base.BeforeEndChange();

            // Ends the polygon change opened in AfterBeginChange, keeping both calls paired.
            this.ParentPolygon?.EndChange();
        }
    }
}
