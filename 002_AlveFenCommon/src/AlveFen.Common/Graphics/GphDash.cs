namespace AlveFen.Common.Graphics
{
    /// <summary>
    /// Pen of a line or border: thickness in device points, style and colour.
    /// </summary>
    public class GphDash
    {
        public GphDash()
        {
            Thickness = 1d;
            Style = GphDashStyle.Solid;
            Brush = new GphBrush(0);
        }

        public double Thickness { get; set; }

        public GphDashStyle Style { get; set; }

        public GphBrush Brush { get; set; }
    }
}
