using AlveFen.Common.Geometry;

namespace AlveFen.Common.Graphics
{
    /// <summary>
    /// A line series.
    /// </summary>
    public class GphChartLineSeries : GphChartSeries
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="GphChartLineSeries" /> class.
        /// </summary>
        public GphChartLineSeries()
        {
            // Anchors default to size 5 and lines to a thickness of 2.
            this.AnchorTemplate = new GphAnchor() { Size = 5 };
            this.LineTemplate = new GphLine();
            this.LineTemplate.Dash.Thickness = 2;
        }
        #endregion
        #region Properties
        /// <summary>
        /// Anchor of the start of the line value.
        /// </summary>
        public GphAnchor AnchorTemplate { get; set; }

        /// <summary>
        /// Line value.
        /// </summary>
        public GphLine LineTemplate { get; set; }
        #endregion
        #region Overrides
        /// <summary>
        /// Gets or sets BorderColor in 0000AARRGGBB format.
        /// </summary>
        public override int Color
        {
            get
            {
                return this.LineTemplate.Dash.Brush.Color;
            }

            // Setting Color paints the line and the anchors alike. The getter reports only the
            // line brush, so a later direct change to the anchor brush is not reflected.
            set
            {
                this.LineTemplate.Dash.Brush.Color = value;
                this.AnchorTemplate.Brush.Color = value;
            }
        }

        /// <summary>
        /// Computes sizing data, that influence chart rendering.
        /// </summary>
        internal override void ComputeSizes(GphChart chart)
        {
        }

        /// <summary>
        /// Draws nothing, and ComputeSizes likewise leaves the layout unchanged.
        /// </summary>
        protected override void DoRender(IGphOutput output)
        {
        }
        #endregion
    }
}
