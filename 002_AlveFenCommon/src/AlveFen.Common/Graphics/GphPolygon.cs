/*
 * A polygon shape whose corners are a replaceable point sequence. Setting its centroid replaces
 * that sequence with a moved one. Rendering draws it through the output and then runs the base
 * shape render.
 */
using AlveFen.Common.Geometry;
using System.Collections.Generic;

namespace AlveFen.Common.Graphics
{
    public class GphPolygon : GphShape
    {
        public GphPolygon(IEnumerable<DoublePoint> points)
          : base()
        {
            Points = points;
        }

        public GphPolygon()
            : this(new DoublePoint[] { })
        { }

        public virtual IEnumerable<DoublePoint> Points { get; set; }

        public override DoublePoint Centroid
        {
            get
            {
                return Points.GetCentroid();
            }

            set
            {
                Points = Points.SetCentroid(value);
            }
        }

        protected override void DoRender(IGphOutput output)
        {
            // An empty point sequence draws nothing and skips the base render too, so a polygon
            // from the parameterless constructor stays invisible until points are set.
            if (!Points.IsEmpty())
            {
                output.DrawPolygon(this);
                base.DoRender(output);
            }
        }
    }
}
