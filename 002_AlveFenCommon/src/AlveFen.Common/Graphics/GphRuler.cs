/*
 * A ruler drawn along its own line. After the base line renders, a tick goes out every scale unit:
 * long at each tenth, medium at each fifth and short otherwise, with numeric labels at long ticks.
 * Init places the line on one side of an area and sets the tick direction and origin offset. The
 * tick and text templates are reused and rewritten for each tick.
 */
using AlveFen.Common.Geometry;
using System;

namespace AlveFen.Common.Graphics
{
    public class GphRuler : GphLine
    {

        public GphRuler()
          : base()
        {
            Depth = 10;
            Direction = GphRulerDirection.Up;

            Line1Template = new GphLine();
            Line1Template.Dash.Thickness = 0.1;
            Line1Template.AssignParent(this);

            Line5Template = new GphLine();
            Line5Template.Dash.Thickness = 0.3;
            Line5Template.AssignParent(this);

            Line10Template = new GphLine();
            Line10Template.Dash.Thickness = 0.5;
            Line10Template.AssignParent(this);

            TextTemplate = new GphText() { HorizontalAlignment = GphTextHorizontalAlignment.Center, VerticalAlignment = GphTextVerticalAlignment.Center };
            TextTemplate.AssignParent(this);
        }

        public double Depth { get; set; }

        public double Origin { get; set; }

        public GphRulerDirection Direction { get; set; }

        public GphLine Line1Template { get; set; }

        public GphLine Line5Template { get; set; }

        public GphLine Line10Template { get; set; }

        public GphText TextTemplate { get; set; }

        /// <summary>
        /// Places the line on the given side, shifted by minus the origin; Right and Bottom sit one
        /// depth further out. Example: Top with length 100 and origin (10, 20) gives a line from
        /// (-10,-20) to (90,-20), Direction Down and Origin 10.
        /// </summary>
        public void Init(GphPosition position, double length, double depth, DoublePoint origin)
        {
            Depth = depth;
            switch (position)
            {
                case GphPosition.Left:
                    Line = new DoubleLine(-origin.X, -origin.Y, -origin.X, length - origin.Y);
                    Direction = GphRulerDirection.Up;
                    Origin = origin.Y;
                    break;
                case GphPosition.Top:
                    Line = new DoubleLine(-origin.X, -origin.Y, length - origin.X, -origin.Y);
                    Direction = GphRulerDirection.Down;
                    Origin = origin.X;
                    break;
                case GphPosition.Right:
                    Line = new DoubleLine(-origin.X + depth, -origin.Y, -origin.X + depth, length - origin.Y);
                    Direction = GphRulerDirection.Down;
                    Origin = origin.Y;
                    break;
                case GphPosition.Bottom:
                    Line = new DoubleLine(-origin.X, -origin.Y + depth, length - origin.X, -origin.Y + depth);
                    Direction = GphRulerDirection.Up;
                    Origin = origin.X;
                    break;
            }
        }

        /// <summary>
        /// Converts a depth given in output units back through the scale before placing the ruler
        /// at the scale's origin.
        /// </summary>
        public void Init(GphPosition position, double length, double destDepth, GphScale scale)
        {
            Init(position, length, scale.ConvertBackSize(destDepth), scale.Origin);
        }

        protected override void DoRender(IGphOutput output)
        {
            base.DoRender(output);
            // Sample text, so that the label height can be measured before any real label is set.
            TextTemplate.Text = "1";
            double length = Line.Length - Origin;
            double angle = Line.Angle;
            double probe = output.Scale != null ? output.Scale.UnitSize : 1;
            double textHeight = output.GetTextHeight(TextTemplate);
            double depth = Depth;

            if (probe <= 0) return;
            // In both branches, the tick depth shrinks by the text height. For Down, both depth
            // and text height also change sign, which puts the ticks and labels on the other side
            // of the line.
            if (Direction == GphRulerDirection.Down)
            {
                depth = -depth + textHeight;
                textHeight = -textHeight;
            }
            else
            {
                depth -= textHeight;
            }

            // Ticks are built as if the line were horizontal from Point1, then rotated about
            // Point1 by the line's angle; an angle of 0 skips the rotation.
            var move = angle == 0 ? new Func<DoublePoint, DoublePoint>(p => p) : new Func<DoublePoint, DoublePoint>(p => p.Rotate(Line.Point1, angle));
            int count = -1;
            // The first tick gets index -(int)(Origin/probe), so when Origin is a multiple of the
            // unit, the tick at p = Origin has index 0.
            int index = -(int)(Origin / probe) - 1;
            for (double p = 0; p <= length + Origin; p += probe)
            {
                count++;
                index++;
                GphLine line;
                var p0 = new DoublePoint(Line.Point1.X + p, Line.Point1.Y);
                var p1 = new DoublePoint(Line.Point1.X + p, Line.Point1.Y - depth);
                switch (Math.Abs(index % 10))
                {
                    case 0:
                        line = Line10Template;
                        break;
                    case 5:
                        line = Line5Template;
                        p1.Y += depth - depth / 5 * 4;
                        break;
                    default:
                        line = Line1Template;
                        p1.Y += depth - depth / 3 * 2;
                        break;
                }
                if (line != null)
                {
                    line.Line = new DoubleLine(move(p0), move(p1));
                    line.Render(output);
                }
                // Labels appear only at long ticks after the first five ticks, and show index
                // times the unit size. They sit half a text height beyond the tick's end.
                if (TextTemplate != null && count >= 5 && index % 10 == 0)
                {
                    TextTemplate.Text = (index * probe).ToString();
                    TextTemplate.Rotation = angle;
                    p0.Y -= depth + textHeight / 2;
                    TextTemplate.Origin = move(p0);
                    TextTemplate.Render(output);
                }
            }
        }
    }
}
