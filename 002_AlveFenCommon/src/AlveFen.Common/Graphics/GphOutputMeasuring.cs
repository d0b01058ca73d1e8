/*
 * Output that draws nothing and instead grows a bounding rectangle over each coordinate rendered
 * into it, so rendering a graphic into it measures that graphic's extent. Every shape reduces to X
 * and Y values. Each value is widened by half the stroke thickness and, when a scale is available,
 * converted with that scale, with the half-thickness multiplied by its stroke factor. Text size,
 * scale and visibility fall back to an optional wrapped output; a locally set scale wins, and the
 * two visibilities are combined. The result starts with NaN sides to mean nothing was measured,
 * and Execute runs one render and returns the rectangle.
 */
using AlveFen.Common.Geometry;

namespace AlveFen.Common.Graphics
{
    public class GphOutputMeasuring : IGphOutput
    {
        /// <summary>
        /// Optional; without it, text measures zero in both directions and no scale is inherited.
        /// </summary>
        private readonly IGphOutput origin;
        private GphScale scale;
        private GphVisibility visibility = GphVisibility.All;
        /// <summary>
        /// NaN sides mean nothing has been added yet; AddX and AddY treat them as empty.
        /// </summary>
        private DoubleRect result;

        public GphOutputMeasuring(IGphOutput origin)
        {
            this.origin = origin;
            Reset();
        }

        public GphOutputMeasuring()
            : this(null)
        { }

        void IGphOutput.DrawLine(GphLine line)
        {
            AddPoint(line.Line.Point1, line.Dash);
            AddPoint(line.Line.Point2, line.Dash);
        }

        void IGphOutput.DrawRectangle(GphRectangle rectangle)
        {
            AddRect(rectangle.Rect, rectangle.BorderDash);
        }

        void IGphOutput.DrawEllipse(GphEllipse ellipse)
        {
            // Bounds span the centroid plus or minus each radius, for example centre (10,5) with
            // radii 4 and 2 gives X 6 to 14 and Y 3 to 7.
            var rect = new DoubleRect(ellipse.Centroid.X - ellipse.RadiusX, ellipse.Centroid.Y - ellipse.RadiusY, ellipse.Centroid.X + ellipse.RadiusX, ellipse.Centroid.Y + ellipse.RadiusY);
            AddRect(rect, ellipse.BorderDash);
        }

        void IGphOutput.DrawPolygon(GphPolygon polygon)
        {
            // Empty polygons add nothing, so their bounds are never requested.
            if (!polygon.Points.IsEmpty())
                AddRect(polygon.Points.GetBounds(), polygon.BorderDash);
        }

        void IGphOutput.DrawText(GphText text)
        {
            double width = ((IGphOutput)this).GetTextWidth(text);
            double height = ((IGphOutput)this).GetTextHeight(text);
            double x = text.Origin.X;
            double y = text.Origin.Y;
            // Text is measured with a default dash instead of a stroke of its own.
            var dash = new GphDash();
            // With origin x 100 and width 40, Left covers 100 to 140, Center 80 to 120 and Right
            // 60 to 100; any other alignment adds no X.
            switch (text.HorizontalAlignment)
            {
                case GphTextHorizontalAlignment.Left:
                    AddX(x, dash);
                    AddX(x + width, dash);
                    break;
                case GphTextHorizontalAlignment.Center:
                    AddX(x - width / 2, dash);
                    AddX(x + width / 2, dash);
                    break;
                case GphTextHorizontalAlignment.Right:
                    AddX(x - width, dash);
                    AddX(x, dash);
                    break;
            }
            // Same scheme vertically: Top extends from y by the height, Bottom ends at y, and
            // Center straddles it.
            switch (text.VerticalAlignment)
            {
                case GphTextVerticalAlignment.Top:
                    AddY(y, dash);
                    AddY(y + height, dash);
                    break;
                case GphTextVerticalAlignment.Center:
                    AddY(y - height / 2, dash);
                    AddY(y + height / 2, dash);
                    break;
                case GphTextVerticalAlignment.Bottom:
                    AddY(y - height, dash);
                    AddY(y, dash);
                    break;
            }
        }

        double IGphOutput.GetTextWidth(GphText text)
        {
            // Without a wrapped output, text has no width, so only its origin is measured.
            return origin != null ? origin.GetTextWidth(text) : 0;
        }

        double IGphOutput.GetTextHeight(GphText text)
        {
            return origin != null ? origin.GetTextHeight(text) : 0;
        }

        public DoubleRect Result => result;

        public GphScale Scale
        {
            get
            {
                // A locally assigned scale overrides the wrapped output's scale; with neither,
                // coordinates stay unconverted.
                if (scale != null)
                    return scale;
                if (origin != null)
                    return origin.Scale;
                return null;
            }
            set
            {
                scale = value;
            }
        }

        /// <summary>
        /// A flag stays visible only if both the local value, which defaults to All, and the
        /// wrapped output allow it.
        /// </summary>
        public GphVisibility Visibility { get => origin != null ? visibility & origin.Visibility : visibility; set => visibility = value; }

        public static DoubleRect Execute(IGphOutput origin, GphObject graphics)
        {
            var output = new GphOutputMeasuring(origin);
            graphics.Render(output);
            return output.Result;
        }

        public static DoubleRect Execute(GphScale scale, GphObject graphics)
        {
            // No wrapped output here, so text contributes only its origin point.
            var output = new GphOutputMeasuring() { scale = scale };
            graphics.Render(output);
            return output.Result;
        }

        public void Reset()
        {
            result = new DoubleRect(double.NaN, double.NaN, double.NaN, double.NaN);
        }

        private void AddX(double x, GphDash dash)
        {
            // Half the thickness is added on each side, for example x 10 with thickness 2 and no
            // scale gives 9 to 11.
            var rx = dash.Thickness / 2;
            if (Scale != null)
            {
                x = Scale.ConvertX(x);
                rx *= Scale.StrokeFaktor;
            }
            // Comparisons with NaN are always false, so the explicit NaN test lets the first value
            // set the edge.
            if (double.IsNaN(result.Left) || result.Left > x - rx)
                result.Left = x - rx;
            if (double.IsNaN(result.Right) || result.Right < x + rx)
                result.Right = x + rx;
        }

        private void AddY(double y, GphDash dash)
        {
            var ry = dash.Thickness / 2;
            if (Scale != null)
            {
                y = Scale.ConvertY(y);
                ry *= Scale.StrokeFaktor;
            }
            if (double.IsNaN(result.Top) || result.Top > y - ry)
                result.Top = y - ry;
            if (double.IsNaN(result.Bottom) || result.Bottom < y + ry)
                result.Bottom = y + ry;
        }

        private void AddPoint(DoublePoint point, GphDash dash)
        {
            AddX(point.X, dash);
            AddY(point.Y, dash);
        }

        private void AddRect(DoubleRect rect, GphDash dash)
        {
            // Both corners pass through min and max tests, so a rectangle with swapped sides still
            // measures correctly.
            AddX(rect.Left, dash);
            AddY(rect.Top, dash);
            AddX(rect.Right, dash);
            AddY(rect.Bottom, dash);
        }
    }
}
