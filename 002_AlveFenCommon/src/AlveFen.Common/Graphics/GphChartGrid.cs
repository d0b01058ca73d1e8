using AlveFen.Common.Geometry;

namespace AlveFen.Common.Graphics
{
    /// <summary>
    /// GphChart Grid.
    /// </summary>
    public class GphChartGrid : GphObject
    {
        #region Contructor
        /// <summary>
        /// Initializes a new instance of the <see cref="GphChartGrid" /> class.
        /// </summary>
        public GphChartGrid()
        {
            // Both axes exist from construction, and Compute reads them without null checks.
            this.CategoryAxis = new GphChartCategoryAxis();
            this.ValueAxis = new GphChartValueAxis();
        }
        #endregion
        #region Properties
        /// <summary>
        /// Gets or sets the category axis.
        /// </summary>
        /// <value>The category axis.</value>
        public GphChartCategoryAxis CategoryAxis { get; set; }

        /// <summary>
        /// Gets or sets the value axis.
        /// </summary>
        /// <value>The value axis.</value>
        public GphChartValueAxis ValueAxis { get; set; }

        /// <summary>
        /// Gets or sets the grid base orientation.
        /// </summary>
        /// <value>The orientation.</value>
        public GphOrientation Orientation { get; set; }

        public DoubleRect ComputedRect { get; internal set; }
        #endregion

        #region Render

        /// <summary>
        /// Each axis draws once on its base side, Left or Bottom after the reset, and again on the
        /// opposite side when DoubleSided. Resetting first keeps a position left switched by the
        /// previous render from swapping the sides.
        /// </summary>
        protected override void DoRender(IGphOutput output)
        {
            this.CategoryAxis.ResetComputedPosition();
            this.CategoryAxis.Render(output);
            if (this.CategoryAxis.SwitchComputedPosition())
            {
                this.CategoryAxis.Render(output);
            }

            this.ValueAxis.ResetComputedPosition();
            this.ValueAxis.Render(output);
            if (this.ValueAxis.SwitchComputedPosition())
            {
                this.ValueAxis.Render(output);
            }
        }
        #endregion
    }
}
