using AlveFen.Common.Geometry;

namespace AlveFen.Common.Graphics
{
    /// <summary>
    /// A base class for a axis in a graphic chart.
    /// </summary>
    public abstract class GphChartAxis : GphObject
    {
        /// <summary>
        /// Computes the values.
        /// </summary>
        internal abstract void ComputeValues(GphChart chart);

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="GphChartAxis" /> class.
        /// </summary>
        protected GphChartAxis()
        {
            TextTemplate = new GphText();

            // Grid lines default to thin dotted strokes, with labels 5 units off the line.
            LineTemplate = new GphLine();
            LineTemplate.Dash.Style = GphDashStyle.Dot;
            LineTemplate.Dash.Thickness = 0.5;

            TextMargin = 5.0;
        }
        #endregion
        #region Properties
        /// <summary>
        /// Template for text.
        /// </summary>
        public GphText TextTemplate { get; set; }

        /// <summary>
        /// Template for lines.
        /// </summary>
        public GphLine LineTemplate { get; set; }

        /// <summary>
        /// Size of axis. If not greater than zero, will be computed.
        /// </summary>
        public double Size { get; set; }

        /// <summary>
        /// Margin between the axis and its texts.
        /// </summary>
        public double TextMargin { get; set; }

        /// <summary>
        /// Indicates that this axis will be duplicated in the opposite position.
        /// </summary>
        public bool DoubleSided { get; set; }

        /// <summary>
        /// Indicates that this axis values are the explicit values inside Values.
        /// </summary>
        public object[] Values { get; set; }

        /// <summary>
        /// Indicates that this axis values are the computed values.
        /// </summary>
        public object[] ComputedValues { get; internal set; }

        /// <summary>
        /// Indicates that this axis values are the computed texts.
        /// </summary>
        public string[] ComputedLabels { get; internal set; }

        /// <summary>
        /// Position of the axis.
        /// </summary>
        public GphPosition ComputedPosition { get; internal set; }

        /// <summary>
        /// Gets the computed orientation.
        /// </summary>
        public GphOrientation ComputedOrientation
        {
            get
            {
                return this.ComputedPosition.GetOrientation();
            }
        }

        /// <summary>
        /// The resulted computed rect of the axis;
        /// </summary>
        public DoubleRect ComputedRect { get; internal set; }
        #endregion

        /// <summary>
        /// Folds Right to Left and Top to Bottom. This undoes a previous SwitchComputedPosition, so
        /// the first pass always draws on the base side.
        /// </summary>
        public void ResetComputedPosition()
        {
            if (ComputedPosition == GphPosition.Right)
            {
                ComputedPosition = GphPosition.Left;
            }

            if (ComputedPosition == GphPosition.Top)
            {
                ComputedPosition = GphPosition.Bottom;
            }
        }

        /// <summary>
        /// Switches the position of double-sided axis.
        /// </summary>
        /// <returns>True if doubled; otherwise, false.</returns>
        public bool SwitchComputedPosition()
        {
            // A single-sided axis keeps its position and reports false, so the caller skips the
            // second pass.
            if (!this.DoubleSided)
            {
                return false;
            }

            this.ComputedPosition = this.ComputedPosition.GetOpposite();

            return true;
        }

        /// <summary>
        /// Computes the size of label.
        /// </summary>
        /// <returns>Size in device units.</returns>
        internal double ComputeLabelSize(IGphOutput output)
        {
            // A positive Size is a fixed band and skips text measurement.
            if (this.Size > 0)
            {
                return this.Size;
            }

            // The band is the largest label extent on the axis plus TextMargin: height for
            // horizontal axes, width for vertical ones. An axis with no labels gives 0, without
            // the margin.
            double result = 0.0;
            var orientation = this.ComputedOrientation;

            foreach (var item in this.ComputedLabels)
            {
                // Measures through the shared template, which is left holding the last label;
                // DoRender sets the text again before drawing.
                this.TextTemplate.Text = item;

                double computed = 0;

                switch (orientation)
                {
                    case GphOrientation.Horizontal:
                        computed = output.GetTextHeight(this.TextTemplate) + this.TextMargin;
                        break;

                    case GphOrientation.Vertical:
                        computed = output.GetTextWidth(this.TextTemplate) + this.TextMargin;
                        break;
                }

                if (computed > result)
                {
                    result = computed;
                }
            }

            return result;
        }

        #region Overrides
        /// <summary>
        /// Renders the lines and labels of the axis.
        /// </summary>
        protected override void DoRender(IGphOutput output)
        {
            // Category labels sit between grid lines, value labels on them. Four categories on a
            // rect 400 wide give spacing 100, five lines at 0 to 400, and labels centered at 50,
            // 150, 250 and 350. Five value labels give four intervals of 100, with a label at each
            // of the five lines.
            bool iscategory = this is GphChartCategoryAxis;
            int labels = this.ComputedLabels.Length;
            int count = iscategory ? labels : labels - 1;
            double singlespacing = 0.0;

            switch (ComputedOrientation)
            {
                case GphOrientation.Horizontal:
                    singlespacing = this.ComputedRect.Width / count;
                    break;

                case GphOrientation.Vertical:
                    singlespacing = this.ComputedRect.Height / count;
                    break;
            }

            // The inclusive bound draws count + 1 lines, which closes the last interval.
            for (int i = 0; i <= count; ++i)
            {
                DoublePoint start = new DoublePoint();
                DoublePoint finish = new DoublePoint();

                switch (ComputedOrientation)
                {
                    case GphOrientation.Horizontal:
                        start.X = this.ComputedRect.Left + (singlespacing * i);
                        start.Y = this.ComputedRect.Bottom;

                        finish.X = start.X;
                        finish.Y = this.ComputedRect.Top;
                        break;

                    case GphOrientation.Vertical:
                        start.X = this.ComputedRect.Left;
                        start.Y = this.ComputedRect.Top + (singlespacing * i);

                        finish.X = this.ComputedRect.Right;
                        finish.Y = start.Y;
                        break;
                }

                LineTemplate.Line = new DoubleLine(start, finish);
                LineTemplate.Render(output);

                // Category axes draw one more line than they have labels, so the last line gets no
                // label.
                if (i < labels)
                {
                    DoublePoint origin = new DoublePoint();

                    // Labels sit TextMargin outside the line and are aligned away from the plot.
                    // Category labels also shift by half a spacing to the middle of their cell.
                    switch (ComputedPosition)
                    {
                        case GphPosition.Left:
                            origin.X = start.X - TextMargin;
                            origin.Y = start.Y + (iscategory ? (singlespacing / 2) : 0);

                            TextTemplate.VerticalAlignment = GphTextVerticalAlignment.Center;
                            TextTemplate.HorizontalAlignment = GphTextHorizontalAlignment.Right;
                            break;

                        case GphPosition.Top:
                            origin.X = start.X + (iscategory ? (singlespacing / 2) : 0);
                            origin.Y = finish.Y - TextMargin;

                            TextTemplate.VerticalAlignment = GphTextVerticalAlignment.Bottom;
                            TextTemplate.HorizontalAlignment = GphTextHorizontalAlignment.Center;
                            break;

                        case GphPosition.Right:
                            origin.X = finish.X + TextMargin;
                            origin.Y = finish.Y + (iscategory ? (singlespacing / 2) : 0);

                            TextTemplate.VerticalAlignment = GphTextVerticalAlignment.Center;
                            TextTemplate.HorizontalAlignment = GphTextHorizontalAlignment.Left;
                            break;

                        case GphPosition.Bottom:
                            origin.X = start.X + (iscategory ? (singlespacing / 2) : 0);
                            origin.Y = start.Y + TextMargin;

                            TextTemplate.VerticalAlignment = GphTextVerticalAlignment.Top;
                            TextTemplate.HorizontalAlignment = GphTextHorizontalAlignment.Center;
                            break;
                    }

                    TextTemplate.Origin = origin;
                    TextTemplate.Text = ComputedLabels[i];

                    TextTemplate.Render(output);
                }
            }
        }
        #endregion
    }
}
