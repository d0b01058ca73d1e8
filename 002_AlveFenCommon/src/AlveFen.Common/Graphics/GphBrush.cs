namespace AlveFen.Common.Graphics
{
    /// <summary>
    /// Fill of a shape or colour of a line or text. Colours are Windows COLORREF values (0x00BBGGRR); -1 is no colour.
    /// </summary>
    public class GphBrush
    {
        public GphBrush(int color)
        {
            Color = color;
            ColorTo = color;
            Style = GphBrushStyle.Solid;
            Opacity = 1d;
        }

        public GphBrush()
            : this(-1)
        { }

        public int Color { get; set; }

        /// <summary>
        /// The end colour of a gradient.
        /// </summary>
        public int ColorTo { get; set; }

        public GphBrushStyle Style { get; set; }

        public double Opacity { get; set; }

        public bool IsEmpty => Color == -1;
    }
}
