/*
 * Two right-angled-triangle types built on RightAngledTriangle's SetValue and Clear store.
 * RightAngledTriangleComputer sends each side or angle assignment through SetValue with its VType,
 * while RightAngledTriangleLine derives the triangle from two points: any change to a point clears
 * the base values and re-feeds the absolute horizontal and vertical distances as Adjacent and
 * Opposite.
 */
using System;

namespace AlveFen.Common.Geometry
{
    public class RightAngledTriangleComputer : RightAngledTriangle
    {
        /// <summary>
        /// Starts from cleared base values, through the Clear below that forwards to the base.
        /// </summary>
        public RightAngledTriangleComputer()
        {
            Clear();
        }

        #region public override double Opposite
        /// <summary>
        /// Sets<Br/>
        /// </summary>
        public override double Opposite
        {
            get { return base.Opposite; }
            set { SetValue(RightAngledTriangle.VType.Opposite, value); }
        }
        #endregion

        #region public override double Adjacent
        /// <summary>
        /// Sets<Br/>
        /// </summary>
        public override double Adjacent
        {
            get { return base.Adjacent; }
            set { SetValue(RightAngledTriangle.VType.Adjacent, value); }
        }
        #endregion

        #region public override double Hypotenuse
        /// <summary>
        /// Sets<Br/>
        /// </summary>
        public override double Hypotenuse
        {
            get { return base.Hypotenuse; }
            set { SetValue(RightAngledTriangle.VType.Hypotenuse, value); }
        }
        #endregion

        #region public override double Alpha
        /// <summary>
        /// Sets<Br/>
        /// </summary>
        public override double Alpha
        {
            get { return base.Alpha; }
            set { SetValue(RightAngledTriangle.VType.Alpha, value); }
        }
        #endregion

        #region public override double Beta
        /// <summary>
        /// Sets<Br/>
        /// </summary>
        public override double Beta
        {
            get { return base.Beta; }
            set { SetValue(RightAngledTriangle.VType.Beta, value); }
        }
        #endregion

        public void Clear()
        {
            base.Clear();
        }
    }

    /// <summary>
    /// Gets/Sets<Br/>
    /// double Opposite<br/>
    /// double Adjacent<br/>
    /// DoublePoint Point1<br/>
    /// DoublePoint Point2<br/>
    /// </summary>
    public class RightAngledTriangleLine : RightAngledTriangle
    {
        #region Cons
        public RightAngledTriangleLine()
            : base()
        { }

        /// <summary>
        /// Fields are set directly so ReloadPoints runs once with both points in place, not after
        /// each.
        /// </summary>
        public RightAngledTriangleLine(DoublePoint point1, DoublePoint point2)
            : this()
        {
            this.point1 = point1;
            this.point2 = point2;
            ReloadPoints();
        }
        #endregion

        #region Point1
        private DoublePoint point1;
        /// <summary>
        /// Gets/Sets<Br/>
        /// </summary>
        public virtual DoublePoint Point1
        {
            get { return this.point1; }
            set
            {
                // Only a changed point triggers ReloadPoints, which clears and refills the base
                // values.
                if (this.point1 != value)
                {
                    this.point1 = value;
                    ReloadPoints();
                }
            }
        }
        #endregion

        #region Point2
        private DoublePoint point2;
        /// <summary>
        /// Gets/Sets<Br/>
        /// </summary>
        public virtual DoublePoint Point2
        {
            get { return this.point2; }
            set
            {
                if (this.point2 != value)
                {
                    this.point2 = value;
                    ReloadPoints();
                }
            }
        }
        #endregion

        #region public override double Opposite
        /// <summary>
        /// Gets/Sets<Br/>
        /// </summary>
        public override double Opposite
        {
            // Signed difference, unlike the absolute value ReloadPoints stores in the base: Point1
            // (0,0) and Point2 (3,-4) read here as -4 while the base gets 4.
            get { return Point2.Y - Point1.Y; }
            // Moves Point2 only, keeping Point1 fixed; with Point1 (1,2) a value of 5 puts
            // Point2.Y at 7, and the Point2 setter then reloads.
            set { Point2 = new DoublePoint(Point2.X, Point1.Y + value); }
        }
        #endregion

        #region public override double Adjacent
        /// <summary>
        /// Gets/Sets<Br/>
        /// </summary>
        public override double Adjacent
        {
            get { return Point2.X - Point1.X; }
            // Same as Opposite along X: Point1.X plus value becomes Point2.X.
            set { Point2 = new DoublePoint(Point1.X + value, Point2.Y); }
        }
        #endregion

        #region private void ReloadPoints()
        private void ReloadPoints()
        {
            // Clearing first means a line with an empty point leaves the base without values
            // instead of stale ones.
            Clear();
            if (!Point1.IsEmpty && !Point2.IsEmpty)
            {
                SetValue(RightAngledTriangle.VType.Opposite, Math.Abs(Point2.Y - Point1.Y));
                SetValue(RightAngledTriangle.VType.Adjacent, Math.Abs(Point2.X - Point1.X));
            }
        }
        #endregion
    }
}
