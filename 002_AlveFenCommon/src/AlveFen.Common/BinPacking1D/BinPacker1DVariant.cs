using System.Collections.Generic;
using System.Linq;

namespace AlveFen.Common.BinPacking1D {
    /// <summary>
    /// A way to cut one bin: its segments one after the other, each followed by a cut; Push takes the bin and
    /// its segments from the stock as often as the stock allows (Count).
    /// </summary>
    public class BinPacker1DVariant<BinT, SegmentT>
        where BinT : IBinPacker1DBin
        where SegmentT : IBinPacker1DSegment {
        public BinPacker1DVariant(BinPacker1D<BinT, SegmentT> binPacker, BinT bin) {
            BinPacker = binPacker;
            Bin = bin;
            Segments = new List<BinPacker1DVariantSegment<BinT, SegmentT>>();
        }

        public BinPacker1D<BinT, SegmentT> BinPacker { get; private set; }

        public BinT Bin { get; private set; }

        public List<BinPacker1DVariantSegment<BinT, SegmentT>> Segments { get; private set; }

        /// <summary>
        /// How many bins are cut this way.
        /// </summary>
        public int Count { get; private set; }

        /// <summary>
        /// The length of the bin left after the last segment.
        /// </summary>
        public double WasteLength {
            get {
                var last = Segments.LastOrDefault();
                // Bin 6000 with the last segment at offset 4000 and length 1500 leaves 500; with
                // no segments the whole bin is left.
                return last == null ? Bin.Length : Bin.Length - last.Offset - last.Length;
            }
        }

        /// <summary>
        /// Adds the segment if it still fits into the bin and (unless ignoreStock) the stock still holds one more of it.
        /// </summary>
        public bool AddSegment(SegmentT segment, bool ignoreStock) {
            var added = new BinPacker1DVariantSegment<BinT, SegmentT>(this, Bin, segment);
            // Rejected when the new segment would end past the bin's end.
            if (added.Offset + added.Length > Bin.Length) {
                return false;
            }
            // Needs stock for one more than this variant already holds: with two placed, three
            // must be available.
            if (!ignoreStock && !BinPacker.SegmentStack.Peek(segment, CountOf(segment) + 1)) {
                return false;
            }
            Segments.Add(added);
            return true;
        }

        /// <summary>
        /// Takes the bin and the segments from the stock, as many times as possible (at least once).
        /// </summary>
        public void Push() {
            // When the bin and all segments are unlimited the loop runs once; otherwise repeating
            // would never end.
            var limited = !Bin.UnlimitCount || Segments.Any(s => !s.Segment.UnlimitCount);
            // Do-while: the first cut is taken without checking stock, so callers check it
            // beforehand.
            do {
                BinPacker.BinStack.Pop(Bin);
                foreach (var group in Segments.GroupBy(s => s.Segment)) {
                    // Pieces of the same segment are taken together, e.g. three at once for three
                    // equal pieces.
                    BinPacker.SegmentStack.Pop(group.Key, group.Count());
                }
                Count++;
            }
            while (limited && BinPacker.BinStack.Peek(Bin) && Segments.GroupBy(s => s.Segment).All(g => BinPacker.SegmentStack.Peek(g.Key, g.Count())));
            BinPacker.AddVariant(this);
        }

        private int CountOf(SegmentT segment) {
            return Segments.Count(s => s.Segment.Equals(segment));
        }
    }
}
