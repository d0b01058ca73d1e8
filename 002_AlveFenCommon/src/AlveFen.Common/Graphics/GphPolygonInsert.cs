/*
 * Polygon edit used to draw a new polygon click by click. It starts selected with edge handles
 * hidden. Each click pushes a vertex, and later pointer positions drag the newest one. Finishing
 * drops the newest vertex if it lies close to the previous one, and the shape itself is never
 * hit-tested.
 */
using System.Linq;
using AlveFen.Common.Geometry;

namespace AlveFen.Common.Graphics
{
    public class GphPolygonInsert : GphPolygonEdit
    {
        private GphAnchorEdit activeAnchor;

        public GphPolygonInsert()
            : base()
        {
            EditMode = GphEditMode.ClickSeries;
            IsSelected = true;
            Edges.Visibility = GphVisibility.None;
        }

        public override bool IsLocateable => false;

        protected override bool DoLocateEdit(DoublePoint position, GphScale scale)
        {
            return false;
        }

        protected override void DoProcessEdit(DoublePoint position, GphScale scale)
        {
            activeAnchor = PushVertex(position);
        }

        protected override void DoContinueProcessEdit(DoublePoint position, GphScale scale)
        {
            activeAnchor.Anchor.Centroid = position;
        }

        protected override void DoFinalizeEdit(GphScale scale)
        {
            var previous = Vertices.Reverse().ElementAtOrDefault(1);   // the vertex placed before the last click
            // The tolerance is 0.1 inch converted back through the scale, and PopVertex removes
            // the matching edge handle too.
            if (previous != null && activeAnchor.Centroid.Compare(previous.Centroid, scale.ConvertBackSizeForOutput(0.1, SizeUnitId.inch)))
            {
                PopVertex();
            }
        }
    }
}
