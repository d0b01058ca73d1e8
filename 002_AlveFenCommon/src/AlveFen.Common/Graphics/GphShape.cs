/*
 * Serves as the base for outlined, filled shapes. Each new shape gets a border dash, a fill brush
 * and a caption centred both ways, and DoRender draws that caption at the shape's Centroid.
 */
using AlveFen.Common.Geometry;

namespace AlveFen.Common.Graphics
{
    public abstract class GphShape : GphObject
    {
        protected GphShape()
        {
            this.BorderDash = new GphDash();
            this.FillBrush = new GphBrush();
            this.Caption = new GphText() { HorizontalAlignment= GphTextHorizontalAlignment.Center, VerticalAlignment= GphTextVerticalAlignment.Center };
        }

        public GphDash BorderDash { get; set; }

        public GphBrush FillBrush { get; set; }

        /// <summary>
        /// The middle of a shape, which will not be rotated accordingly to the shape.
        /// </summary>
        public abstract DoublePoint Centroid { get; set; }

        public GphText Caption { get; set; }

        protected override void DoRender(IGphOutput output)
        {
            if (Caption != null)
            {
                // Origin is set again on every render, so the caption follows the centroid after
                // the shape moves; GphText draws nothing when its Text is empty.
                Caption.Origin = Centroid;
                Caption.Render(output);
            }
        }
    }
}
