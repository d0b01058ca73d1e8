/*
 * Models one partition of a flooring, holding a material plus length, cross gap and length-shift
 * settings. Partitions sit in order in ParentFlooring.Partitions. Each valid partition that is not
 * length-chained opens a new sequence number, and valid chained ones share the number of the last
 * such partition before them. Sequence, its text, its width, the chained root and the
 * next/previous navigation are all computed on read by scanning the parent's lists. When a change
 * alters IsValid or LengthChained, or the partition is deactivated, the sibling partitions are
 * refreshed. Deactivation and Compute also trigger a recompute of the parent flooring.
 */
using AlveFen.FFrx.Common;
using AlveFen.FFrx.Common.Attributes;
using AlveFen.Common.Geometry;
using AlveFen.Common.Objects;
using System.Linq;
using System;

namespace AlveFen.Product.Covermat.Model
{
    [Entity(MetaUsage = MetaUsage.All)]
    public class CMatFlooringPartition : DataObject
    {
        [Column(MetaUsage = MetaUsage.All)]
        public int Position
        {
            get { return ParentFlooring.Partitions.PositionOf(this); }
        }

        [Column]
        public int Sequence
        {
            get
            {
                // The count covers valid, unchained partitions up to and including this one.
                // Example: for A (unchained), B (chained), C (unchained), all valid, the sequences
                // are 1, 1 and 2. A leading chained partition gets 0, and an invalid one repeats
                // the number before it.
                var seqnum = 0;
                foreach (var item in ParentFlooring.Partitions)
                {
                    if (item.IsValid && !item.LengthChained) seqnum++;
                    if (item == this) break;
                }
                return seqnum;
            }
        }

        [Column]
        public string SequenceText
        {
            get
            {
                // Invalid partitions show "!" and chained ones get a "+" suffix, so B above reads
                // "1+".
                if (!IsValid) return "!";
                var text = Sequence.ToString();
                if (LengthChained) text += "+";
                return text;
            }
        }

        [Column]
        public bool IsValid
        {
            // Width > 0 requires an active material. CrossGap must exceed -Length, or -1 when
            // Length is 0. Example: with Length 50, a CrossGap of -50 is invalid and -49 is valid.
            get { return IsActive && Width > 0 && Length >= 0 && CrossGap > (Length == 0 ? -1 : -Length); } // a deleted partition stays in the list for undo
        }

        [Column(MetaUsage = MetaUsage.All)]
        public bool LengthChained { get; protected set; }

        [Column(MetaUsage = MetaUsage.All)]
        public double Length { get; protected set; }

        [Column(MetaUsage = MetaUsage.All)]
        public double CrossGap { get; protected set; }

        [Column(MetaUsage = MetaUsage.All)]
        public double LengthShift { get; protected set; }

        [Column(MetaUsage = MetaUsage.All)]
        public double LengthShiftIncrement { get; protected set; }

        [Column]
        public double Width
        {
            get { return Material == null || !Material.IsActive ? 0.0 : Material.Width; }
        }

        [Column]
        public double SequenceWidth
        {
            get
            {
                // This is the largest material width among the valid partitions of this sequence,
                // and 0.0 if there are none.
                var width = 0.0;
                foreach (var item in ParentFlooring.ValidPartitionsForSequence(Sequence))
                {
                    if (width < item.Width) width = item.Width;
                }
                return width;
            }
        }

        [OneToOne(IsFireKeyEnabled = false)]
        public CMatFlooringPartition LengthChainedRoot
        {
            get
            {
                var rootpartition = this;
                // Only chained partitions look for a root, which is the first entry ParentFlooring
                // returns for the sequence. If that list is empty, the partition is its own root.
                if (LengthChained)
                {
                    var partitions = ParentFlooring.ValidPartitionsForSequence(Sequence).ToList();
                    if (partitions.Count > 0) rootpartition = partitions.First();
                }
                return rootpartition;
            }
        }

        [ManyToOne(MetaUsage = MetaUsage.All)]
        public CMatMaterial Material { get; internal set; }

        [ManyToOne(MetaUsage = MetaUsage.Internal)]
        public CMatFlooring ParentFlooring { get { return Parent as CMatFlooring; } }

        public void SetDefaultParams()
        {
            // All defaults are set inside one Change marked for undo. Length is ten times the
            // project's ScaleSize, so a ScaleSize of 10 gives 100.
            this.Change(() =>
            {
                LengthChained = false;
                Length = ParentFlooring.ParentProject.UnitSettings.ScaleSize * 10;
                CrossGap = ParentFlooring.LengthGap;
                LengthShift = 0.0;
                LengthShiftIncrement = 0.0;
            }, MetaUsage.Undo);
        }

        public void ClearParams()
        {
            // After clearing, Length 0 and CrossGap 0 still pass IsValid when the width is
            // positive, because 0 > -1.
            this.Change(() =>
            {
                Length = 0.0;
                CrossGap = 0.0;
            }, MetaUsage.Undo);
        }

        public CMatFlooringPartition GetNextValidPartition(bool changesequence)
        {
            var sequence = Sequence;
            if (changesequence)
            {
                // The lookup wraps around. After the highest sequence it returns the first valid
                // partition, or null if there are no valid partitions.
                var partition = ParentFlooring.ValidPartitions.FirstOrDefault(p => p.Sequence == sequence + 1);
                if (partition == null) partition = ParentFlooring.ValidPartitions.FirstOrDefault();
                return partition;
            }
            else
            {
                var partitions = ParentFlooring.ValidPartitionsForSequence(sequence).ToList();
                // If this partition is not in the list, IndexOf gives -1 and Skip(0) yields the
                // first entry. Past the end of the list it wraps to the first entry again.
                var idx = partitions.IndexOf(this);
                var partition = partitions.Skip(idx + 1).FirstOrDefault();
                if (partition == null) partition = partitions.FirstOrDefault();
                return partition;
            }
        }

        public CMatFlooringPartition GetPreviousValidPartition(bool changesequence)
        {
            var sequence = Sequence;
            if (changesequence)
            {
                // This mirrors GetNextValidPartition. It looks for sequence - 1 and wraps to the
                // last valid partition.
                var partition = ParentFlooring.ValidPartitions.FirstOrDefault(p => p.Sequence == sequence - 1);
                if (partition == null) partition = ParentFlooring.ValidPartitions.LastOrDefault();
                return partition;
            }
            else
            {
                // Reversing the list lets the same skip-and-wrap logic walk backwards through the
                // sequence.
                var partitions = ParentFlooring.ValidPartitionsForSequence(sequence).Reverse().ToList();
                var idx = partitions.IndexOf(this);
                var partition = partitions.Skip(idx + 1).FirstOrDefault();
                if (partition == null) partition = partitions.FirstOrDefault();
                return partition;
            }
        }

        protected override void DoActiveChanged(bool isNew)
        {
            base.DoActiveChanged(isNew);
            if (!IsActive) ParentFlooring.Compute();
            RefreshSiblingItems(true, true, false);
        }

        /// <summary>
        /// These fields hold the values captured at AfterBeginChange. Because siblings' Sequence
        /// and SequenceText depend on them, siblings are refreshed only when one of them changed
        /// during the edit.
        /// </summary>
        private bool oldIsValid;
        private bool oldLengthChained;

        protected override void AfterBeginChange()
        {
            base.AfterBeginChange();
            oldIsValid = IsValid;
            oldLengthChained = LengthChained;
        }
        protected override void BeforeEndChange()
        {
            base.BeforeEndChange();
            if (oldIsValid != IsValid || oldLengthChained != LengthChained) RefreshSiblingItems(true, true, false);
        }

        protected override void DoCompute()
        {
            base.DoCompute();
            ParentFlooring.Compute();
        }

    }
}
