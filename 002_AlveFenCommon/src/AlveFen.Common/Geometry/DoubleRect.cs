namespace AlveFen.Common.Geometry
{
    /// <summary>
    /// An axis-parallel rectangle; Width and Height move Right and Bottom.
    /// </summary>
    public struct DoubleRect
    {
        public DoubleRect(double left, double top, double right, double bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public double Left { get; set; }

        public double Top { get; set; }

        public double Right { get; set; }

        public double Bottom { get; set; }

        public double Width
        {
            get { return Right - Left; }
            set { Right = Left + value; }
        }

        public double Height
        {
            get { return Bottom - Top; }
            set { Bottom = Top + value; }
        }

        public DoublePoint Centroid => new DoublePoint(Left + Width / 2, Top + Height / 2);

        /// <summary>
        /// The same rectangle moved to the centroid.
        /// </summary>
        public DoubleRect SetCentroid(DoublePoint centroid)
        {
            double left = centroid.X - Width / 2, top = centroid.Y - Height / 2;
            return new DoubleRect(left, top, left + Width, top + Height);
        }

        /// <summary>
        /// The same rectangle centred on the reference.
        /// </summary>
        public DoubleRect Center(DoubleRect reference)
        {
            return SetCentroid(reference.Centroid);
        }

        /// <summary>
        /// The rectangle surrounding both rectangles.
        /// </summary>
        public DoubleRect Expand(DoubleRect other)
        {
            return new DoubleRect(System.Math.Min(Left, other.Left), System.Math.Min(Top, other.Top),
                System.Math.Max(Right, other.Right), System.Math.Max(Bottom, other.Bottom));
        }
    }
}
