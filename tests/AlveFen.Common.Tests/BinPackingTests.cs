/*
 * Checks one-dimensional cutting of segment lengths from stock lengths, with a 5-unit cut between
 * pieces. One test item type serves as both bin and segment.
 */
using System.Collections.Generic;
using System.Linq;
using AlveFen.Common.BinPacking1D;
using AlveFen.Common.Geometry;
using Xunit;

namespace AlveFen.Common.Tests
{
    public class BinPackingTests
    {
        /// <summary>
        /// A Count of 0 means unlimited stock. Width, the direction flags and the geometry are
        /// fixed, so only lengths and counts affect the result.
        /// </summary>
        private class Item : IBinPacker1DBin, IBinPacker1DSegment
        {
            public Item(double length, int count) { Length = length; Count = count; }
            public double Length { get; }
            public int Count { get; }
            public bool UnlimitCount => Count == 0;
            public double Width => 1;
            public bool StrictDirection => false;
            public bool StrictTop => false;
            public IEnumerable<DoublePoint> Geometry => null;
        }

        [Fact]
        public void SegmentsAreCutFromStockWithLeastWaste()
        {
            Item bin100 = new Item(100, 2), bin60 = new Item(60, 0);   // 0 = unlimited stock
            Item s45 = new Item(45, 3), s30 = new Item(30, 2), s120 = new Item(120, 1);
            var packer = new BinPacker1D<Item, Item>() { CutWidth = 5 };
            packer.Bins.AddRange(new[] { bin100, bin60 });
            packer.Segments.AddRange(new[] { s45, s30, s120 });

            packer.Compute();

            // 100: 45 + cut + 45 (waste 5); then 60: 45 (waste 15, better than 100: 45+30); then 60: 30, twice
            var variants = packer.Variants.Select(v => (v.Bin, v.Count, v.WasteLength, string.Join("+", v.Segments.Select(s => s.Length)))).ToList();
            // Each tuple gives the bin, how many times the variant is cut, its waste and its
            // segment lengths. Two 30s plus a cut need 65, more than 60, so each 30 takes its own
            // 60 bin, which gives a count of 2.
            Assert.Equal(new[] { (bin100, 1, 5d, "45+45"), (bin60, 1, 15d, "45"), (bin60, 2, 30d, "30") }, variants);
            // The second 45 starts at 45 plus the 5-unit cut, which is 50.
            Assert.Equal(50, packer.Variants.First().Segments[1].Offset);
            var uncut = packer.SegmentAllocations.Where(a => a.CountNeed > 0).ToList();
            // The 120 segment is longer than every bin, so it keeps a remaining need.
            Assert.Equal(s120, Assert.Single(uncut).Segment);   // longer than every bin
            // All three 45s are used. The 100 stock of two pieces is cut once, and CountNeed reads
            // 1 for it.
            Assert.Equal(3, packer.SegmentStack.CountUsed(s45));
            Assert.Equal(1, packer.BinStack.CountNeed(bin100));
        }
    }
}
