/*
 * A flooring covering whose layout is split into partitions, each with its own material, lengths
 * and gaps; the covering-level Material is derived from them. Angle, gaps and cross shift are
 * stored here and read by CMatFlooringClipper. ComputeSegments steps that clipper to turn the
 * attached object's outline into inserted CMatSegment polygons. Angle is kept in the project's
 * angle unit and converted to degrees or radians on demand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AlveFen.Common.Geometry;
using AlveFen.FFrx.Common;
using AlveFen.FFrx.Common.Attributes;
using AlveFen.FFrx.Diagnostics;

namespace AlveFen.Product.Covermat.Model
{
    [Entity, DiscriminatorValue("Flooring")]
    public class CMatFlooring
        : CMatCovering
    {
        #region PersistedProperties

        [ManyToOne(IsReadOnly = true)]
        public CMatMaterial Material
        {
            // Returns the one material shared by all partitions, or null when there are no
            // partitions or any two differ. For example, materials A, A, B return null at the
            // third partition, while A, A return A.
            get
            {
                var count = 0;
                CMatMaterial result = null;
                foreach (CMatFlooringPartition partition in this.Partitions)
                {
                    if ((++count) == 1)
                    {
                        result = partition.Material;
                    }
                    else if (result != partition.Material)
                    {
                        return null;
                    }
                }
                return result;
            }
            set
            {
                // Writes the value into each partition that holds a different material, each
                // inside its own Change call; partitions that already hold it are left alone.
                foreach (CMatFlooringPartition partition in this.Partitions)
                {
                    if (partition.Material != value)
                    {
                        partition.Change(() => { partition.Material = value; });
                    }
                }
            }
        }

        [Column()]
        public double LengthGap { get; protected set; }
        [Column()]
        public double BorderGap { get; protected set; }
        [Column()]
        public double Angle { get; protected set; }

        [Column(IsReadOnly = true)]
        public double AngleAsDegrees
        {
            get
            {
                // Angle is stored in whatever unit the project uses, so both angle getters switch
                // on that unit and throw for any other unit id.
                switch (this.ParentProject.UnitSettings.AngleUnitId)
                {
                    case AngleUnitId.dd: return this.Angle;
                    case AngleUnitId.rad: return RightAngledTriangle.RadiansToDegrees(this.Angle);
                    default:
                        throw new InvalidOperationException(String.Format("Unknown AngleUnitId: {0}!", this.ParentProject.UnitSettings.AngleUnitId));
                }
            }
        }

        [Column(IsReadOnly = true)]
        public double AngleAsRadians
        {
            get
            {
                switch (this.ParentProject.UnitSettings.AngleUnitId)
                {
                    case AngleUnitId.dd: return RightAngledTriangle.DegreesToRadians(this.Angle);
                    case AngleUnitId.rad: return this.Angle;
                    default:
                        throw new InvalidOperationException(String.Format("Unknown AngleUnitId: {0}!", this.ParentProject.UnitSettings.AngleUnitId));
                }
            }
        }

        [Column()]
        public double CrossShift { get; protected set; }

        [Column(IsReadOnly = true)]
        public bool HavePartitions
        {
            // A lone partition counts only when its Length is positive: zero partitions, or one
            // partition with Length 0, give false.
            get
            {
                var count = this.Partitions.Count();
                return (count > 1) || ((count == 1) && (this.Partitions.Single().Length > 0));
            }
        }

        [OneToMany(true, MetaUsage.All)]
        public IEnumerable<CMatFlooringPartition> Partitions { get; protected set; }

        [OneToMany(IsReadOnly = true)]
        public IEnumerable<CMatFlooringPartition> ValidPartitions
        {
            get
            {
                return this.Partitions.Where(p => p.IsValid);
            }
        }

        #endregion

        #region Backend

        public IEnumerable<CMatFlooringPartition> ValidPartitionsForSequence(int sequence)
        {
            return this.ValidPartitions.Where(p => p.Sequence == sequence);
        }

        public void DeletePartitions()
        {
            BeginChange();
            try
            {
                // Every partition except the first is deleted, last first, from a copied list so
                // the loop does not enumerate Partitions while deleting from it. The first
                // partition is kept and only has its parameters cleared. The BeginChange/EndChange
                // pair wraps all of this, and EndChange runs even if a deletion throws.
                foreach (var partition in this.Partitions.Skip(1).Reverse().ToList())
                {
                    partition.Delete();
                }
                var first = this.Partitions.FirstOrDefault();
                if (first != null)
                {
                    first.ClearParams();
                }
            }
            finally
            {
                EndChange();
            }
        }

        #endregion

        #region Protected

        internal override bool ContainsMaterial(CMatMaterial material)
        {
            foreach (CMatFlooringPartition partition in this.Partitions)
            {
                if (partition.Material == material)
                {
                    return true;
                }
            }
            return false;
        }

        internal override void RefreshMaterial(CMatMaterial material)
        {
            // Every partition refreshes its observer, whichever material is passed.
            foreach (CMatFlooringPartition partition in this.Partitions)
            {
                partition.RefreshObserver(null);
            }
        }

        protected override IEnumerable<CMatSegment> ComputeSegments()
        {
            using (new BenchmarkExecution(this, ".ComputeSegments()", true))
            {
                List<CMatSegment> result = new List<CMatSegment>();
                if (this.AttachedObject != null)
                {
                    var clipper = new CMatFlooringClipper(this);
                    // Each MoveNext yields the polygons of one strip piece, clipped to the outline
                    // and with the barriers removed. Each polygon becomes a segment holding the
                    // current partition's material, its placed points, and a copy rotated to
                    // horizontal with its corner moved to the origin.
                    while (clipper.MoveNext() == true)
                    {
                        foreach (var points in clipper.CurrentSegments)
                        {
                            var segment = new CMatSegment(clipper.CurrentPartition.Material, points, clipper.TransformSegmentToHorizontal(points, true));
                            segment.Insert();
                            result.Add(segment);
                        }
                        // Cancellation is checked only after a whole clip step, and segments
                        // already inserted stay in the result.
                        if (this.progress.IsCanceled == true)
                        {
                            break;
                        }
                    }
                }
                return result;
            }
        }

        #endregion
    }
}
