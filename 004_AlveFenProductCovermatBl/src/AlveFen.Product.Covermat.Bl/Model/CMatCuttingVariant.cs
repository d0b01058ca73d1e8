/*
 * Wraps one bin-packing result as a read-only entity under a covermat project, for a material
 * plate that has been cut into segments. The constructor takes the project and the packing variant
 * and builds the segment wrappers. The count comes from the variant. Length, width and outline
 * come from the variant's bin. Position is looked up in the project's list on each read.
 */
using AlveFen.FFrx.Common;
using AlveFen.FFrx.Common.Attributes;
using AlveFen.Common.Geometry;
using AlveFen.Common.BinPacking1D;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AlveFen.Product.Covermat.Model
{
    /// <summary>
    /// Eine Cuttingvariante ist eine berechnete Aufgetrennung einer Materialplatte in ein Rohteil.
    /// </summary>
    [Entity]
    public class CMatCuttingVariant : AlveFen.FFrx.Common.IComposite
    {
        private BinPacker1DVariant<CMatBin, CMatSegmentVariant> variant;

        /// <summary>
        /// The segment list is built once here from variant.Segments. Later changes to the
        /// variant's segment sequence are not reflected in Segments.
        /// </summary>
        public CMatCuttingVariant(CMatProject project, BinPacker1DVariant<CMatBin, CMatSegmentVariant> variant)
        {
            this.variant = variant;
            ParentProject = project;
            Segments = variant.Segments.Select(s => new CMatCuttingVariantSegment(s)).ToList();
        }

        object AlveFen.FFrx.Common.IComposite.Parent
        {
            get { return ParentProject; }
            // The parent is fixed by the constructor, so setting it through the IComposite
            // interface throws NotSupportedException.
            set { throw new NotSupportedException(); }
        }

        [Column(MetaUsage = MetaUsage.All)]
        public int Position
        {
            // Position is recomputed on every read from ParentProject.CuttingVariants, so it
            // follows any reordering of that collection.
            get { return ParentProject.CuttingVariants.PositionOf(this); }
        }

        [Column(MetaUsage = MetaUsage.All)]
        public int Count
        {
            get { return variant.Count; }
        }

        [Column(MetaUsage = MetaUsage.All)]
        public double Length
        {
            // Length, Width and Geometry all read through the bin. Width is 0.0 when the bin has
            // no material, and Geometry is then a flat rectangle from (0,0) to (Length,0).
            get { return Bin.Length; }
        }

        [Column(MetaUsage = MetaUsage.All)]
        public double Width
        {
            get { return Bin.Width; }
        }

        [Column(MetaUsage = MetaUsage.All)]
        public IEnumerable<DoublePoint> Geometry
        {
            get { return Bin.Geometry; }
        }

        /// <summary>
        /// Das übergeordnete Covermat-Projekt.
        /// </summary>
        [ManyToOne(MetaUsage = MetaUsage.All)]
        public CMatProject ParentProject { get; private set; }

        /// <summary>
        /// Die "angeschnittene" Materialplatte.
        /// </summary>
        [ManyToOne(MetaUsage = MetaUsage.All)]
        public CMatBin Bin
        {
            get { return variant.Bin; }
        }

        /// <summary>
        /// Die Segmente auf dieser Materialplatte.
        /// </summary>
        [OneToMany(MetaUsage = MetaUsage.All, AutoManage = true)]
        public IEnumerable<CMatCuttingVariantSegment> Segments { get; private set; }
    }
}
