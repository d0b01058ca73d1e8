/*
 * Renders graphics objects into an in-memory SVG document that is exposed through Output. The
 * constructor creates the root svg element with its pixel size and a defs child. Each Draw method
 * then builds one element, converts coordinates through the base class's ConvertX, ConvertY and
 * ConvertSize, attaches stroke and fill, and appends the element to the root, so drawing order
 * becomes paint order. Brushes that are not plain opaque colours become gradient definitions in
 * defs; each is created once per brush key and referenced by url.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using System.Xml.Linq;
using AlveFen.Common.App;

namespace AlveFen.Common.Graphics
{
    public class GphSvgOutput : GphBaseOutput
    {
        /// <summary>
        /// Every element is created in this namespace so that the output is valid SVG.
        /// </summary>
        private static readonly XNamespace Svg = "http://www.w3.org/2000/svg";
        /// <summary>
        /// Holds shared gradient definitions. The constructor adds it before any shape, so the
        /// definitions precede the elements that reference them.
        /// </summary>
        private readonly XElement defsNode;
        /// <summary>
        /// Caches gradient elements by GetBrushKey. Brushes with the same key share one definition,
        /// and the key doubles as the element id.
        /// </summary>
        private readonly Dictionary<string, XElement> brushDefNodes;

        public GphSvgOutput(int width, int height)
        {
            XElement svg = new XElement(Svg + "svg");
            // Width and height are written unitless, exactly as given, so they define the canvas
            // in user units.
            svg.Add(new XAttribute("width", width));
            svg.Add(new XAttribute("height", height));
            Output = new XDocument(svg);
            // Every Draw method appends to this root element, so all shapes are siblings in one
            // flat list.
            currentNode = svg;


            defsNode = new XElement(Svg + "defs");
            currentNode.Add(defsNode);
            brushDefNodes = new Dictionary<string, XElement>();
        }

        public XDocument Output { get; private set; }

        private readonly XElement currentNode = null;

        public override void DrawEllipse(GphEllipse ellipse)
        {
            XElement element;
            // A circle uses only RadiusX. Any other ellipse gets separate rx and ry, and both are
            // scaled with ConvertSize, so Origin does not shift them.
            if (ellipse.IsCircle)
            {
                element = new XElement(Svg + "circle");
                element.Add(new XAttribute("cx", ConvertX(ellipse.Centroid.X)));
                element.Add(new XAttribute("cy", ConvertY(ellipse.Centroid.Y)));
                element.Add(new XAttribute("r", ConvertSize(ellipse.RadiusX)));
            }
            else
            {
                element = new XElement(Svg + "ellipse");
                element.Add(new XAttribute("cx", ConvertX(ellipse.Centroid.X)));
                element.Add(new XAttribute("cy", ConvertY(ellipse.Centroid.Y)));
                element.Add(new XAttribute("rx", ConvertSize(ellipse.RadiusX)));
                element.Add(new XAttribute("ry", ConvertSize(ellipse.RadiusY)));
            }
            AssignStroke(element, ellipse.BorderDash);
            AssignFill(element, ellipse.FillBrush);
            // Elements appended later are painted over earlier ones.
            currentNode.Add(element);
        }

        public override void DrawLine(GphLine line)
        {
            XElement element = new XElement(Svg + "line");
            element.Add(new XAttribute("x1", ConvertX(line.Line.Point1.X)));
            element.Add(new XAttribute("y1", ConvertY(line.Line.Point1.Y)));
            element.Add(new XAttribute("x2", ConvertX(line.Line.Point2.X)));
            element.Add(new XAttribute("y2", ConvertY(line.Line.Point2.Y)));
            // Lines get only a stroke, because SVG does not fill a line element.
            AssignStroke(element, line.Dash);
            currentNode.Add(element);
        }

        public override void DrawPolygon(GphPolygon polygon)
        {
            XElement element = new XElement(Svg + "polygon");
            // The points are formatted with the invariant culture, so decimals use a dot and never
            // clash with the comma that separates x and y, for example "30.5,60 90,60". The other
            // attributes get doubles through XAttribute, which also writes them
            // culture-invariantly.
            element.Add(new XAttribute("points", string.Join(" ", polygon.Points.Select(point => string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0},{1}", ConvertX(point.X), ConvertY(point.Y))))));
            AssignStroke(element, polygon.BorderDash);
            AssignFill(element, polygon.FillBrush);
            currentNode.Add(element);
        }

        public override void DrawRectangle(GphRectangle rectangle)
        {
            XElement element = new XElement(Svg + "rect");
            // The top-left corner is shifted by Origin; width and height are only scaled.
            element.Add(new XAttribute("x", ConvertX(rectangle.Rect.Left)));
            element.Add(new XAttribute("y", ConvertY(rectangle.Rect.Top)));
            element.Add(new XAttribute("width", ConvertSize(rectangle.Rect.Width)));
            element.Add(new XAttribute("height", ConvertSize(rectangle.Rect.Height)));
            AssignStroke(element, rectangle.BorderDash);
            AssignFill(element, rectangle.FillBrush);
            currentNode.Add(element);
        }

        public override void DrawText(GphText text)
        {
            XElement element = new XElement(Svg + "text");
            element.Add(new XAttribute("x", ConvertX(text.Origin.X)));
            element.Add(new XAttribute("y", ConvertY(text.Origin.Y)));
            element.Add(new XAttribute("font-family", text.Font));
            // The font size is written in points straight from Size and does not pass through the
            // scale, so zooming does not resize text.
            element.Add(new XAttribute("font-size", text.Size.ToString(CultureInfo.InvariantCulture) + "pt"));

            if (text.Style.HasFlag(GphTextStyle.Bold))
                element.Add(new XAttribute("font-weight", "bold"));
            if (text.Style.HasFlag(GphTextStyle.Italic))
                element.Add(new XAttribute("font-style", "italic"));
            // Builds a space-separated list: both flags give "underline line-through", and
            // strikeout alone leaves a leading space that Trim removes.
            string textDecoration = string.Empty;
            if (text.Style.HasFlag(GphTextStyle.Underline))
                textDecoration = "underline";
            if (text.Style.HasFlag(GphTextStyle.Strikeout))
                textDecoration += " line-through";
            textDecoration = textDecoration.Trim();
            if (!string.IsNullOrEmpty(textDecoration))
                element.Add(new XAttribute("text-decoration", textDecoration));

            // Left adds no attribute and relies on SVG's default start anchor; any other value is
            // likewise left unset.
            switch (text.HorizontalAlignment)
            {
                case GphTextHorizontalAlignment.Center:
                    element.Add(new XAttribute("text-anchor", "middle"));
                    break;
                case GphTextHorizontalAlignment.Right:
                    element.Add(new XAttribute("text-anchor", "end"));
                    break;
            }

            // Values not listed add no attribute, so the default baseline applies.
            switch (text.VerticalAlignment)
            {
                case GphTextVerticalAlignment.Top:
                    element.Add(new XAttribute("alignment-baseline", "before-edge"));
                    break;
                case GphTextVerticalAlignment.Center:
                    element.Add(new XAttribute("alignment-baseline", "central"));
                    break;
                case GphTextVerticalAlignment.Bottom:
                    element.Add(new XAttribute("alignment-baseline", "after-edge"));
                    break;
            }

            // Text is coloured through fill only; no stroke is written.
            AssignFill(element, text.Brush);

            // Setting Value escapes the text as XML content, so markup characters in the text
            // appear literally.
            element.Value = text.Text;
            currentNode.Add(element);
        }

        private XElement ConvertGradientStop(int? offset, int color, double opacity)
        {
            XElement element = new XElement(Svg + "stop");
            // A null offset produces a stop without an offset; the solid-colour case uses this.
            if (offset != null)
                element.Add(new XAttribute("offset", offset.Value + "%"));
            element.Add(new XAttribute("stop-color", GphColors.ColorToHEX(color)));
            // stop-opacity is omitted for fully opaque colours, where the SVG default of 1
            // applies.
            if (opacity < 1d)
                element.Add(new XAttribute("stop-opacity", opacity));
            return element;
        }

        private string ConvertBrush(GphBrush brush)
        {
            // An opaque solid brush returns its hex colour inline and creates no definition. A
            // solid brush with opacity 0.5 instead becomes a one-stop linearGradient that carries
            // stop-opacity 0.5 and is referenced as url(#key).
            if (brush.Style == GphBrushStyle.Solid && brush.Opacity >= 1d)
                return GphColors.ColorToHEX(brush.Color);   // Use solid color as brush
            // Use color gradient as brush
            string key = GetBrushKey(brush);
            if (!brushDefNodes.TryGetValue(key, out XElement element))
            {
                switch (brush.Style)
                {
                    case GphBrushStyle.Solid:
                        element = new XElement(Svg + "linearGradient");
                        element.Add(new XAttribute("id", key));
                        element.Add(ConvertGradientStop(null, brush.Color, brush.Opacity));
                        break;
                    case GphBrushStyle.LinearGradient:
                    // The reflected style is emitted exactly like the plain linear one: a
                    // horizontal run from Color at 0% to ColorTo at 100%.
                    case GphBrushStyle.LinearReflectedGradient:
                        element = new XElement(Svg + "linearGradient");
                        element.Add(new XAttribute("id", key));
                        element.Add(new XAttribute("x1", "0%"), new XAttribute("y1", "0%"), new XAttribute("x2", "100%"), new XAttribute("y2", "0%"));
                        element.Add(ConvertGradientStop(0, brush.Color, brush.Opacity));
                        element.Add(ConvertGradientStop(100, brush.ColorTo, brush.Opacity));
                        break;
                    case GphBrushStyle.RadialGradient:
                        element = new XElement(Svg + "radialGradient");
                        element.Add(new XAttribute("id", key));
                        element.Add(new XAttribute("cx", "50%"), new XAttribute("cy", "50%"), new XAttribute("r", "50%"));
                        element.Add(ConvertGradientStop(0, brush.Color, brush.Opacity));
                        element.Add(ConvertGradientStop(100, brush.ColorTo, brush.Opacity));
                        break;
                    default:
                        // Any brush style not listed throws, so a new style must be added here
                        // before it is used.
                        throw new NotImplementedException();
                }
                // The definition is added only on the first request for a key; later calls return
                // the url immediately.
                defsNode.Add(element);
                brushDefNodes.Add(key, element);
            }
            return string.Format("url(#{0})", key);
        }

        private void AssignStroke(XElement element, GphDash dash)
        {
            // The stroke is always written, so every outlined element gets a stroke colour and
            // width, even when the fill is skipped.
            element.Add(new XAttribute("stroke", ConvertBrush(dash.Brush)));
            element.Add(new XAttribute("stroke-width", ConvertPenThickness(dash)));
            // Solid lines get no dasharray. The other patterns are fixed lengths in user units,
            // not multiplied by the stroke width; for example, Dash is 6 on and 2 off.
            if (dash.Style != GphDashStyle.Solid)
            {
                int[] dasharray;
                switch (dash.Style)
                {
                    case GphDashStyle.Dash:
                        dasharray = new[] { 6, 2 };
                        break;
                    case GphDashStyle.DashDot:
                        dasharray = new[] { 6, 2, 2, 2 };
                        break;
                    case GphDashStyle.DashDotDot:
                        dasharray = new[] { 6, 2, 2, 2, 2, 2 };
                        break;
                    case GphDashStyle.Dot:
                        // SVG repeats an odd-length list to make it even, so this gives equal
                        // 2-unit dots and gaps.
                        dasharray = new[] { 2, 2, 2 };
                        break;
                    default:
                        throw new NotImplementedException();
                }
                element.Add(new XAttribute("stroke-dasharray", string.Join(",", dasharray)));
            }
        }

        private void AssignFill(XElement element, GphBrush brush)
        {
            // An empty brush writes no fill attribute, so SVG's default fill applies to the
            // element.
            if (brush.IsEmpty)
                return;

            element.Add(new XAttribute("fill", ConvertBrush(brush)));
        }
    }
}
