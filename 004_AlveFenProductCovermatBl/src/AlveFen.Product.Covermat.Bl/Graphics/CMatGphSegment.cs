/*
 * Renders a segment variant as a filled polygon in its material's color, with its position as
 * caption. Three public constructors all reach one private constructor. Only the variant
 * constructor uses the variant's own geometry and adds a top dimension. The segment and
 * cutting-segment constructors draw their own point lists under their variant's styling.
 */
using AlveFen.Common.Geometry;
using AlveFen.Common.Graphics;
using AlveFen.Product.Covermat.Model;
using System.Collections.Generic;

namespace AlveFen.Product.Covermat.Graphics
{
    public class CMatGphSegment : GphPolygon
    {
        public CMatGphSegment(CMatSegmentVariant observable) : this(observable, observable.Geometry, true)
        {
        }

        public CMatGphSegment(CMatSegment observable) : this(observable.Variante, observable.Points)
        {
        }

        public CMatGphSegment(CMatCuttingVariantSegment observable) : this(observable.Segment, observable.Geometry)
        {
        }

        
        /// <summary>
        /// withDimension is true only when called from the variant constructor; otherwise dimension
        /// stays null and DoRender skips it.
        /// </summary>
        private CMatGphSegment(CMatSegmentVariant observable, IEnumerable<DoublePoint> points, bool withDimension = false) : base(points)
        {
            Observable = observable;
            if (withDimension)
            {
                dimension = new GphDimension(GphPosition.Top);
                dimension.SingleObject = Points;
            }
            Update();
        }

        public CMatSegmentVariant Observable { get; set; }

        private GphDimension dimension;

        /// <summary>
        /// Re-reads the material color and position from the observable, and picks a caption color
        /// readable on that fill via GphColors.SelectForeColor. Call it again after the variant's
        /// material or position changes.
        /// </summary>
        public void Update()
        {
            FillBrush.Color = Observable.Material.Color;
            Caption.Text = Observable.Position.ToString();
            Caption.Brush.Color = GphColors.SelectForeColor(FillBrush.Color);
            Refresh();
        }

        protected override void DoRender(IGphOutput output)
        {
            base.DoRender(output);
            if (dimension != null)
            {
                dimension.Render(output);
            }
        }
    }
}
