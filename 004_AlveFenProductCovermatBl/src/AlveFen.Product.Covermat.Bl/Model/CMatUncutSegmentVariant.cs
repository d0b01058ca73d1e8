/*
 * Presents one bin-packing segment allocation as a read-only entity. It shows the segment variant
 * and how many pieces were placed (CountUsed) versus required (CountNeed). Every property reads
 * live from the allocation passed to the constructor, so the values follow that allocation.
 */
using AlveFen.FFrx.Common;
using AlveFen.FFrx.Common.Attributes;
using AlveFen.Common.Geometry;
using AlveFen.Common.BinPacking1D;
using System.ComponentModel;

namespace AlveFen.Product.Covermat.Model
{
    [Entity]
    public class CMatUncutSegmentVariant
    {
        private BinPacker1DSegmentAllocation<CMatBin, CMatSegmentVariant> segmentAllocation;

        public CMatUncutSegmentVariant(BinPacker1DSegmentAllocation<CMatBin, CMatSegmentVariant> segmentAllocation)
        {
            this.segmentAllocation = segmentAllocation;
        }

        /// <summary>
        /// Die Segmentvariante des Segmentes.
        /// </summary>
        [Component(MetaUsage = MetaUsage.All)]
        public CMatSegmentVariant SegmentVariant
        {
            get { return segmentAllocation.Segment; }
        }


        [Column(MetaUsage = MetaUsage.All)]
        public int CountUsed
        {
            get { return segmentAllocation.CountUsed; }
        }

        [Column(MetaUsage = MetaUsage.All)]
        public int CountNeed
        {
            get { return segmentAllocation.CountNeed; }
        }
    }
}
