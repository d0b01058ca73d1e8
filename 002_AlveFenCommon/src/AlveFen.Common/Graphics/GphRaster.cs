/*
 * Draws a grid over a Width by Height area, horizontal lines first and then vertical ones, spaced
 * one scale unit apart and shifted by the output scale's origin. Every fifth and tenth line uses a
 * thicker template. The three templates are reused, with their Line rewritten before each render.
 */
using AlveFen.Common.Geometry;
using System;

namespace AlveFen.Common.Graphics
{
    public class GphRaster : GphObject
    {

        public GphRaster()
          : base()
        {
            Line1Template = new GphLine();
            Line1Template.Dash.Thickness = 0.1;
            Line1Template.AssignParent(this);

            Line5Template = new GphLine();
            Line5Template.Dash.Thickness = 0.3;
            Line5Template.AssignParent(this);

            Line10Template = new GphLine();
            Line10Template.Dash.Thickness = 0.5;
            Line10Template.AssignParent(this);

            Width = 5000;
            Height = 5000;
        }

        public double Width { get; set; }

        public double Height { get; set; }

        public GphLine Line1Template { get; set; }

        public GphLine Line5Template { get; set; }

        public GphLine Line10Template { get; set; }

        protected override void DoRender(IGphOutput output)
        {
            DoRender(output, true);
            DoRender(output, false);
        }

        /// <summary>
        /// Handles one axis: offset is the origin along the stepping axis, and start is the origin
        /// along the line's own axis; with no scale, both are 0 and the step is 1. Example: offset
        /// 12 and probe 5 give a starting index of -3, so p=-12 gets index -2 and p=-2 gets index
        /// 0, a thick line.
        /// </summary>
        private void DoRender(IGphOutput output, bool horizontal)
        {
            var offset = output.Scale != null ? (horizontal ? output.Scale.Origin.Y : output.Scale.Origin.X) : 0;
            var start = output.Scale != null ? (horizontal ? output.Scale.Origin.X : output.Scale.Origin.Y) : 0;
            var max = (horizontal ? Height : Width) - offset;
            var length = horizontal ? Width : Height;
            var probe = output.Scale != null ? output.Scale.UnitSize : 1;
            // A zero or negative unit size would never advance p, so nothing is drawn.
            if (probe <= 0) return;
            int index = -(int)(offset / probe) - 1;
            for (var p = -offset; p <= max; p += probe)
            {
                index++;
                var line = Line1Template;
                // Math.Abs keeps negative indexes, whose remainder is negative in C#, on the same
                // 0 and 5 cases.
                switch (Math.Abs(index % 10))
                {
                    case 0:
                        line = Line10Template;
                        break;
                    case 5:
                        line = Line5Template;
                        break;
                }
                if (horizontal)
                {
                    line.Line = new DoubleLine(-start, p, -start + length, p);
                }
                else
                {
                    line.Line = new DoubleLine(p, -start, p, -start + length);
                }
                line.Render(output);
            }
        }
    }
}
