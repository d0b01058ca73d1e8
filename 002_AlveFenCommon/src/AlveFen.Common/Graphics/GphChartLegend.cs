using AlveFen.Common.Geometry;

namespace AlveFen.Common.Graphics
{
    /// <summary>
    /// GphChart Legend.
    /// </summary>
    public class GphChartLegend : GphObject
    {
        #region Contructor
        /// <summary>
        /// Initializes a new instance of the <see cref="GphChartLegend" /> class.
        /// </summary>
        public GphChartLegend()
        {
            // Position has a private setter, so it always stays Right. Because Compute zeroes
            // ComputedRect, that side still loses no width.
            this.Position = GphPosition.Right;
        }
        #endregion
        #region Properties
        /// <summary>
        /// Gets the position of the legend.
        /// </summary>
        /// <value>The position.</value>
        public GphPosition Position { get; private set; }

        /// <summary>
        /// Gets or sets the size.
        /// </summary>
        /// <value>The size.</value>
        public double Size { get; set; }

        /// <summary>
        /// Gets or sets the computed rect.
        /// </summary>
        /// <value>The computed rect.</value>
        public DoubleRect ComputedRect { get; internal set; }
        #endregion

        #region Render

        /// <summary>
        /// Draws nothing, so rendering the legend produces no output.
        /// </summary>
        protected override void DoRender(IGphOutput output)
        {
        }
        #endregion
    }
}
