/*
 * Wraps an anchor as an editable graphic. It hit-tests a square around the anchor's centroid and
 * moves the centroid by each drag step.
 */
using AlveFen.Common.Geometry;
using System;

namespace AlveFen.Common.Graphics
{
    /// <summary>
    /// An anchor that can be selected and dragged, e.g. a vertex or an edge of a polygon being edited.
    /// </summary>
    public class GphAnchorEdit : GphObject
    {
        public GphAnchorEdit(DoublePoint position)
        {
            Anchor = new GphAnchor() { Centroid = position };
            // Registering this object as the anchor's parent lets the anchor's Refresh reach this
            // object.
            Anchor.AssignParent(this);
            EditMode = GphEditMode.Move;
        }

        public GphAnchorEdit()
            : this(new DoublePoint())
        { }

        public GphAnchor Anchor { get; private set; }

        public DoublePoint Centroid
        {
            get { return Anchor.Centroid; }
            set { Anchor.Centroid = value; }
        }

        protected override bool DoLocateEdit(DoublePoint position, GphScale scale)
        {
            double r = Anchor.GetRadius(scale);
            // The hit area is a square of half-size r, whatever the anchor's style. An empty
            // centroid is never hit.
            return !Centroid.IsEmpty && Math.Abs(position.X - Centroid.X) <= r && Math.Abs(position.Y - Centroid.Y) <= r;
        }

        protected override void DoProcessEdit(DoublePoint position, GphScale scale)
        {
            // Adds the step since the last position, so the grab offset is kept. Example: last
            // (5,5), now (7,4) moves the centroid by (2,−1).
            Centroid += position - EditLastPosition;
        }

        protected override void DoRender(IGphOutput output)
        {
            Anchor.Render(output);
        }
    }
}
