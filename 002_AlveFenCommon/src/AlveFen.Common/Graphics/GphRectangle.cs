/*
 * A rectangle shape backed by a DoubleRect value. Its centroid is read from that rect and set by
 * repositioning it, and rendering draws it before the base shape render.
 */
using AlveFen.Common.Geometry;

namespace AlveFen.Common.Graphics
{
    public class GphRectangle : GphShape
    {
        public GphRectangle(DoubleRect rect)
          : base()
        {
            Rect = rect;
        }

        public GphRectangle()
            : this(default(DoubleRect))
        { }

        public DoubleRect Rect { get; set; }

        public override DoublePoint Centroid
        {
            get
            {
                return Rect.Centroid;
            }

            set
            {
                Rect = Rect.SetCentroid(value);
            }
        }

        /// <summary>
        /// There is no emptiness check as in GphPolygon, so the default rectangle from the
        /// parameterless constructor is drawn too.
        /// </summary>
        protected override void DoRender(IGphOutput output)
        {
            output.DrawRectangle(this);
            base.DoRender(output);
        }
    }
}
