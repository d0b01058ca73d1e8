/*
 * Vertex of a polygon, treated as a ring: Prior and Next wrap around the sibling list, and each
 * vertex exposes its own point and the next one's, so it carries the edge that starts at it. A
 * change on a vertex is spread to its prior vertex, whose edge ends here, and to the parent
 * polygon. AfterBeginChange opens those changes and BeforeEndChange closes them. The two flags
 * record which of these changes this vertex opened.
 */
namespace AlveFen.Product.Covermat.Model
{
    using AlveFen.Common;
    using AlveFen.Common.Geometry;
    using AlveFen.Common.Objects;
    using AlveFen.FFrx.Common;
    using AlveFen.FFrx.Common.Attributes;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    [Entity(MetaUsage.All)]
    public class CMatPlotPolygonVertex : DataObject
    {
        /// <summary>
        /// True while this vertex holds an open change on its Prior; the next vertex reads it to
        /// stop the change from running on around the ring.
        /// </summary>
        private bool priorChange = false;
        /// <summary>
        /// True while this vertex holds an open change on its parent polygon.
        /// </summary>
        private bool polygonChange = false;

        public CMatPlotPolygonVertex Prior
        {
            get
            {
                IList<CMatPlotPolygonVertex> items = SiblingVertices.ToList();
                int index = items.IndexOf(this);
                // The first vertex wraps to the last; a single vertex is its own prior, and a
                // vertex missing from the list returns itself.
                if (index == 0)
                    return items[items.Count - 1];
                else if (index > 0)
                    return items[index - 1];
                return this;
            }
        }

        public CMatPlotPolygonVertex Next
        {
            get
            {
                IList<CMatPlotPolygonVertex> items = SiblingVertices.ToList();
                int index = items.IndexOf(this);
                // The last vertex has index Count-1 and wraps to the first; a single vertex is its
                // own next.
                if (index < items.Count - 1)
                    return items[index + 1];
                else if (index >= 0)
                    return items[0];
                return this;
            }
        }

        [Column(XtDataType.Int32, MetaUsage.All)]
        public int Position
        {
            // One-based: the first vertex has Position 1.
            get { return SiblingVertices.IndexOf(this) + 1; }
        }

        [Component(MetaUsage.All)]
        public DoublePoint Point { get; set; }

        [Component("Next", MetaUsage.Internal)]
        public DoublePoint NextPoint
        {
            get
            {
                // NextPoint is the end point of the edge that starts at this vertex.
                return Next.Point;
            }
        }

        [ManyToOne(false, MetaUsage.Internal)]
        public CMatPlotPolygon ParentPolygon { get { return Parent as CMatPlotPolygon; } }

        private IEnumerable<CMatPlotPolygonVertex> SiblingVertices
        {
            get { return GetSiblingItems(true).Cast<CMatPlotPolygonVertex>(); }
        }

        public override void RefreshObserver(object details = null)
        {
            base.RefreshObserver(details);
            // While this vertex holds a change on its prior, the prior is refreshed too, because
            // the prior's NextPoint is this vertex's Point.
            if (priorChange)
                Prior.RefreshObserver(details);
        }

        public bool ChangePoint(DoublePoint point, MetaUsage usage = MetaUsage.Undo)
        {
            // An equal point returns false without opening a change; otherwise the point is set
            // inside a change, so the prior vertex and the polygon also enter a change through
            // AfterBeginChange.
            if (point != Point)
            {
                BeginChange(usage);
                try
                {
                    Point = point;
                }
                finally
                {
                    EndChange();
                }
                return true;
            }
            return false;
        }

        protected override void DoActiveChanged(bool isNew)
        {
            base.DoActiveChanged(isNew);

            // Adding or removing a vertex changes the polygon's Points, so the polygon is marked
            // changed and vertex positions are renumbered.
            ParentPolygon.Change();
            RefreshSiblingItems(true, true);
        }

        protected override void AfterBeginChange()
        {
            base.AfterBeginChange();

            // Skipped when the vertex is alone (it is its own Prior), when it already holds its
            // prior, or when the next vertex holds a change on this one. Example with vertices A,
            // B, C: changing B sets B's flag and opens A's change; A then sees that its Next, B,
            // holds the flag and does not go on to C.
            if ((Prior != this) && !priorChange && !Next.priorChange)
            {
                // The flag is set before Prior.BeginChange, so the prior's own AfterBeginChange
                // already sees it and does not chain further.
                priorChange = true;
                Prior.BeginChange(ChangeUsage);
                // Without a parent polygon only the prior vertex enters the change.
                if (ParentPolygon != null)
                {
                    polygonChange = true;
                    ParentPolygon.BeginChange(ChangeUsage);
                }
            }
        }

        protected override void BeforeEndChange()
        {
            base.BeforeEndChange();

            if (priorChange)
            {
                // Each flag is cleared before its EndChange, so it is already false if that call
                // leads back into this vertex.
                priorChange = false;
                Prior.EndChange();
            }
            if (polygonChange)
            {
                polygonChange = false;
                ParentPolygon.EndChange();
            }
        }
    }
}
