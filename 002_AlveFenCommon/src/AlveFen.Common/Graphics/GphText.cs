using AlveFen.Common.Geometry;

namespace AlveFen.Common.Graphics
{
    /// <summary>
    /// Output Descriptor for rendering a text.
    /// </summary>
    public class GphText : GphObject
    {
        /// <summary>
        /// Defaults are Arial at 12 points, no rotation, anchored top-left, with no style.
        /// </summary>
        public GphText(DoublePoint origin, string text)
        {
            this.Origin = origin;
            this.Text = text;
            this.Font = "Arial";
            this.Size = 12d;
            this.Rotation = 0d;
            this.HorizontalAlignment = GphTextHorizontalAlignment.Left;
            this.VerticalAlignment = GphTextVerticalAlignment.Top;
            this.Style = GphTextStyle.None;
            this.Brush = new GphBrush(0);
        }


        /// <summary>
        /// Text is left empty, so this instance draws nothing until Text is assigned.
        /// </summary>
        public GphText()
            : this(default(DoublePoint), string.Empty)
        { }

        /// <summary>
        /// Top left origin point for rendering the text. Units are pixels.
        /// </summary>
        public DoublePoint Origin { get; set; }

        /// <summary>
        /// Text to render to the output.
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// Font name. E.g. Arial, Times New Roman, etc.
        /// </summary>
        public string Font { get; set; }

        /// <summary>
        /// Font size as device independent points.
        /// </summary>
        public double Size { get; set; }

        /// <summary>
        /// The rotation angle, around the center, in radians.
        /// </summary>
        public double Rotation { get; set; }

        /// <summary>
        /// The angle in degree.
        /// </summary>
        public double RotationAsDegrees
        {
            get { return RightAngledTriangle.RadiansToDegrees(Rotation); }

            // Only Rotation is stored; degrees are converted to radians, so reading back may
            // differ slightly by rounding.
            set { Rotation = RightAngledTriangle.DegreesToRadians(value); }
        }

        public GphTextHorizontalAlignment HorizontalAlignment { get; set; }

        public GphTextVerticalAlignment VerticalAlignment { get; set; }

        public GphTextStyle Style { get; set; }

        public GphBrush Brush { get; set; }

        protected override void DoRender(IGphOutput output)
        {
            // Null or empty Text renders nothing, so DrawText is called here only with non-empty
            // text.
            if (!string.IsNullOrEmpty(Text))
                output.DrawText(this);
        }
    }
}
