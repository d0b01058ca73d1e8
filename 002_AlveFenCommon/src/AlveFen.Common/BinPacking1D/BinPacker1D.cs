/*
 * Holds the input and output of a one-dimensional cutting run. Callers fill Bins, Segments and
 * CutWidth, call Compute, and then read Variants and SegmentAllocations. Compute replaces both
 * item stacks and clears earlier variants. It then runs a best-fit strategy over this packer and
 * runs a restructuring strategy only when that first pass returns true. Both strategies receive
 * the packer itself and record results through the internal AddVariant.
 */
using System.Collections.Generic;
using System.Linq;
using AlveFen.Common.Geometry;

namespace AlveFen.Common.BinPacking1D {
    /// <summary>
    /// A segment to cut, which carries a point geometry alongside the length and count that every
    /// packer item has.
    /// </summary>
    public interface IBinPacker1DSegment : IBinPacker1DItem {
        IEnumerable<DoublePoint> Geometry { get; }
    }

    /// <summary>
    /// Cuts segments of given lengths and counts from bins of stock lengths, a cut being CutWidth wide.
    /// Compute gives the cutting variants (each applied Count times) and, per segment, how many were placed.
    /// </summary>
    public class BinPacker1D<BinT, SegmentT>
        where BinT : IBinPacker1DBin
        where SegmentT : IBinPacker1DSegment {
        private readonly List<BinPacker1DVariant<BinT, SegmentT>> variants = new List<BinPacker1DVariant<BinT, SegmentT>>();

        public BinPacker1D() {
            Bins = new List<BinT>();
            Segments = new List<SegmentT>();
            BinStack = new BinPacker1DItemStack<BinT>();
            SegmentStack = new BinPacker1DItemStack<SegmentT>();
        }

        public List<BinT> Bins { get; private set; }

        public List<SegmentT> Segments { get; private set; }

        public double CutWidth { get; set; }

        public BinPacker1DItemStack<BinT> BinStack { get; private set; }

        public BinPacker1DItemStack<SegmentT> SegmentStack { get; private set; }

        public IEnumerable<BinPacker1DVariant<BinT, SegmentT>> Variants => variants;

        /// <summary>
        /// This is recomputed on every read: each access builds a new list with one allocation per
        /// segment, in Segments order, each built from this packer.
        /// </summary>
        public IEnumerable<BinPacker1DSegmentAllocation<BinT, SegmentT>> SegmentAllocations =>
            Segments.Select(s => new BinPacker1DSegmentAllocation<BinT, SegmentT>(this, s)).ToList();

        public void Compute() {
            // Fresh stacks make a repeated Compute start empty, so stack contents from an earlier
            // run do not carry over.
            BinStack = new BinPacker1DItemStack<BinT>();
            SegmentStack = new BinPacker1DItemStack<SegmentT>();
            variants.Clear();
            // A false result from the best-fit pass skips restructuring and leaves whatever
            // variants that pass added.
            if (new BinPacker1DBestFitStrategie<BinT, SegmentT>(this).Compute()) {
                new BinPacker1DRestructionStrategie<BinT, SegmentT>(this).Compute();
            }
        }

        internal void AddVariant(BinPacker1DVariant<BinT, SegmentT> variant) {
            variants.Add(variant);
        }
    }
}
