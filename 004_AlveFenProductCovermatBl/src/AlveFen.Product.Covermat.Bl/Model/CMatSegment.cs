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
    /// Ein Segment ist der Bereich eines Materials zwischen zwei o. mehreren benachbarten Stützpunkten.
    /// </summary>
    [Entity]
    public class CMatSegment // nicht von CMatItem ableiten, da kein Model-Element sondern Hilfsklasse
    {
        #region Konstruktor
        internal CMatSegment(CMatMaterial material, IEnumerable<DoublePoint> points, IEnumerable<DoublePoint> basepoints)
        {
            this.Material = material;
            this.Points = points.ToList();
            var rounded = basepoints.RoundPoints(10).ToList(); // rounded first: a rotated middle point is found on its line
            // Drops vertices classified as Linear. Two outlines that differ only in intermediate
            // points on a straight edge then yield the same Geometry, which EqualsSegment relies
            // on.
            this.Geometry = rounded.Where(p => rounded.GetVertexType(p) != VertexType.Linear).ToList();
            var bounds = Geometry.GetBounds();
            // Length is the X extent of the reduced geometry and Width is the Y extent.
            this.Length = bounds.Width;
            this.Width = bounds.Height;
            // Taken from the unreduced Points, whereas the variant's centroid is computed from
            // Geometry.
            this.Centroid = Points.GetCentroid();
        }
        #endregion

        #region Persistente Eigenschaften
        [Column(MetaUsage = MetaUsage.All)]
        public int Position
        {
            // Stays 0 until a variant has been assigned.
            get { return Variante == null ? 0 : Variante.Position; }
        }

        [Column(MetaUsage = MetaUsage.All)]
        public double Length { get; private set; }

        [Column(MetaUsage = MetaUsage.All)]
        public double Width { get; private set; }

        [Column(MetaUsage = MetaUsage.All)]
        public DoublePoint Centroid { get; private set; }

        [Column(MetaUsage = MetaUsage.All)]
        public IEnumerable<DoublePoint> Points { get; private set; }

        [Column(MetaUsage = MetaUsage.All)]
        public IEnumerable<DoublePoint> Geometry { get; private set; }

        [ManyToOne(MetaUsage = MetaUsage.All)]
        public CMatMaterial Material { get; private set; }

        public CMatProject ParentProject { get { return Material.ParentProject;} }

        public AlveFen.FFrx.Mvc.MvcContext MvcContext { get { return Material.MvcContext; } }
        #endregion

        #region Query-Eigenschaften
        /// <summary>
        /// Die Segmentvariante des Segments
        /// </summary>
        [ManyToOne(MetaUsage = MetaUsage.All)]
        public CMatSegmentVariant Variante { get; internal set; }
        #endregion

        #region Vergl. von 2 Segmenten
        /// <summary>
        /// Segmente vergleichen, statisch zum Sortieren
        /// </summary>
        public static int Compare(CMatSegment left, CMatSegment right)
        {
            // nicht vergleichbar sind null-Objekte
            if (left == null || right == null)
            {
                // Two nulls are equal, and null sorts before any segment.
                if (left == right) return 0;
                else if (left == null) return -1;
                else return 1;
            }

            // Order is material position, then left edge, then top edge of Points, then Length.
            // Width is never compared, so segments differing only in width compare as 0. Bounds
            // are recomputed on every call.
            if (left.Material.Position.CompareTo(right.Material.Position) is var position && position != 0) return position;
            else if (left.Points.GetBounds().Left.CompareTo(right.Points.GetBounds().Left) is var boundsLeft && boundsLeft != 0) return boundsLeft;
            else if (left.Points.GetBounds().Top.CompareTo(right.Points.GetBounds().Top) is var top && top != 0) return top;
            else return left.Length.CompareTo(right.Length);
        }
        /// <summary>
        /// Dieses Segment mit einem anderen Segment vergleichen, zum Sortieren
        /// </summary>
        public int Compare(CMatSegment right)
        {
            return Compare(this, right);
        }

        #endregion

        #region Einfügen und Entfernen
        /// <summary>
        /// Segment in die Datenhaltung (Liste) einfügen und zur Variante zufügen
        /// </summary>
        internal void Insert()
        {
            // Observers are notified before any variant is assigned, so Variante may still be null
            // and Position 0 at that moment.
            MvcContext?.UpdateObservers(this, AlveFen.FFrx.Mvc.MvcObservableStatus.Add, null);
            foreach (var item in ParentProject.SegmentVariants)
            {
                if (item.EqualsSegment(this)) item.AddSegment(this);
            }
            // AddSegment sets Variante, so a new variant is created only when no existing one
            // matched.
            if (Variante == null) ParentProject.NewSegmentVariante(this).AddSegment(this);
        }

        /// <summary>
        /// Segment aus der Datenhaltung (Liste) entfernen
        /// </summary>
        internal void Remove()
        {
            MvcContext?.UpdateObservers(this, AlveFen.FFrx.Mvc.MvcObservableStatus.Remove, null);
            // Requires an assigned variant. RemoveSegment throws if this segment is not in its
            // list.
            Variante.RemoveSegment(this);
        }
        #endregion
    }
}
