/*
 * Draws a handle of fixed screen size at a model point. Each render builds a circle, diamond or
 * square shape, fills it with the brush and renders that shape.
 */
using AlveFen.Common.Geometry;

namespace AlveFen.Common.Graphics
{
    /// <summary>
    /// A handle drawn at a point: a circle, square or diamond of Size device points.
    /// </summary>
    public class GphAnchor : GphObject
    {
        public GphAnchor()
        {
            Size = 8d;
            Brush = new GphBrush(0xFFFFFF);
            Style = GphAnchorStyle.Rectangle;
        }

        public double Size { get; set; }

        public GphBrush Brush { get; set; }

        public GphAnchorStyle Style { get; set; }

        public DoublePoint Centroid { get; set; }

        /// <summary>
        /// Half the size in model units.
        /// </summary>
        internal double GetRadius(GphScale scale)
        {
            // Size is in device points, and the scale converts it back to model units so the
            // handle keeps its screen size at any zoom. Without a scale, Size is used as it is.
            return (scale != null ? scale.ConvertBackSize(Size) : Size) / 2;
        }

        protected override void DoRender(IGphOutput output)
        {
            // An empty centroid draws nothing.
            if (Centroid.IsEmpty)
                return;
            double r = GetRadius(output.Scale), x = Centroid.X, y = Centroid.Y;
            GphShape shape;
            switch (Style)
            {
                case GphAnchorStyle.Circle:
                    shape = new GphEllipse(Centroid, r, r);
                    break;
                case GphAnchorStyle.Diamond:
                    // The corners are top, right, bottom and left, each at distance r from the
                    // centroid.
                    shape = new GphPolygon(new[] { new DoublePoint(x, y - r), new DoublePoint(x + r, y), new DoublePoint(x, y + r), new DoublePoint(x - r, y) });
                    break;
                default:
                    shape = new GphRectangle(new DoubleRect(x - r, y - r, x + r, y + r));
                    break;
            }
            shape.FillBrush = Brush;
            shape.Render(output);
        }
    }
}
