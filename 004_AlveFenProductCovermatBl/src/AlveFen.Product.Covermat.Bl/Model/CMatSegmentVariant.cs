/*
 * Groups segments of one material that share a length and outline into a single variant, which the
 * 1D bin packer treats as one item. That item must be cut as many times as the group has segments.
 * The variant copies its measures from the segment it is built from. AddSegment keeps the group
 * sorted with CMatSegment.Compare and sets each segment's back-reference, and RemoveSegment clears
 * it. Variants are ordered by material position, then by their first segments, then by length.
 */
using AlveFen.FFrx.Common;
using AlveFen.FFrx.Common.Attributes;
using AlveFen.Common.Geometry;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AlveFen.Common.BinPacking1D;

namespace AlveFen.Product.Covermat.Model
{
    /// <summary>
    /// Eine Segmentvariante ist ein berechnetes<br/>
    ///  generisches folgendes Segment,<br/>
    ///  das 1x oder mehrfach (Length, Width) vorkommen muss.
    /// </summary>
    [Entity]
    public class CMatSegmentVariant : IBinPacker1DSegment
    {
        #region private
        private List<CMatSegment> segments = new List<CMatSegment>();
        #endregion

        #region Konstruktor
        internal CMatSegmentVariant(CMatSegment segment)
        {
            this.Length = segment.Length;
            this.Width = segment.Width;
            this.Geometry = segment.Geometry;
            // The centroid is taken from the reduced outline, not from the segment's raw points as
            // CMatSegment does.
            this.Centroid = Geometry.GetCentroid();
            this.Material = segment.Material;
        }
        #endregion

        #region AssignmentInterface

        /// <summary>
        /// Tells the packer that this item has a limited count, so the number of grouped segments
        /// is binding.
        /// </summary>
        bool IBinPacker1DItem.UnlimitCount => false;
        #endregion

        #region Persistente Eigenschaften
        [Column(MetaUsage = MetaUsage.All)]
        public int Position { get; internal set; }

        [Column(MetaUsage = MetaUsage.All)]
        public double Length { get; private set; }

        [Column(MetaUsage = MetaUsage.All)]
        public double Width { get; private set; }

        [Column(MetaUsage = MetaUsage.All)]
        public int Count
        {
            // This counts the list on each read and is 0 once every segment has been removed.
            get => Segments.Count();
        }

        [Column(MetaUsage = MetaUsage.All)]
        public DoublePoint Centroid { get; private set; }

        [Column(MetaUsage = MetaUsage.All)]
        public IEnumerable<DoublePoint> Geometry { get; private set; }

        [ManyToOne(MetaUsage = MetaUsage.All)]
        public CMatMaterial Material { get; private set; }
        #endregion

        #region Associationen - Child-Items
        [OneToMany(MetaUsage = MetaUsage.All)]
        public IEnumerable<CMatSegment> Segments
        {
            get { return segments; }
        }
        #endregion

        #region Vergl. von 2 Segmentarten
        /// <summary>
        /// Segmente vergleichen, statisch zum Sortieren
        /// </summary>
        public static int Compare(CMatSegmentVariant left, CMatSegmentVariant right)
        {
            // nicht vergleichbar sind null-Objekte
            if (left == null || right == null)
            {
                if (left == right) return 0;
                else if (left == null) return -1;
                else return 1;
            }

            // Each test binds its result and returns it only when it is non-zero. For an empty
            // variant, FirstOrDefault yields null, and CMatSegment.Compare then sorts it before a
            // variant that holds segments.
            if (left.Material.Position.CompareTo(right.Material.Position) is var position && position != 0) return position;
            else if (CMatSegment.Compare(left.Segments.FirstOrDefault(), right.Segments.FirstOrDefault()) is var firstSegments && firstSegments != 0) return firstSegments;
            else return left.Length.CompareTo(right.Length);
        }
        /// <summary>
        /// Dieses Segment mit einem anderen Segment vergleichen, zum Sortieren
        /// </summary>
        public int Compare(CMatSegmentVariant right)
        {
            return Compare(this, right);
        }
        #endregion

        #region Einfügen und Entfernen
        /// <summary>
        /// Diese Variante mit diesem Segment auf Gleichheit vergleichen
        /// </summary>
        public bool EqualsSegment(CMatSegment segment)
        {
            // Length is compared for exact double equality, and Material by reference. Width is
            // not checked by itself and only matters through the outline comparison.
            return segment.Length == Length && segment.Material == Material
                && Geometry.EqualsX(segment.Geometry);
        }

        /// <summary>
        /// Segment dieser Segmentvariante zufügen
        /// </summary>
        internal void AddSegment(CMatSegment segment)
        {
            // Adding the same segment twice is an error, so each segment appears at most once.
            if (Segments.Contains(segment)) throw new InvalidOperationException("Contains already segment!");
            var index = Segments.Count();
            // Walks back from the end while the existing segment sorts after the new one, so the
            // list stays sorted. Equal segments land after the ones already present. For example,
            // with [a, b, c] and a new segment between a and b, the index goes 3 → 2 → 1, then a
            // stops the walk.
            foreach (var item in Segments.Reverse())
            {
                if (item.Compare(segment) < 1) break;
                index--;
            }
            this.segments.Insert(index, segment);
            // This back-reference is what CMatSegment.Insert checks to decide whether a new
            // variant is needed.
            segment.Variante = this;
        }

        /// <summary>
        /// Segment dieser Segmentvariante entfernen
        /// </summary>
        internal void RemoveSegment(CMatSegment segment)
        {
            // Removing an absent segment throws. The variant itself remains even when its list
            // becomes empty.
            if (!segments.Remove(segment)) throw new InvalidOperationException("Segment not present!");
            segment.Variante = null;
        }
        #endregion
    }
}
