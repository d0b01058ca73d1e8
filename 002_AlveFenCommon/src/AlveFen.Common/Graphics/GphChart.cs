/*
 * Lays out a chart inside its Width by Height box and then draws it. Compute removes the margin
 * and legend space, builds each series' data values, places the two axes on the left and bottom
 * according to grid orientation, and shrinks the plot area by the axis label sizes. That area is
 * shared by the grid and both axes before each series sizes itself. DoRender runs Compute on every
 * render, then draws the legend, the grid and the series in that order, so series paint over grid
 * lines.
 */
using AlveFen.Common.Geometry;

namespace AlveFen.Common.Graphics
{
    /// <summary>
    /// GraphIO object for IU controls.
    /// </summary>
    public class GphChart : GphObject
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="GphChart" /> class.
        /// </summary>
        public GphChart()
        {
            Width = 1000;
            Height = 800;
            Margin = 5;
            Legend = new GphChartLegend();
            Grid = new GphChartGrid();
            Series = new GphChartSeries[0];
        }
        #endregion
        #region Properties
        /// <summary>
        /// Width of the chart.
        /// </summary>
        public double Width { get; set; }

        /// <summary>
        /// Height of the chart.
        /// </summary>
        public double Height { get; set; }

        /// <summary>
        /// Margin around this Chart.
        /// </summary>
        public double Margin { get; set; }

        /// <summary>
        /// Legend.
        /// </summary>
        public GphChartLegend Legend { get; set; }

        /// <summary>
        /// Grid.
        /// </summary>
        public GphChartGrid Grid { get; set; }

        /// <summary>
        /// Series.
        /// </summary>
        public GphChartSeries[] Series { get; set; }
        #endregion

        public void Compute(IGphOutput output)
        {
            // Zeroed before the position switch reads it, so the legend currently takes no space.
            this.Legend.ComputedRect= new DoubleRect(0, 0, 0, 0);

            // With the defaults of 1000, 800 and 5, this gives a plot area at (5, 5) that is 990
            // by 790.
            var chartrect = new DoubleRect(this.Margin, this.Margin, this.Width - this.Margin * 2.0, this.Height - this.Margin * 2.0);

            switch (Legend.Position)
            {
                case GphPosition.Left:
                    chartrect.Left += this.Legend.ComputedRect.Width;
                    break;

                case GphPosition.Top:
                    chartrect.Top += this.Legend.ComputedRect.Height;
                    break;

                case GphPosition.Right:
                    chartrect.Right -= this.Legend.ComputedRect.Width;
                    break;

                case GphPosition.Bottom:
                    chartrect.Bottom -= this.Legend.ComputedRect.Height;
                    break;
            }

            // Compute data values.
            foreach (var item in this.Series)
            {
                // This must run before the axes compute their values, because the category axis
                // reads each series' ComputedDataValues.
                item.ComputeDataValues(this);
            }

            // A horizontal grid puts the value axis on the left and the category axis at the
            // bottom; any other orientation swaps them.
            GphChartAxis majorAxis = (this.Grid.Orientation != GphOrientation.Horizontal) ? Grid.CategoryAxis : Grid.ValueAxis;
            GphChartAxis minorAxis = (this.Grid.Orientation != GphOrientation.Horizontal) ? Grid.ValueAxis : Grid.CategoryAxis;

            // Positions must be set before ComputeLabelSize, which measures text width or height
            // from the orientation derived from the position.
            majorAxis.ComputedPosition = GphPosition.Left;
            minorAxis.ComputedPosition = GphPosition.Bottom;

            // ComputedLabels must exist before the label sizes below are measured.
            Grid.CategoryAxis.ComputeValues(this);
            Grid.ValueAxis.ComputeValues(this);

            // Compute majorAxis size.
            double labelSize = majorAxis.ComputeLabelSize(output);

            chartrect.Left += labelSize;

            // A double-sided axis repeats its labels on the opposite edge, so the same space is
            // taken from that side as well.
            if (majorAxis.DoubleSided)
            {
                chartrect.Right -= labelSize;
            }

            // Compute minorAxis size.
            double labelWidth = minorAxis.ComputeLabelSize(output);

            chartrect.Bottom -= labelWidth;

            if (minorAxis.DoubleSided)
            {
                chartrect.Top += labelWidth;
            }

            // ComputeSizes on each series reads this shared rectangle and the axis values, so it
            // has to come last.
            this.Grid.ComputedRect = chartrect;
            majorAxis.ComputedRect = chartrect;
            minorAxis.ComputedRect = chartrect;

            // Compute the sizes of each series.
            foreach (var item in this.Series)
            {
                item.ComputeSizes(this);
            }
        }

        #region Overrides

        protected override void DoRender(IGphOutput output)
        {
            this.Compute(output);

            this.Legend.Render(output);

            this.Grid.Render(output);

            foreach (var series in this.Series)
            {
                series.Render(output);
            }
        }
        #endregion
    }
}
