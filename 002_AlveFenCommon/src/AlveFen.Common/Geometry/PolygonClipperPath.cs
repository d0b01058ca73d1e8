using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace AlveFen.Common.Geometry
{
    /// <summary>
    /// A node of a ring of polygon points. After <see cref="Intersect"/> the ring also holds the crossing
    /// points with another ring; each of them is linked to its twin node of the other ring (IntersectionSide).
    /// Enumerating a node walks its ring once, starting at the node.
    /// </summary>
    public class PolygonClipperPath : IEnumerable<PolygonClipperPath>
    {
        private readonly PolygonClipper clipper;
        private readonly List<PolygonClipperPath> ring;

        public PolygonClipperPath(PolygonClipper clipper, IEnumerable<DoublePoint> polygon)
        {
            this.clipper = clipper;
            ring = new List<PolygonClipperPath>();
            foreach (var point in polygon)
                ring.Add(ring.Count == 0 ? this : new PolygonClipperPath(this, point, true));
            // With an empty polygon the ring stays empty and Point keeps its default value.
            Point = polygon.FirstOrDefault();
            IsVertex = true;
        }

        private PolygonClipperPath(PolygonClipperPath head, DoublePoint point, bool isVertex)
        {
            clipper = head.clipper;
            ring = head.ring;
            Point = point;
            IsVertex = isVertex;
        }

        public DoublePoint Point { get; private set; }

        /// <summary>
        /// Whether the node is a point of the original polygon (and not a crossing inserted into an edge).
        /// </summary>
        public bool IsVertex { get; private set; }

        /// <summary>
        /// The twin node of the other ring at the same crossing point; null when the node is no crossing.
        /// </summary>
        public PolygonClipperPath IntersectionSide { get; private set; }

        /// <summary>
        /// IndexOf searches the ring, so each step costs a pass over it; the last node wraps to the
        /// first.
        /// </summary>
        public PolygonClipperPath Next => ring[(ring.IndexOf(this) + 1) % ring.Count];

        /// <summary>
        /// The search from Next walks the whole ring, so when this is the only crossing it returns
        /// this node again.
        /// </summary>
        public PolygonClipperPath NextIntersection => Next.AssociatedIntersection;

        /// <summary>
        /// The first crossing of the ring from this node on (this node itself when it is one).
        /// </summary>
        public PolygonClipperPath AssociatedIntersection => Intersections.FirstOrDefault();

        /// <summary>
        /// In ring order, starting at this node.
        /// </summary>
        public IEnumerable<PolygonClipperPath> Intersections => this.Where(n => n.IntersectionSide != null);

        /// <summary>
        /// This node and the following ones up to the next crossing.
        /// </summary>
        public IEnumerable<PolygonClipperPath> Segment => this.Take(1).Concat(this.Skip(1).TakeWhile(n => n.IntersectionSide == null));

        /// <summary>
        /// The direction in which the ring is walked; setting the other direction reverses the ring.
        /// </summary>
        public bool Clockwise
        {
            get { return ring.Select(n => n.Point).IsClockwise(); }
            set
            {
                // The shared list is reversed in place, so the direction changes for every node of
                // the ring; the twin links stay as they are.
                if (Clockwise != value)
                    ring.Reverse();
            }
        }

        /// <summary>
        /// Where the edge leaving this crossing runs: 1 inside the other ring's polygon, 0 on its border, -1 outside.
        /// </summary>
        public int SegmentSideFactor
        {
            get
            {
                // Valid only on a crossing; elsewhere IntersectionSide is null.
                var other = IntersectionSide.ring.Select(n => n.Point).ToList();
                // The crossing itself lies on the other border, so only a point past it along the
                // edge tells inside from outside.
                var middle = new DoubleLine(Point, Next.Point).Centroid;
                if (!other.IsPointInside(middle, out var onBorder, true, clipper.Precision))
                    return -1;
                return onBorder ? 0 : 1;
            }
        }

        /// <summary>
        /// Inserts the crossing and touching points of both rings into both rings and links them; returns their count.
        /// </summary>
        public int Intersect(PolygonClipperPath other)
        {
            // Snapshots taken before Insert clears and rebuilds the rings; the edge indices of the
            // hits refer to these lists.
            var mine = ring.ToList();
            var theirs = other.ring.ToList();
            var hits = new List<Hit>();
            var keys = new HashSet<string>();
            for (int i = 0; i < mine.Count; i++)
                for (int j = 0; j < theirs.Count; j++)
                    foreach (var hit in FindHits(mine, i, theirs, j))
                    {
                        // A hit is dropped when either ring already has a point at that edge and
                        // position, so each spot gets at most one twin; rounding to 10 places
                        // absorbs float noise.
                        string keyA = "a" + hit.EdgeA + ":" + Math.Round(hit.TA, 10), keyB = "b" + hit.EdgeB + ":" + Math.Round(hit.TB, 10);
                        if (keys.Contains(keyA) || keys.Contains(keyB))
                            continue;
                        keys.Add(keyA);
                        keys.Add(keyB);
                        hits.Add(hit);
                    }
            // Insert returns nodes in the order of the crossings it is given, so nodesA[k] and
            // nodesB[k] both belong to hits[k].
            var nodesA = Insert(mine, hits.Select(h => (h.EdgeA, h.TA, h.Point)).ToList());
            var nodesB = other.Insert(theirs, hits.Select(h => (h.EdgeB, h.TB, h.Point)).ToList());
            for (int k = 0; k < hits.Count; k++)
            {
                nodesA[k].IntersectionSide = nodesB[k];
                nodesB[k].IntersectionSide = nodesA[k];
            }
            // Touching points and shared vertices are counted as well as true crossings.
            return hits.Count;
        }

        public IEnumerator<PolygonClipperPath> GetEnumerator()
        {
            // Starts at this node and wraps, so every node is yielded exactly once.
            int start = ring.IndexOf(this);
            for (int i = 0; i < ring.Count; i++)
                yield return ring[(start + i) % ring.Count];
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        private struct Hit
        {
            public int EdgeA, EdgeB;
            public double TA, TB;
            public DoublePoint Point;
        }

        /// <summary>
        /// The points that edge i of ring a and edge j of ring b have in common, each with its position on both edges.
        /// </summary>
        private IEnumerable<Hit> FindHits(List<PolygonClipperPath> a, int i, List<PolygonClipperPath> b, int j)
        {
            // Edge i runs from point i to point i + 1; the last edge closes back to the first
            // point.
            DoublePoint a1 = a[i].Point, a2 = a[(i + 1) % a.Count].Point, b1 = b[j].Point, b2 = b[(j + 1) % b.Count].Point;
            // Precision counts decimals: Precision 6 gives eps 0.000001.
            double eps = Math.Pow(10, -clipper.Precision);
            // An edge of two equal points has no direction and cannot cross anything.
            if (a1 == a2 || b1 == b2)
                yield break;
            double dax = a2.X - a1.X, day = a2.Y - a1.Y, dbx = b2.X - b1.X, dby = b2.Y - b1.Y;
            // The cross product of both directions; near zero means the edges are parallel.
            double d = dax * dby - day * dbx;
            var found = new List<(double ta, double tb, DoublePoint p)>();
            if (Math.Abs(d) > eps)
            {
                double ex = b1.X - a1.X, ey = b1.Y - a1.Y;
                // ta and tb run from 0 at an edge's start to 1 at its end. Edge a (0,0)-(2,0) and
                // edge b (1,-1)-(1,1) give d = 4, ta = 0.5, tb = 0.5, point (1,0).
                double ta = (ex * dby - ey * dbx) / d, tb = (ex * day - ey * dax) / d;
                // The tolerance keeps hits just past an end point; Snap later puts them exactly on
                // it.
                if (ta > -eps && ta < 1 + eps && tb > -eps && tb < 1 + eps)
                    found.Add((ta, tb, new DoublePoint(a1.X + ta * dax, a1.Y + ta * day)));
            }
            else if (new DoubleLine(a1, a2).IntersectPoint(b1, true, clipper.Precision))
            {
                foreach (var p in new[] { b1, b2 })
                    found.Add((Position(a1, a2, p), Position(b1, b2, p), p));
                foreach (var p in new[] { a1, a2 })
                    found.Add((Position(a1, a2, p), Position(b1, b2, p), p));
                found.RemoveAll(f => f.ta < -eps || f.ta > 1 + eps || f.tb < -eps || f.tb > 1 + eps);
            }
            foreach (var (ta, tb, p) in found)
            {
                var hit = new Hit { EdgeA = i, TA = Snap(ta, eps), EdgeB = j, TB = Snap(tb, eps), Point = p };
                // a crossing at an end point is the vertex itself
                if (hit.TA == 0) hit.Point = a1;
                else if (hit.TA == 1) hit.Point = a2;
                else if (hit.TB == 0) hit.Point = b1;
                else if (hit.TB == 1) hit.Point = b2;
                // A hit at the end of an edge is moved to the start of the next, so one vertex
                // always keys and inserts as (edge, 0).
                if (hit.TA == 1) { hit.EdgeA = (i + 1) % a.Count; hit.TA = 0; }
                if (hit.TB == 1) { hit.EdgeB = (j + 1) % b.Count; hit.TB = 0; }
                yield return hit;
            }
        }

        /// <summary>
        /// Position of the point projected onto the line: from (0,0) to (4,0) the point (1,3) gives
        /// 0.25.
        /// </summary>
        private static double Position(DoublePoint from, DoublePoint to, DoublePoint point)
        {
            double dx = to.X - from.X, dy = to.Y - from.Y;
            return ((point.X - from.X) * dx + (point.Y - from.Y) * dy) / (dx * dx + dy * dy);
        }

        /// <summary>
        /// Values within eps of 0 or 1 become exact, so the equality tests on 0 and 1 hold.
        /// </summary>
        private static double Snap(double t, double eps)
        {
            return Math.Abs(t) <= eps ? 0 : Math.Abs(t - 1) <= eps ? 1 : t;
        }

        /// <summary>
        /// Builds the ring anew from its vertices and the crossings on their edges; returns the node of each crossing.
        /// </summary>
        private List<PolygonClipperPath> Insert(List<PolygonClipperPath> vertices, List<(int edge, double t, DoublePoint point)> crossings)
        {
            var nodes = new PolygonClipperPath[crossings.Count];
            // The ring is rebuilt in place with the existing vertex nodes, so their identity
            // stays.
            ring.Clear();
            for (int i = 0; i < vertices.Count; i++)
            {
                ring.Add(vertices[i]);
                // Crossings on edge i, in order along it.
                foreach (var k in Enumerable.Range(0, crossings.Count).Where(k => crossings[k].edge == i).OrderBy(k => crossings[k].t))
                {
                    // A crossing at position 0 is vertex i itself, which becomes the crossing node
                    // instead of a new one.
                    if (crossings[k].t == 0)
                        nodes[k] = vertices[i];
                    else
                        ring.Add(nodes[k] = new PolygonClipperPath(this, crossings[k].point, false));
                }
            }
            return nodes.ToList();
        }
    }
}
