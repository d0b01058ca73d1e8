/*
 * Editable polygon graphic built from a polygon shape and two parallel child lists of anchors: one
 * per vertex and one edge handle per line. The vertex and edge lists are pushed, popped and
 * cleared together, so their counts match. Before each render, edge handle i is moved to the
 * centre of the i-th line from DoubleLine.GetLines. Dragging edge handle i moves vertex i and the
 * vertex before it, wrapping to the last vertex. Points is read live from the vertex centres;
 * assigning it stores the input as OriginPoints and rebuilds every anchor. Dragging the whole
 * shape shifts every vertex, and the handles are offered only while the shape is selected.
 */
using AlveFen.Common.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AlveFen.Common.Graphics
{
    public class GphPolygonEdit : GphObjectSet
    {
        private readonly GphObjectList<GphAnchorEdit> vertices;
        private readonly GphObjectList<GphAnchorEdit> edges;

        public GphPolygonEdit(IEnumerable<DoublePoint> points)
          : base()
        {
            vertices = new GphObjectList<GphAnchorEdit>(this) { Visibility = GphVisibility.Display };
            edges = new GphObjectList<GphAnchorEdit>(this) { Visibility = GphVisibility.Display };

            // The Points setter fills both lists, so they must exist before this assignment.
            Points = points;
            Polygon = new GphPolygon(Points);
            EditMode = GphEditMode.Move;
        }

        public GphPolygonEdit()
            : this(new DoublePoint[] { })
        { }

        public GphPolygon Polygon { get; private set; }
        public GphObjectSet<GphAnchorEdit> Vertices => vertices;
        public GphObjectSet<GphAnchorEdit> Edges => edges;
        public IEnumerable<DoublePoint> Points
        {
            get
            {
                // Lazy query that reflects current anchor positions on each enumeration.
                return vertices.Select(a => a.Centroid);
            }
            set
            {
                OriginPoints = value;
                ClearVertices();
                foreach (var p in OriginPoints)
                    PushVertex(p);
            }
        }

        public IEnumerable<DoublePoint> OriginPoints { get; private set; }

        protected GphAnchorEdit PushVertex(DoublePoint position)
        {
            // The edge handle gets no position here; RefreshEdges places it before rendering.
            var edge = new GphAnchorEdit();
            edge.Anchor.Style = GphAnchorStyle.Diamond;
            edges.Add(edge);
            var vertex = new GphAnchorEdit(position);
            vertices.Add(vertex);
            return vertex;
        }

        protected GphAnchorEdit PeekVertex()
        {
            return vertices.Peek();
        }

        protected GphAnchorEdit PopVertex()
        {
            // Edge and vertex are popped together to keep the two lists the same length.
            edges.Pop();
            return vertices.Pop();
        }

        protected void ClearVertices()
        {
            edges.Clear();
            vertices.Clear();
        }

        protected void RefreshEdges()
        {
            int i = 0;
            // Relies on the paired push and pop giving one edge handle per line index.
            foreach (var line in DoubleLine.GetLines(Points))
                edges.ItemFromIndex(i++).Centroid = line.Centroid;
        }

        protected override IEnumerable<GphObject> GetContent()
        {
            // Handle lists are passed only while selected; otherwise null is passed in their
            // place.
            return Polygon.ConcatSingle<GphObject>(IsSelected ? Vertices : null, true).ConcatSingle<GphObject>(IsSelected ? Edges : null, true);
        }

        protected override bool DoLocateEdit(DoublePoint position, GphScale scale)
        {
            return Points.IsPointInside(position, true, 12);
        }

        protected override void DoProcessEdit(DoublePoint position, GphScale scale)
        {
            // Moves by the pointer delta since the last edit position, for example last (5,5) and
            // now (8,4) shift every vertex by (3,-1).
            var dx = position.X - EditLastPosition.X;
            var dy = position.Y - EditLastPosition.Y;
            foreach (var vertex in vertices)
            {
                vertex.Centroid = new DoublePoint(vertex.Centroid.X + dx, vertex.Centroid.Y + dy);
            }
        }

        protected override void DoProcessChildEdit(GphObject child, DoublePoint position)
        {
            if (child is GphAnchorEdit edge)
            {
                // Vertex anchors are not in edges, so IndexOf returns -1 and dragging them changes
                // nothing here.
                int i = edges.IndexOf(edge);
                if (i >= 0)
                {
                    var dx = position.X - edge.EditLastPosition.X;
                    var dy = position.Y - edge.EditLastPosition.Y;
                    GphAnchorEdit vertex;
                    vertex = vertices.ElementAt(i);
                    vertex.Centroid = new DoublePoint(vertex.Centroid.X + dx, vertex.Centroid.Y + dy);
                    // With 4 vertices, edge 2 moves vertices 2 and 1, and edge 0 moves vertices 0
                    // and 3.
                    if (i > 0)
                        vertex = vertices.ElementAt(i - 1);
                    else
                        vertex = vertices.Last();
                    vertex.Centroid = new DoublePoint(vertex.Centroid.X + dx, vertex.Centroid.Y + dy);
                }
            }
        }

        protected override void DoRender(IGphOutput output)
        {
            // Edge handles are repositioned first so they follow vertices moved since the last
            // render.
            RefreshEdges();
            base.DoRender(output);
        }
    }
}
