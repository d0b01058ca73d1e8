/*
 * Holds a covering project's settings, materials, bins and plots, and after each change derives
 * segment variants and cutting plans from them. DoCompute first recomputes every covering if the
 * angle unit changed since the change began. It then renumbers and prunes the segment variants.
 * When the cutting feature is activated, it rebuilds the cutting variants and uncut remainders,
 * using one one-dimensional bin packer per run of equal material. Each step notifies the MVC
 * context, when one is set, of added, refreshed and removed objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using AlveFen.FFrx.Common;
using AlveFen.FFrx.Common.Attributes;
using AlveFen.FFrx.Common.Objects;
using AlveFen.FFrx.Diagnostics;
using AlveFen.FFrx.Mvc;

using AlveFen.Common;
using AlveFen.Common.App;
using AlveFen.Common.Geometry;
using AlveFen.Common.Objects;
using AlveFen.Common.BinPacking1D;

using AlveFen.Product.Covermat.Controller;

namespace AlveFen.Product.Covermat.Model
{
    [Entity]
    public class CMatProject : DataObject
    {
        /// <summary>
        /// Holds the angle unit captured at the start of a change, which DoCompute compares against
        /// to detect a unit switch.
        /// </summary>
        private AngleUnitId oldAngleUnitId;

        private List<CMatSegmentVariant> segmentVariants = new List<CMatSegmentVariant>();

        private List<CMatCuttingVariant> cuttingVariants = new List<CMatCuttingVariant>();
        private List<CMatUncutSegmentVariant> uncutSegmentVariants = new List<CMatUncutSegmentVariant>();

        //  -------------------------------------------------------------------------------------
        //  UnitSettings

        [Component]
        public CMatUnitSettings UnitSettings { get; protected set; }

        //  Materials

        [OneToMany("", "", true)]
        public IEnumerable<CMatMaterial> Materials { get; protected set; }

        //  Bins

        [OneToMany("", "", true)]
        public IEnumerable<CMatBin> Bins { get; protected set; }

        //  Plots

        [OneToMany("", "", true)]
        public IEnumerable<CMatPlot> Plots { get; protected set; }

        //  Coverings

        [OneToMany("", "", false, MetaUsage.Internal)]
        public IEnumerable<CMatCovering> Coverings => Plots.SelectMany(p => p.Layers).SelectMany(p => p.Coverings);

        //  SegmentVarients

        [OneToMany("", "", true, MetaUsage.Internal)]
        public IEnumerable<CMatSegmentVariant> SegmentVariants => this.segmentVariants;

        internal CMatMaterial DefaultMaterial { get; set; }

        /// <summary>
        /// The new variant gets no position here. The next ComputeSegmentVariants numbers it, or
        /// drops it if its count is still zero.
        /// </summary>
        internal CMatSegmentVariant NewSegmentVariante(CMatSegment segment)
        {
            var segmentVariant = new CMatSegmentVariant(segment);
            this.segmentVariants.Add(segmentVariant);

            return segmentVariant;
        }

        [OneToMany("", "", true, MetaUsage.Internal)]
        public IEnumerable<CMatCuttingVariant> CuttingVariants => this.cuttingVariants;

        public IEnumerable<CMatUncutSegmentVariant> UncutSegmentVariants => this.uncutSegmentVariants;

        //  Services

        public CMatProjectContext ProjectContext => this.Parent as CMatProjectContext;

        //  -------------------------------------------------------------------------------------

        protected override void AfterBeginChange()
        {
            base.AfterBeginChange();

            this.oldAngleUnitId = this.UnitSettings.AngleUnitId;
        }

        protected override void DoCompute()
        {
            base.DoCompute();

            // Only inside a change: a different angle unit makes every covering recompute before
            // any variants are derived from them.
            if (this.IsChanging && (this.oldAngleUnitId != this.UnitSettings.AngleUnitId))
            {
                foreach (var covering in this.Coverings)
                {
                    covering.Compute();
                }
            }

            // Cutting variants are packed from the segment variants after they have been
            // renumbered and pruned here.
            this.ComputeSegmentVariants();

            this.ComputeCuttingVariants();

            // Every covering notifies its observers last, once the variant positions have settled.
            foreach (var covering in this.Coverings)
            {
                covering.RefreshObserver();
            }
        }

        private void ComputeSegmentVariants()
        {
            using (new BenchmarkExecution(this, ".ComputeSegmentVariants()", true))
            {
                // Sorting first makes the numbering follow CMatSegmentVariant.Compare.
                this.segmentVariants.Sort(CMatSegmentVariant.Compare);

                // index advances only when a variant is kept, so a removed variant lets the next
                // one move into the same index. Counts 3, 0, 2 give positions 1 and 2: the empty
                // variant is removed and the third becomes position 2.
                for (int index = 0; index < this.segmentVariants.Count;)
                {
                    var segmentVariant = this.segmentVariants[index];

                    int position = index + 1;
                    // Compared before the assignment below, so this flag records whether the
                    // number is about to change.
                    bool anotherPosition = segmentVariant.Position != position;

                    if (segmentVariant.Count > 0)
                    {
                        segmentVariant.Position = position;

                        if (this.MvcContext != null)
                        {
                            // Variants not yet visible are announced as Add, and those already
                            // shown as Refresh.
                            if (!this.MvcContext.Visible.Contains(segmentVariant))
                            {
                                this.MvcContext.UpdateObservers(segmentVariant, MvcObservableStatus.Add);
                            }
                            else
                            {
                                this.MvcContext.UpdateObservers(segmentVariant, MvcObservableStatus.Refresh);
                            }
                        }

                        // When a variant's number changes, each of its segments is refreshed as
                        // well.
                        if (anotherPosition && (this.MvcContext != null))
                        {
                            foreach (var segment in segmentVariant.Segments)
                            {
                                this.MvcContext.UpdateObservers(segment, MvcObservableStatus.Refresh);
                            }
                        }

                        ++index;
                    }
                    else
                    {
                        if (this.MvcContext != null)
                        {
                            this.MvcContext.UpdateObservers(segmentVariant, MvcObservableStatus.Remove);
                        }

                        this.segmentVariants.Remove(segmentVariant);
                    }
                }
            }
        }

        private void ComputeCuttingVariants(BinPacker1D<CMatBin, CMatSegmentVariant> binpacker)
        {
            // The packer is null for the first group and when there are no segment variants at
            // all.
            if (binpacker == null) { return; }

            binpacker.Compute();

            // The packed variants are wrapped and ordered by descending length, then appended, so
            // the groups of several materials accumulate in the lists the caller cleared.
            var cuttingVariants = binpacker.Variants
                .Select(v => new CMatCuttingVariant(this, v)).OrderByDescending(v => v.Length).ToList();
            this.cuttingVariants.AddRange(cuttingVariants);

            // Allocations that still need pieces after packing (CountNeed > 0) become uncut
            // entries.
            var uncutSegmentVariants = binpacker.SegmentAllocations.Where(sa => (sa.CountNeed > 0))
                .Select(v => new CMatUncutSegmentVariant(v)).ToList();
            this.uncutSegmentVariants.AddRange(uncutSegmentVariants);

            if (this.MvcContext != null)
            {
                // Only the entries of this group are announced.
                this.MvcContext.UpdateObservers(cuttingVariants, MvcObservableStatus.Add);
                this.MvcContext.UpdateObservers(uncutSegmentVariants, MvcObservableStatus.Add);
            }
        }

        private void ComputeCuttingVariants()
        {
            // Without the activation, the method returns before clearing, so any earlier cutting
            // and uncut lists stay as they were.
            if (!CMatAppController.GetInstance().Activation.ContainsActivatedFeature(CMatAppController.ActivationFeature_Cutting))
            {
                return;
            }

            using (new BenchmarkExecution(this, ".ComputeCuttingVariants()", true))
            {
                if (this.MvcContext != null)
                {
                    // Observers receive Remove for the old entries before the lists are emptied.
                    this.MvcContext.UpdateObservers(this.uncutSegmentVariants, MvcObservableStatus.Remove);
                    this.MvcContext.UpdateObservers(this.cuttingVariants, MvcObservableStatus.Remove);
                }

                this.cuttingVariants.Clear();
                this.uncutSegmentVariants.Clear();

                CMatMaterial material = null;
                BinPacker1D<CMatBin, CMatSegmentVariant> binpacker = null;

                foreach (var segmentVariant in this.SegmentVariants)
                {
                    // Groups follow runs of equal Material: each change of material flushes the
                    // previous packer and starts a new one. Materials A, A, B give one packer for
                    // A with two segments and one for B. A material that appears in two separate
                    // runs gets two packers.
                    if ((material != segmentVariant.Material) || (binpacker == null))
                    {
                        this.ComputeCuttingVariants(binpacker);

                        material = segmentVariant.Material;

                        binpacker = new BinPacker1D<CMatBin, CMatSegmentVariant>();
                        // Only active bins of the same material are used, and the cut width comes
                        // from that material.
                        binpacker.Bins.AddRange(this.Bins.Where(b => b.IsActive && b.Material == material));
                        binpacker.CutWidth = material.CutWidth;
                    }

                    binpacker.Segments.Add(segmentVariant);
                }

                // Flushes the last group, which the loop never hands over.
                this.ComputeCuttingVariants(binpacker);
            }
        }
    }
}
