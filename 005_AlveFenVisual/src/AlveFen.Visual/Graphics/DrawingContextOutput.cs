/*
 * Renders the Gph shape and text model into a WPF DrawingContext, mapping coordinates and sizes
 * through the inherited ConvertX, ConvertY, ConvertSize and ConvertPenThickness helpers. Each Draw
 * method turns Gph brushes, dashes and text into WPF Brush, Pen and FormattedText objects. These
 * are frozen and kept in static dictionaries shared by every instance, so an equal key reuses one
 * object across renders. Lines, rectangles and polygons are drawn inside a pushed guideline set
 * that is popped right after. For caching, a graphic can be rendered once into a frozen Drawing by
 * swapping the target context, then replayed through DrawCache.
 */
using AlveFen.Common.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace AlveFen.Wpf.Graphics
{
    internal class DrawingContextOutput : GphBaseOutput, IGphCacheableOutput
    {
        /// <summary>
        /// Static, so pens built by any instance are reused by all. The key includes the converted
        /// thickness, so the same dash at a different scale gets its own pen.
        /// </summary>
        private static Dictionary<string, Pen> penCache = new Dictionary<string, Pen>();

        private static Dictionary<string, Brush> brushCache = new Dictionary<string, Brush>();

        /// <summary>
        /// Filled with Add rather than the indexer, so each text key is stored once per process.
        /// </summary>
        private static Dictionary<string, FormattedText> textCache = new Dictionary<string, FormattedText>();

        public DrawingContext DrawingContext { get; private set; }

        /// <summary>
        /// Scale may be null, in which case the width and height measurement methods return
        /// unconverted WPF sizes.
        /// </summary>
        public DrawingContextOutput(DrawingContext drawingContext, GphScale scale = null, GphVisibility visiblity = GphVisibility.All)
        {
            this.DrawingContext = drawingContext;
            this.Scale = scale;
            this.Visibility = visiblity;
        }

        /// <summary>
        /// Redirects this output into a DrawingVisual so the graphic's own Render calls land in a
        /// recorded Drawing instead of the live context. The finally block restores the original
        /// context even if Render throws, so later draws still reach the caller's target.
        /// </summary>
        object IGphCacheableOutput.CreateCache(GphObject graphic)
        {
            var oldDc = DrawingContext;
            try
            {
                var vis = new DrawingVisual();
                DrawingContext = vis.RenderOpen();
                graphic.Render(this);
                // The context must be closed before vis.Drawing holds the recorded content.
                DrawingContext.Close();
                // Drawing is null when the graphic rendered nothing, and the method then returns
                // null.
                if (vis.Drawing != null)
                {
                    // Freezing makes the recorded Drawing immutable so it can be replayed
                    // repeatedly.
                    vis.Drawing.Freeze();
                    return vis.Drawing;
                }
                return null;
            }
            finally
            {
                this.DrawingContext = oldDc;
            }
        }

        void IGphCacheableOutput.DrawCache(object cache)
        {
            // A cache that is not a Drawing is passed on as null by the as cast.
            DrawingContext.DrawDrawing(cache as Drawing);
        }

        public override void DrawLine(GphLine line)
        {
            // The guideline set pushed here is removed by the Pop after drawing, keeping the
            // context's push/pop stack balanced.
            this.PushGuidline(line.Dash, line.Line.Point1, line.Line.Point2);

            DrawingContext.DrawLine(
                this.ConvertPen(line.Dash),
                this.ConvertPoint(line.Line.Point1),
                this.ConvertPoint(line.Line.Point2));
            DrawingContext.Pop();
        }

        public override void DrawRectangle(GphRectangle rectangle)
        {
            // Guidelines use the top-left and bottom-right corners, so all four edges snap to
            // pixels.
            this.PushGuidline(rectangle.BorderDash,
                new AlveFen.Common.Geometry.DoublePoint(rectangle.Rect.Left, rectangle.Rect.Top),
                new AlveFen.Common.Geometry.DoublePoint(rectangle.Rect.Right, rectangle.Rect.Bottom));

            DrawingContext.DrawRectangle(
                this.ConvertBrush(rectangle.FillBrush),
                this.ConvertPen(rectangle.BorderDash),
                new Rect(
                    this.ConvertX(rectangle.Rect.Left),
                    this.ConvertY(rectangle.Rect.Top),
                    this.ConvertSize(rectangle.Rect.Width),
                    this.ConvertSize(rectangle.Rect.Height)));
            DrawingContext.Pop();
        }

        public override void DrawEllipse(GphEllipse ellipse)
        {
            // Ellipses push no guideline set, so there is no matching Pop here.
            DrawingContext.DrawEllipse(
                this.ConvertBrush(ellipse.FillBrush),
                this.ConvertPen(ellipse.BorderDash),
                this.ConvertPoint(ellipse.Centroid),
                this.ConvertSize(ellipse.RadiusX),
                this.ConvertSize(ellipse.RadiusY));
        }

        public override void DrawPolygon(GphPolygon polygon)
        {
            // Every polygon point becomes a guideline, even when no path is drawn.
            this.PushGuidline(polygon.BorderDash, polygon.Points.ToArray());

            // The first point starts the figure, and each later point adds a stroked segment. A
            // one-point polygon yields no segments and draws nothing.
            var segments = polygon.Points.Skip(1).Select(p => new LineSegment(this.ConvertPoint(p), isStroked: true)).ToArray();
            if (segments.Length > 0)
            {
                // closed: true adds the edge from the last point back to the first.
                var figure = new PathFigure(
                    this.ConvertPoint(polygon.Points.First()),
                    segments: segments,
                    closed: true);

                var geometry = new PathGeometry(new[] { figure });

                DrawingContext.DrawGeometry(
                    this.ConvertBrush(polygon.FillBrush),
                    this.ConvertPen(polygon.BorderDash),
                    geometry);
            }
            // Runs even when nothing was drawn, because the guideline set was always pushed.
            DrawingContext.Pop();
        }

        public override void DrawText(GphText text)
        {
            var formatted = this.ConvertText(text);
            // Position is computed from the unrotated text size. The rotation below then turns the
            // placed text about its origin.
            var position = this.ConvertTextPosition(text, formatted);

            // The pop below uses the same test, so a transform is popped only when one was pushed.
            if (text.Rotation != 0)
            {
                DrawingContext.PushTransform(new RotateTransform()
                {
                    CenterX = this.ConvertX(text.Origin.X),
                    CenterY = this.ConvertY(text.Origin.Y),
                    Angle = text.RotationAsDegrees
                });
            }

            DrawingContext.DrawText(formatted, position);

            if (text.Rotation != 0)
            {
                DrawingContext.Pop();
            }
        }

        public override double GetTextWidth(GphText text)
        {
            // The text is measured in WPF units and converted back to Gph units through the scale.
            // Without a scale, the WPF width is returned directly.
            if (Scale != null)
                return Scale.ConvertBackSize(this.ConvertText(text).Width);

            return this.ConvertText(text).Width;
        }

        public override double GetTextHeight(GphText text)
        {
            if (Scale != null)
                return Scale.ConvertBackSize(this.ConvertText(text).Height);

            return this.ConvertText(text).Height;
        }

        protected Color ConvertColor(int color)
        {
            // Takes the first three bytes of the int in machine byte order as red, green and blue.
            // On a little-endian machine 0x00FF8040 gives R=0x40, G=0x80, B=0xFF.
            var bytes = BitConverter.GetBytes(color);
            return Color.FromRgb(bytes[0], bytes[1], bytes[2]);
        }

        private Point ConvertPoint(AlveFen.Common.Geometry.DoublePoint point)
        {
            return new Point(
                this.ConvertX(point.X),
                this.ConvertY(point.Y));
        }

        private Brush ConvertBrush(GphBrush brush)
        {
            // A colour of -1 yields a null brush, which WPF draws as no fill or stroke.
            if (brush.Color == -1)
                return null;

            var key = this.GetBrushKey(brush);
            if (brushCache.TryGetValue(key, out Brush cached))
                return cached;

            Brush result;
            switch (brush.Style)
            {
                case GphBrushStyle.Solid:
                    result = new SolidColorBrush(ConvertColor(brush.Color));
                    break;

                case GphBrushStyle.LinearGradient:
                    // Angle 0 makes the gradient run horizontally from Color on the left to
                    // ColorTo on the right.
                    result = new LinearGradientBrush(ConvertColor(brush.Color), ConvertColor(brush.ColorTo), 0);
                    break;

                case GphBrushStyle.RadialGradient:
                    result = new RadialGradientBrush(ConvertColor(brush.Color), ConvertColor(brush.ColorTo));
                    break;

                default:
                    throw new NotImplementedException(string.Format("GphBrushStyle {0} not implemented!", brush.Style.ToString()));
            }

            // Opacity is set before freezing, because a frozen brush cannot be changed.
            result.Opacity = brush.Opacity;

            // Freezing is required because cached brushes are shared between instances and
            // renders.
            if (result.CanFreeze)
                result.Freeze();

            brushCache[key] = result;
            return result;
        }

        private Pen ConvertPen(GphDash dash)
        {
            var key = this.GetDashKey(dash) + "#" + this.ConvertPenThickness(dash);
            if (penCache.TryGetValue(key, out Pen cached))
                return cached;

            // The pen brush comes from ConvertBrush, so it is itself cached and may be null when
            // the dash colour is -1.
            var result = new Pen(brush: ConvertBrush(dash.Brush), thickness: this.ConvertPenThickness(dash));
            switch (dash.Style)
            {
                case GphDashStyle.Solid: result.DashStyle = DashStyles.Solid; break;
                case GphDashStyle.Dash: result.DashStyle = DashStyles.Dash; break;
                case GphDashStyle.DashDot: result.DashStyle = DashStyles.DashDot; break;
                case GphDashStyle.DashDotDot: result.DashStyle = DashStyles.DashDotDot; break;
                case GphDashStyle.Dot: result.DashStyle = DashStyles.Dot; break;
                default: throw new NotImplementedException(string.Format("GphDashStyle {0} not implemented!", dash.Style.ToString()));
            }
    
            if (result.CanFreeze)
                result.Freeze();

            penCache[key] = result;
            return result;
        }

        private FormattedText ConvertText(GphText text)
        {
            var key = this.GetTextKey(text);
            if (textCache.TryGetValue(key, out FormattedText cached))
                return cached;

            // Text is formatted with the German culture, left-to-right, and the unscaled text.Size
            // as em size. Its brush is resolved through the brush cache.
            var result = new FormattedText(
                text.Text,
                culture: System.Globalization.CultureInfo.GetCultureInfo("DE-de"),
                flowDirection: FlowDirection.LeftToRight,
                typeface: new Typeface(text.Font),
                emSize: text.Size,
                foreground: this.ConvertBrush(text.Brush));

            if (text.Style.HasFlag(GphTextStyle.Bold))
                result.SetFontWeight(FontWeights.Bold);

            if (text.Style.HasFlag(GphTextStyle.Italic))
                result.SetFontStyle(FontStyles.Italic);

            // An empty collection is still set when neither underline nor strikeout is requested.
            var decorations = new TextDecorationCollection();
            if (text.Style.HasFlag(GphTextStyle.Underline))
                decorations.Add(TextDecorations.Underline);

            if (text.Style.HasFlag(GphTextStyle.Strikeout))
                decorations.Add(TextDecorations.Strikethrough);
            result.SetTextDecorations(decorations);

            textCache.Add(key, result);
            return result;
        }

        private Point ConvertTextPosition(AlveFen.Common.Graphics.GphText text, FormattedText formattedtext)
        {
            // The origin is the anchor point, and the alignment shifts the top-left draw position
            // away from it. For example, a 40-wide, 12-high text centred both ways moves 20 left
            // and 6 up.
            var result = this.ConvertPoint(text.Origin);

            switch (text.HorizontalAlignment)
            {
                case GphTextHorizontalAlignment.Left:
                    break;
                case GphTextHorizontalAlignment.Center:
                    result.X -= formattedtext.Width / 2;
                    break;
                case GphTextHorizontalAlignment.Right:
                    result.X -= formattedtext.Width;
                    break;
                default:
                    throw new NotImplementedException(string.Format("GphHorizontalAlignment {0} not implemented!", text.HorizontalAlignment.ToString()));
            }

            switch (text.VerticalAlignment)
            {
                case GphTextVerticalAlignment.Top:
                    break;
                case GphTextVerticalAlignment.Center:
                    result.Y -= formattedtext.Height / 2;
                    break;
                case GphTextVerticalAlignment.Bottom:
                    result.Y -= formattedtext.Height;
                    break;
                default:
                    throw new NotImplementedException(string.Format("GphVerticalAlignment {0} not implemented!", text.VerticalAlignment.ToString()));
            }

            return result;
        }

        /// <summary>
        /// Snaps the next shape to the pixels of its points; popped after the shape is drawn
        /// </summary>
        private void PushGuidline(GphDash dash, params AlveFen.Common.Geometry.DoublePoint[] points)
        {
            // Half the pen thickness is added so the guidelines follow the stroke's outer edge. A
            // 1-unit pen shifts every guideline by 0.5.
            var pt = this.ConvertPenThickness(dash) / 2;
            // Each point contributes one vertical guideline at its X and one horizontal guideline
            // at its Y.
            DrawingContext.PushGuidelineSet(new GuidelineSet(
                points.Select(p => this.ConvertX(p.X) + pt).ToArray(),
                points.Select(p => this.ConvertY(p.Y) + pt).ToArray()));
        }
    }
}
