using System.Linq;
using AlveFen.Common.Geometry;

namespace AlveFen.Common.Graphics
{
    /// <summary>
    /// GphChart object for IU controls.
    /// </summary>
    public class GphChartBarSeries : GphChartSeries
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="GphChartBarSeries" /> class.
        /// </summary>
        public GphChartBarSeries()
        {
            // The border starts white. Setting Color replaces both the fill and border colours.
            this.BarTemplate = new GphRectangle();
            this.BarTemplate.BorderDash.Brush.Color = 0xFFFFFF;
        }
        #endregion
        #region Properties
        /// <summary>
        /// Template for Bars render.
        /// </summary>
        public GphRectangle BarTemplate { get; set; }

        /// <summary>
        /// Actual bar rect in device.
        /// </summary>
        public DoubleRect ComputedRect { get; internal set; }

        /// <summary>
        /// Bar orientation in device.
        /// </summary>
        public GphOrientation ComputedOrientation { get; private set; }

        /// <summary>
        /// Unit bar total width in device.
        /// </summary>
        public double ComputedUnitWidth { get; private set; }

        /// <summary>
        /// Bar width in device.
        /// </summary>
        public double ComputedBarWidth { get; private set; }

        /// <summary>
        /// Bar offset in device.
        /// </summary>
        public double ComputedBarOffset { get; private set; }

        /// <summary>
        /// Min value of series.
        /// </summary>
        public int ComputedLowerValue { get; private set; }

        /// <summary>
        /// Max value of series.
        /// </summary>
        public int ComputedHigherValue { get; private set; }
        #endregion
        #region Overrides
        /// <summary>
        /// Gets or sets BorderColor in 0000AARRGGBB format.
        /// </summary>
        public override int Color
        {
            // Only the fill colour is returned. A border colour set directly on BarTemplate is not
            // reflected here.
            get
            {
                return this.BarTemplate.FillBrush.Color;
            }

            set
            {
                this.BarTemplate.FillBrush.Color = value;
                this.BarTemplate.BorderDash.Brush.Color = value;
            }
        }
        #endregion
        #region Functions
        /// <summary>
        /// Computes sizing data, that influence chart rendering.
        /// </summary>
        internal override void ComputeSizes(GphChart chart)
        {
            // Calcula a posição na grade.
            this.ComputedRect = chart.Grid.ComputedRect;
            this.ComputedOrientation = chart.Grid.Orientation;

            // This must run before ComputedDataValues is read below, since it fills that array
            // from the category values.
            ComputeDataValues(chart, chart.Grid.CategoryAxis.ComputedValues);

            // Calcula o tamanho proporcional da barra.
            int totalcount = chart.Series.Count(series => series is GphChartBarSeries);
            // Zero-based slot of this series among the bar series, counted by reference. If this
            // series is not in chart.Series, every bar series is counted.
            int currentcount = chart.Series.TakeWhile(series => !object.ReferenceEquals(series, this)).Count(series => series is GphChartBarSeries);
            int datavals = this.ComputedDataValues.Length;
            double step = (this.ComputedOrientation == GphOrientation.Horizontal) ? this.ComputedRect.Width : this.ComputedRect.Height;

            // Example: a width of 600 with 4 values and 2 bar series gives a unit of 150 and a bar
            // width of 50. The offset is 25 for the first series and 75 for the second. With no
            // values, the whole extent is one unit.
            this.ComputedUnitWidth = datavals > 0 ? step / datavals : step;
            // The extra +1 slot is split as half a bar width before the first bar and half after
            // the last.
            this.ComputedBarWidth = this.ComputedUnitWidth / (totalcount + 1);
            this.ComputedBarOffset = this.ComputedBarWidth / 2.0 + (this.ComputedBarWidth * currentcount);
            this.ComputedLowerValue = chart.Grid.ValueAxis.ComputedLowerValue;
            this.ComputedHigherValue = chart.Grid.ValueAxis.ComputedHigherValue;
        }

        /// <summary>
        /// Common Functionalities to Render of derived objects.
        /// </summary>
        protected override void DoRender(IGphOutput output)
        {
            int index = 0;

            foreach (var value in this.ComputedDataValues)
            {
                // Bars are spaced one unit apart along the category axis. Index follows the order
                // of ComputedDataValues.
                double offset = this.ComputedUnitWidth * index + this.ComputedBarOffset;

                DoubleRect rectangle = new DoubleRect();

                switch (this.ComputedOrientation)
                {
                    case GphOrientation.Horizontal:
                        rectangle.Left = this.ComputedRect.Left + offset;
                        // Scales the value into the grid height. Example: a height of 200, a range
                        // of 0..100 and a value of 25 give Top = Bottom - 50.
                        rectangle.Top = this.ComputedRect.Bottom - (this.ComputedRect.Height / (this.ComputedHigherValue - ComputedLowerValue) * (value.Value - this.ComputedLowerValue));
                        // Subtracting 2 leaves a gap between neighbouring bars.
                        rectangle.Width = this.ComputedBarWidth - 2.0;
                        rectangle.Bottom = this.ComputedRect.Bottom;
                        break;

                    case GphOrientation.Vertical:
                        rectangle.Left = this.ComputedRect.Left;
                        rectangle.Top = this.ComputedRect.Top + offset;
                        rectangle.Width = this.ComputedRect.Width / (this.ComputedHigherValue - ComputedLowerValue) * (value.Value - this.ComputedLowerValue);
                        rectangle.Height = this.ComputedBarWidth - 2.0;
                        break;
                }

                // Values at or below the lower bound give zero or negative sizes. Clamping keeps
                // at least a 1-unit sliver visible.
                if (rectangle.Width < 1)
                {
                    rectangle.Width = 1;
                }

                if (rectangle.Height < 1)
                {
                    rectangle.Height = 1;
                }

                // One template is reused for every bar, so Rect must be reassigned before each
                // Render.
                BarTemplate.Rect = rectangle;

                BarTemplate.Render(output);

                index++;
            }
        }
        #endregion
    }
}
