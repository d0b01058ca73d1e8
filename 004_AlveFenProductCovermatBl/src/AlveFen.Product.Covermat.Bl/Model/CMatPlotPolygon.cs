/*
 * Polygon plot object whose points are stored in order as vertex child entities. InsertPoints adds
 * vertices, and ChangePoints turns a new point list into moves of the active vertices, added
 * vertices and deletions, inside one change and one undo step. Reactivating an existing polygon
 * recomputes the coverings that list it among their barrier objects.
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
    [DiscriminatorValue("Polygon", MetaUsage.All)]
    public class CMatPlotPolygon : CMatPlotObject
    {
        [OneToMany(true, MetaUsage.All)]
        [ReferenceTarget(typeof(CMatPlotPolygonVertex))]
        public IEnumerable<CMatPlotPolygonVertex> Vertexes { get; protected set; }

        [Component(MetaUsage.All)]
        public override IEnumerable<DoublePoint> Points
        {
            get { return Vertexes.Where(e => e.IsActive).Select(e => e.Point); } // deleted vertices stay in the list for undo
        }

        public void InsertPoints(IEnumerable<DoublePoint> points, MetaUsage usage = MetaUsage.Undo)
        {
            // One BeginChange/EndChange pair brackets all vertex inserts, so they form a single
            // change of the polygon with the given usage.
            BeginChange(usage);
            try
            {
                foreach (DoublePoint p in points)
                    MetaSession.InsertReferenceInstance<CMatPlotPolygonVertex>(this,
                        e => e.Point = p, -1);
            }
            finally
            {
                EndChange();
            }
        }

        public void ChangePoints(IEnumerable<DoublePoint> points, MetaUsage usage = MetaUsage.Undo)
        {
            // When CompareX returns true for the new and current points, nothing changes and no
            // undo step is opened.
            if (points.CompareX(Points))
                return;

            var undoManager = MvcContext?.UndoManager; // one undo step: the polygon editor calls it outside of a command
            undoManager?.BeginProcess();
            BeginChange(usage);
            try
            {
                // Only active vertices are reused; deleted vertices kept for undo are left
                // untouched.
                List<CMatPlotPolygonVertex> dest = Vertexes.Where(e => e.IsActive).ToList();
                List<DoublePoint> source = points.ToList();
                // Example: with 5 active vertices and 3 new points, the first 3 vertices are moved
                // and vertices 4 and 5 are deleted. With 3 vertices and 5 points, the 3 are moved,
                // InsertPoints adds points 4 and 5, and the loop stops.
                for (int i = 0; i < source.Count; i++)
                {
                    if (i < dest.Count)
                        dest[i].ChangePoint(source[i]);
                    else
                    {
                        // InsertPoints opens its own change nested inside this one, with the same
                        // usage.
                        InsertPoints(points.Skip(i), usage);
                        break;
                    }
                }
                for (int i = source.Count; i < dest.Count; i++)
                    dest[i].Delete();
            }
            finally
            {
                EndChange();
                undoManager?.EndProcess();
            }
        }

        protected override void DoActiveChanged(bool isNew)
        {
            base.DoActiveChanged(isNew);

            // New polygons and deactivations skip this step; only an existing polygon that becomes
            // active again makes the coverings that use it as a barrier recompute.
            if (!isNew && IsActive)
                foreach (CMatCovering o in ParentPlot.ParentProject.Coverings)
                    if (o.BarrierObjects.Contains(this))
                        o.Compute();
        }
    }
}
