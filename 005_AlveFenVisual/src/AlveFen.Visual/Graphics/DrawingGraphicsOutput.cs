/*
 * Draws the shared Gph shape, text and brush model onto a System.Drawing Graphics surface, which
 * the viewport uses for its bitmap output. Each Draw method converts model coordinates and sizes
 * to pixels through the base class conversions. It then fills before it outlines, so the border
 * stays on top, and skips either step when that brush is empty. Brushes and pens are built once
 * per key and kept in static dictionaries shared by every instance, and a cached gradient brush is
 * moved onto each shape's pixel bounds just before use. Text is measured in pixels and converted
 * back to model units for callers.
 */
using AlveFen.Common.Geometry;
using AlveFen.Common.Graphics;

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;

namespace AlveFen.Wpf.Graphics
{
	class DrawingGraphicsOutput : GphBaseOutput
	{
		public DrawingGraphicsOutput(System.Drawing.Graphics graphics, GphScale scale = null, GphVisibility visibility = GphVisibility.All)
		{
			Graphics = graphics;
			Scale = scale;
			Visibility = visibility;
		}

		public System.Drawing.Graphics Graphics { get; private set; }

		public override void DrawLine(GphLine line)
		{
			// A dash with an empty brush draws no line, so no pen is created or cached for it.
			if (line.Dash.Brush.IsEmpty) {
				return;
			}
			Graphics.DrawLine(ConvertPen(line.Dash), ConvertPoint(line.Line.Point1), ConvertPoint(line.Line.Point2));
		}

		public override void DrawRectangle(GphRectangle rectangle)
		{
			DoubleRect rect = rectangle.Rect;
			// Only the top-left corner goes through the X/Y conversion; width and height use the
			// size conversion, so no offset is added to them.
			float left = (float)ConvertX(rect.Left), top = (float)ConvertY(rect.Top), width = (float)ConvertSize(rect.Width), height = (float)ConvertSize(rect.Height);
			if (!rectangle.FillBrush.IsEmpty) {
				// The brush gets this pixel rectangle so that a gradient spans exactly this shape,
				// from its left edge to its right edge.
				Graphics.FillRectangle(ConvertBrush(rectangle.FillBrush, new RectangleF(left, top, width, height)), left, top, width, height);
			}
			if (!rectangle.BorderDash.Brush.IsEmpty) {
				Graphics.DrawRectangle(ConvertPen(rectangle.BorderDash), left, top, width, height);
			}
		}
		public override void DrawEllipse(GphEllipse ellipse)
		{
			PointF centroid = ConvertPoint(ellipse.Centroid);
			// GDI+ takes a bounding box, so the box is the centroid minus the radii, with a size
			// of twice each radius; for example, centroid (100, 50) with radii 20 and 10 gives a
			// box at 80, 40 that is 40 by 20.
			float radiusX = (float)ConvertSize(ellipse.RadiusX), radiusY = (float)ConvertSize(ellipse.RadiusY);
			if (!ellipse.FillBrush.IsEmpty) {
				Graphics.FillEllipse(ConvertBrush(ellipse.FillBrush, new RectangleF(centroid.X - radiusX, centroid.Y - radiusY, 2 * radiusX, 2 * radiusY)), centroid.X - radiusX, centroid.Y - radiusY, 2 * radiusX, 2 * radiusY);
			}
			if (!ellipse.BorderDash.Brush.IsEmpty) {
				Graphics.DrawEllipse(ConvertPen(ellipse.BorderDash), centroid.X - radiusX, centroid.Y - radiusY, 2 * radiusX, 2 * radiusY);
			}
		}

		public override void DrawPolygon(GphPolygon polygon)
		{
			if (!polygon.FillBrush.IsEmpty) {
				// Bounds come from the model points and are converted like a rectangle, so a
				// gradient fill stretches across the polygon's full horizontal extent.
				DoubleRect bounds = polygon.Points.GetBounds();
				Graphics.FillPolygon(ConvertBrush(polygon.FillBrush, new RectangleF((float)ConvertX(bounds.Left), (float)ConvertY(bounds.Top), (float)ConvertSize(bounds.Width), (float)ConvertSize(bounds.Height))), ConvertPoints(polygon.Points));
			}
			if (!polygon.BorderDash.Brush.IsEmpty) {
				Graphics.DrawPolygon(ConvertPen(polygon.BorderDash), ConvertPoints(polygon.Points));
			}
		}

		public override void DrawText(GphText text)
		{
			// The font is built on each call from the family name and the model size, which skips
			// the scale conversion, and it is disposed after drawing.
			using (System.Drawing.Font font = new System.Drawing.Font(text.Font, (float)text.Size)) {
				// ConvertTextPosition measures the text again to shift the origin for centred,
				// right, or bottom alignment.
				Graphics.DrawString(text.Text, font, ConvertBrush(text.Brush), ConvertTextPosition(text));
			}
		}

		public override double GetTextWidth(GphText text)
		{
			// The pixel measurement is turned back into model units; without a Scale, pixels and
			// model units are treated as equal.
			return ConvertBackSize(MeasureText(text).Width);
		}

		public override double GetTextHeight(GphText text)
		{
			return ConvertBackSize(MeasureText(text).Height);
		}

		// in pixels of the bitmap; GetTextWidth/Height answer in model units, as the other outputs do
		private SizeF MeasureText(GphText text)
		{
			using (System.Drawing.Font font = new System.Drawing.Font(text.Font, (float)text.Size)) {
				return Graphics.MeasureString(text.Text, font);
			}
		}

		private double ConvertBackSize(double size)
		{
			return Scale != null ? Scale.ConvertBackSize(size) : size;
		}

		protected System.Drawing.Color ConvertColor(int color)
		{
			// The int is split into its bytes in machine order. On a little-endian machine the
			// lowest byte becomes red, the next green and the third blue, and the highest byte is
			// ignored, so the colour is always opaque.
			byte[] bytes = BitConverter.GetBytes(color);
			return System.Drawing.Color.FromArgb(bytes[0], bytes[1], bytes[2]);
		}

		private PointF ConvertPoint(DoublePoint point)
		{
			return new PointF((float)ConvertX(point.X), (float)ConvertY(point.Y));
		}

		private PointF[] ConvertPoints(IEnumerable<DoublePoint> points)
		{
			return points.Select(p => { return ConvertPoint(p); }).ToArray();
		}

		/// <summary>
		/// Shared by all instances and keyed by the brush key, so equal brushes reuse one GDI+
		/// object.
		/// </summary>
		private static Dictionary<string, System.Drawing.Brush> brushCache = new Dictionary<string, System.Drawing.Brush>();

		// a gradient runs from left to right over bounds, as in the other outputs; its brush is cached once and placed on each shape
		private Brush ConvertBrush(GphBrush brush, RectangleF bounds = default(RectangleF))
		{
			// A colour of -1 marks no brush, and callers get null instead of a cached object.
			if (brush.Color == -1) {
				return null;
			}

			string key = GetBrushKey(brush);

			Brush res; 
			if (!brushCache.TryGetValue(key, out res)) {
				switch (brush.Style) {
					case GphBrushStyle.Solid: {
						res = new System.Drawing.SolidBrush(ConvertColor(brush.Color));
					} break;
					case GphBrushStyle.LinearGradient: case GphBrushStyle.LinearReflectedGradient: {
						// Both gradient styles build the same unit brush, running from x 0 to x 1;
						// its real position comes from the transform set below on every call.
						res = new System.Drawing.Drawing2D.LinearGradientBrush(new System.Drawing.Point(0, 0), new System.Drawing.Point(1, 0), ConvertColor(brush.Color), ConvertColor(brush.ColorTo));
					} break;
					default: {
						throw new NotImplementedException(String.Format("GphBrushStyle {0} not implemented!", brush.Style.ToString()));
					}
				}
				brushCache[key] = res;
			}

			LinearGradientBrush gradient = res as LinearGradientBrush;
			if (gradient != null) {
				// The cached gradient is shared, so the transform left by a previous shape is
				// cleared first.
				gradient.ResetTransform();
				// A zero width, as with the default bounds used for pens and text, leaves the
				// brush on its unit span.
				if (bounds.Width != 0) {
					gradient.TranslateTransform(bounds.X, bounds.Y);
					// Transforms prepend, so a unit point is scaled first and then moved: bounds X
					// 10 with width 50 map the gradient onto x 10 to 60.
					gradient.ScaleTransform(bounds.Width, 1);
				}
			}
			return res;
		}

		private static Dictionary<string, System.Drawing.Pen> penCache = new Dictionary<string, System.Drawing.Pen>();

		private System.Drawing.Pen ConvertPen(GphDash dash)
		{
			// Thickness comes from the base class conversion, not from the dash key, so the same
			// dash at another thickness gets its own pen.
			string key = GetDashKey(dash) + "#" + ConvertPenThickness(dash);

			System.Drawing.Pen pen;
			if (penCache.TryGetValue(key, out pen)) {
				return pen;
			}

			pen = new Pen(ConvertBrush(dash.Brush), (float)ConvertPenThickness(dash));
			// An unmapped style throws here, before the pen reaches the cache.
			switch (dash.Style) {
				case GphDashStyle.Solid:
					pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Solid; break;
				case GphDashStyle.Dash:
					pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash; break;
				case GphDashStyle.DashDot:
					pen.DashStyle = System.Drawing.Drawing2D.DashStyle.DashDot; break;
				case GphDashStyle.DashDotDot:
					pen.DashStyle = System.Drawing.Drawing2D.DashStyle.DashDotDot; break;
				case GphDashStyle.Dot:
					pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot; break;
				default:
					throw new NotImplementedException(String.Format("GphDashStyle {0} not implemented!", dash.Style.ToString()));
			}

			penCache[key] = pen;
			return pen;
		}

		private PointF ConvertTextPosition(GphText text)
		{
			PointF origin = ConvertPoint(text.Origin);
			switch (text.HorizontalAlignment) {
				case GphTextHorizontalAlignment.Left: {
				} break;
				case GphTextHorizontalAlignment.Center: {
						// Centring subtracts half the measured pixel width; for example, text 40
						// wide at origin x 100 starts at x 80.
						origin.X -= MeasureText(text).Width / 2;
					} break;
				case GphTextHorizontalAlignment.Right: {
						origin.X -= MeasureText(text).Width;
					} break;
				default: {
						throw new NotImplementedException(String.Format("GphHorizontalAlignment {0} not implemented!", text.HorizontalAlignment.ToString()));
					}
			};
			switch (text.VerticalAlignment) {
				case GphTextVerticalAlignment.Top: {
				} break;
				case GphTextVerticalAlignment.Center: {
						origin.Y -= MeasureText(text).Height / 2;
					} break;
				case GphTextVerticalAlignment.Bottom: {
						origin.Y -= MeasureText(text).Height;
					} break;
				default: {
						throw new NotImplementedException(String.Format("GphVerticalAlignment {0} not implemented!", text.VerticalAlignment.ToString()));
					}
			};
			// For Left and Top the converted origin is kept as the top-left point where DrawString
			// begins.
			return origin;
		}
	}
}
