/*
 * Packs segment lengths into bins along one dimension while counting how many of each bin and
 * segment have been used. BinPacker1DItemStack keeps per-item use counts against each item's
 * Count, and the packer's BinStack and SegmentStack are read through the same Peek, CountUsed and
 * CountNeed calls. A strategy's Compute drives the packing: the best-fit strategy builds one
 * candidate BinPacker1DVariant per available bin, keeps the one with least waste, pushes it and
 * repeats. BinPacker1DVariantSegment records where a segment sits in a variant's bin, placed after
 * the previous one plus the packer's cut width.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AlveFen.FFrx.Common.Attributes;
using AlveFen.FFrx.Common;

namespace AlveFen.Common.BinPacking1D
{
    /// <summary>
    /// Counts how many of each item have been taken, keyed by the item's own equality; an item
    /// never taken has no entry and counts as zero used.
    /// </summary>
    public class BinPacker1DItemStack<T>
        where T : IBinPacker1DItem
    {
        #region Lager information
        private readonly Dictionary<T, int> used = new Dictionary<T, int>();
        #endregion

        public int CountUsed(T item)
        {
            int count;
            if (used.TryGetValue(item, out count))
            {
                return count;
            }
            return 0;
        }

        /// <summary>
        /// Remaining stock is Count minus used, e.g. Count 5 with 3 used gives 2; items with
        /// UnlimitCount report 0 here, so Peek, not this value, decides whether they are available.
        /// </summary>
        public int CountNeed(T item)
        {
            if (item.UnlimitCount)
            {
                return 0;
            }
            return item.Count - CountUsed(item);
        }

        /// <summary>
        /// True when count more can be taken: with Count 5 and 3 used, Peek(item, 2) passes (2 - 2
        /// = 0) but Peek(item, 3) fails; unlimited items always pass.
        /// </summary>
        public bool Peek(T item, int count = 1)
        {
            return item.UnlimitCount || (CountNeed(item) - count >= 0);
        }

        /// <summary>
        /// Takes count items only if Peek allows it, adding to the used total; otherwise returns
        /// false and changes nothing.
        /// </summary>
        public bool Pop(T item, int count = 1)
        {
            if (Peek(item, count))
            {
                int hasUsed;
                if (used.TryGetValue(item, out hasUsed))
                {
                    used[item] = hasUsed + count;
                }
                else
                {
                    used.Add(item, count);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Gives count items back, refusing when fewer than count are recorded as used, so a used
        /// total never drops below zero.
        /// </summary>
        public bool Push(T item, int count = 1)
        {
            int hasUsed;
            if (used.TryGetValue(item, out hasUsed) && hasUsed >= count)
            {
                used[item] = hasUsed - count;
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Per-segment view onto the packer's SegmentStack; CountUsed and CountNeed are read on each
    /// access, so they follow later Pop and Push calls.
    /// </summary>
    public class BinPacker1DSegmentAllocation<BinT, SegmentT>
        where BinT : IBinPacker1DBin
        where SegmentT : IBinPacker1DSegment
    {
        public BinPacker1DSegmentAllocation(BinPacker1D<BinT, SegmentT> binPacker, SegmentT segment)
        {
            BinPacker = binPacker;
            Segment = segment;
        }

        public BinPacker1D<BinT, SegmentT> BinPacker
        {
            get;
            private set;
        }

        public SegmentT Segment
        {
            get;
            private set;
        }

        public int CountUsed
        {
            get
            {
                return BinPacker.SegmentStack.CountUsed(Segment);
            }
        }

        public int CountNeed
        {
            get
            {
                return BinPacker.SegmentStack.CountNeed(Segment);
            }
        }
    }

    abstract class BinPacker1DStrategie<BinT, SegmentT>
        where BinT : IBinPacker1DBin
        where SegmentT : IBinPacker1DSegment
    {
        public abstract bool Compute();

        #region Port
        public BinPacker1D<BinT, SegmentT> BinPacker
        {
            get;
            private set;
        }
        #endregion

        #region Cons
        protected BinPacker1DStrategie(BinPacker1D<BinT, SegmentT> binPacker)
        {
            BinPacker = binPacker;
        }
        #endregion

        #region Statics
        /// <summary>
        /// Comparison delegates for List.Sort, by Length ascending or, with the arguments swapped,
        /// descending.
        /// </summary>
        protected static int CompareItemLengthAsc<T>(T left, T right)
            where T : IBinPacker1DItem
        {
            return left.Length.CompareTo(right.Length);
        }
        protected static int CompareItemLengthDesc<T>(T left, T right)
            where T : IBinPacker1DItem
        {
            return right.Length.CompareTo(left.Length);
        }
        #endregion
    }

    class BinPacker1DBestFitStrategie<BinT, SegmentT>
        : BinPacker1DStrategie<BinT, SegmentT>
        where BinT : IBinPacker1DBin
        where SegmentT : IBinPacker1DSegment
    {
        #region Cons
        public BinPacker1DBestFitStrategie(BinPacker1D<BinT, SegmentT> binPacker)
            : base(binPacker)
        {
            // Works on sorted copies: bins shortest first, so on equal waste the shorter bin is
            // kept, and segments longest first, so long pieces are tried before short ones.
            Bins = binPacker.Bins.ToList();
            Bins.Sort(CompareItemLengthAsc);
            Segments = binPacker.Segments.ToList();
            Segments.Sort(CompareItemLengthDesc);
        }
        #endregion
        #region Port
        private List<BinT> Bins { get; set; }

        private List<SegmentT> Segments { get; set; }
        #endregion

        /// <summary>
        /// Commits the best variant found and searches again until Next returns null; returns true
        /// when at least one variant was pushed.
        /// </summary>
        public override bool Compute()
        {
            bool anyDone = false;
            for (BinPacker1DVariant<BinT, SegmentT> state = Next(); state != null; state = Next())
            {
                anyDone = true;
                state.Push();
            }
            return anyDone;
        }

        private BinPacker1DVariant<BinT, SegmentT> Next()
        {
            BinPacker1DVariant<BinT, SegmentT> result = null;
            foreach (BinT bin in Bins)
            {
                if (BinPacker.BinStack.Peek(bin))
                {
                    BinPacker1DVariant<BinT, SegmentT> bestState = new BinPacker1DVariant<BinT, SegmentT>(BinPacker, bin);
                    foreach (SegmentT segment in Segments)
                    {
                        // AddSegment is repeated for one segment until it returns false before the
                        // next, shorter segment is tried.
                        while (bestState.AddSegment(segment, false))
                        {
                            // nothing do do here
                        }
                    }
                    // Bins that took no segment are ignored; of the rest the lowest WasteLength
                    // wins, and the strict comparison keeps the earlier, shorter bin on a tie.
                    if (bestState.Segments.Count > 0)
                    {
                        if (result == null || result.WasteLength > bestState.WasteLength)
                        {
                            result = bestState;
                        }
                    }
                }
            }
            return result;
        }
    }

    class BinPacker1DRestructionStrategie<BinT, SegmentT>
        : BinPacker1DStrategie<BinT, SegmentT>
        where BinT : IBinPacker1DBin
        where SegmentT : IBinPacker1DSegment
    {
        public BinPacker1DRestructionStrategie(BinPacker1D<BinT, SegmentT> binPacker)
            : base(binPacker)
        { }

        public override bool Compute()
        {
            return false;
        }
    }

    public class BinPacker1DVariantSegment<BinT, SegmentT>
        where BinT : IBinPacker1DBin
        where SegmentT : IBinPacker1DSegment
    {
        #region Cons
        public BinPacker1DVariantSegment(BinPacker1DVariant<BinT, SegmentT> variant, BinT bin, SegmentT segment)
        {
            Bin = bin;

            Segment = segment;

            // Both turn flags start false and have private setters, so nothing outside this class
            // can change them.
            TurnL = false;
            TurnW = false;
            // Placed behind the variant's current last segment plus the cut width: last at offset
            // 0 with length 100 and CutWidth 3 gives offset 103; the first segment starts at 0.
            if (variant.Segments.Count > 0)
            {
                BinPacker1DVariantSegment<BinT, SegmentT> last = variant.Segments.Last();
                Offset = last.Offset + last.Length + variant.BinPacker.CutWidth;
            }
            else
            {
                Offset = 0d;
            }
        }
        #endregion

        public BinT Bin
        {
            get;
            private set;
        }

        public SegmentT Segment
        {
            get;
            private set;
        }

        public double Offset
        {
            get;
            private set;
        }

        public double Length
        {
            get
            {
                return Segment.Length;
            }
        }

        public bool TurnL
        {
            get;
            private set;
        }

        public bool TurnW
        {
            get;
            private set;
        }

        /// <summary>
        /// Overload rather than override of object.Equals, so hashed collections do not use it; it
        /// matches on the same reference or on equal bin, segment, offset and both turn flags.
        /// </summary>
        public bool Equals(BinPacker1DVariantSegment<BinT, SegmentT> state)
        {
            if (this == state)
            {
                return true;
            }
            if (Bin.Equals(state.Bin))
            {
                if (Segment.Equals(state.Segment))
                {
                    if (Offset.Equals(state.Offset))
                    {
                        if (TurnL.Equals(state.TurnL))
                        {
                            if (TurnW.Equals(state.TurnW))
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }
    }
}
