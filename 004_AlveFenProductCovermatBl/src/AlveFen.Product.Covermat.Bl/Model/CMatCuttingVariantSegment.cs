/*
 * Wraps a bin packer result that pairs a segment variant with an offset, and presents that variant
 * placed on a bin. Offset comes from the packer result. Position, Length, Width and Material are
 * read live from the variant on every access. Centroid and outline are shifted by the offset along
 * X only, since the packing runs along the bin length.
 */
using AlveFen.FFrx.Common;
using AlveFen.FFrx.Common.Attributes;
using AlveFen.Common.Geometry;
using AlveFen.Common.BinPacking1D;
using System.Collections.Generic;
using System.Linq;

namespace AlveFen.Product.Covermat.Model
{
    [Entity]
    public class CMatCuttingVariantSegment
    {
        private BinPacker1DVariantSegment<CMatBin, CMatSegmentVariant> variantSegment;

        public CMatCuttingVariantSegment(BinPacker1DVariantSegment<CMatBin, CMatSegmentVariant> variantSegment)
        {
            this.variantSegment = variantSegment;
        }

        /// <summary>
        /// Das Segment bzw. die Segmentvariante des Segmentes.
        /// </summary>
        [ManyToOne(MetaUsage = MetaUsage.All)]
        public CMatSegmentVariant Segment
        {
            get { return variantSegment.Segment; }
        }

        [Column(MetaUsage = MetaUsage.All)]
        public int Position
        {
            get { return Segment.Position; }
        }

        [Column(MetaUsage = MetaUsage.All)]
        public double Offset
        {
            get { return variantSegment.Offset; }
        }

        [Column(MetaUsage = MetaUsage.All)]
        public double Length
        {
            get { return Segment.Length; }
        }

        [Column(MetaUsage = MetaUsage.All)]
        public double Width
        {
            get { return Segment.Width; }
        }

        [ManyToOne(MetaUsage = MetaUsage.All)]
        public CMatMaterial Material
        {
            get { return Segment.Material; }
        }

        [Column(MetaUsage = MetaUsage.All)]
        public DoublePoint Centroid
        {
            // Only X is moved and Y stays as it is. For example, a variant centroid of (50, 20)
            // with an offset of 300 gives (350, 20).
            get { return new DoublePoint(Segment.Centroid.X + Offset, Segment.Centroid.Y); }
        }

        [Column(MetaUsage = MetaUsage.All)]
        public IEnumerable<DoublePoint> Geometry
        {
            // The shifted points are computed lazily, so each enumeration reads the variant
            // geometry and the current offset again.
            get { return Segment.Geometry.Select(p => new DoublePoint(p.X + Offset, p.Y)); }
        }
    }
}
