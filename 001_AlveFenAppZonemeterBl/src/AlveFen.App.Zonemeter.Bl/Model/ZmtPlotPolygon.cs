/*
 * Stores a polygon plot object as an ordered list of vertex records and exposes the active ones as
 * its points. InsertPoints appends vertices inside one change. ChangePoints moves the existing
 * vertices in order, appends any extra points and deletes surplus vertices, so the vertex records
 * are reused rather than rebuilt.
 */
using System.Collections.Generic;
using System.Linq;

using AlveFen.FFrx.Common;
using AlveFen.FFrx.Common.Attributes;

using AlveFen.Common.Geometry;

namespace AlveFen.App.Zonemeter.Model
{
    [Entity(MetaUsage.All)]
    [DiscriminatorValue("Polygon", MetaUsage.All)]
    public class ZmtPlotPolygon : ZmtPlotObject
    {
        [OneToMany(true, MetaUsage.All)]
        [ReferenceTarget(typeof(ZmtPlotPolygonVertex))]
        public IEnumerable<ZmtPlotPolygonVertex> Vertexes { get; protected set; }

        public override IEnumerable<DoublePoint> Points
        {
            // Vertexes may hold inactive records, so only the active ones form the outline.
            get { return this.Vertexes.Where(e => e.IsActive).Select(e => e.Point); }
        }

        public void InsertPoints(IEnumerable<DoublePoint> points)
        {
            // A single BeginChange/EndChange pair wraps all inserts, so the batch counts as one
            // change of the polygon.
            this.BeginChange(MetaUsage.Undo);
            try
            {
                foreach (DoublePoint p in points)
                {
                    this.MetaSession.InsertReferenceInstance<ZmtPlotPolygonVertex>(this, e => e.Point = p, -1);
                }
            }
            finally
            {
                this.EndChange();
            }
        }

        /// <summary>
        /// Moves the vertexes to the points, as one undo step (the polygon editor calls it outside of a command).
        /// </summary>
        public void ChangePoints(IEnumerable<DoublePoint> points)
        {
            // Equal point sequences return here, before any undo process or change is opened.
            if (points.SequenceEqual(this.Points))
            {
                return;
            }

            var undoManager = this.MvcContext?.UndoManager;
            undoManager?.BeginProcess();
            this.BeginChange(MetaUsage.Undo);
            try
            {
                // Example: with 4 vertices and 6 points, vertices 0–3 move, points 4–5 are
                // appended and the loop breaks. With 4 vertices and 2 points, vertices 0–1 move
                // and 2–3 are deleted below.
                List<ZmtPlotPolygonVertex> dest = this.Vertexes.Where(e => e.IsActive).ToList();
                List<DoublePoint> source = points.ToList();
                for (int i = 0; i < source.Count; i++)
                {
                    if (i < dest.Count)
                    {
                        dest[i].ChangePoint(source[i]);
                    }
                    else
                    {
                        // Skip(i) appends every remaining point in one call, so the loop must stop
                        // right after it.
                        this.InsertPoints(source.Skip(i));
                        break;
                    }
                }
                // This runs only when there are fewer points than vertices; otherwise source.Count
                // is at least dest.Count.
                for (int i = source.Count; i < dest.Count; i++)
                {
                    dest[i].Delete();
                }
            }
            finally
            {
                // The calls close in the reverse order of opening: the change first, then the undo
                // process.
                this.EndChange();
                undoManager?.EndProcess();
            }
        }
    }
}
