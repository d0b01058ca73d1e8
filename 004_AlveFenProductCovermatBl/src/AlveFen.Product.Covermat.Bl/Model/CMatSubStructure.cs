/*
 * Represents a "SubStructure" covering that takes part in the covering model without any material.
 * It reports that it contains no material and ignores material refreshes. It produces an empty
 * segment list, so it contributes no segments.
 */
using AlveFen.Common.Geometry;
using AlveFen.FFrx.Common;
using AlveFen.FFrx.Common.Attributes;
using System.Collections.Generic;

namespace AlveFen.Product.Covermat.Model
{
    [Entity(MetaUsage = MetaUsage.All)]
    [DiscriminatorValue("SubStructure", MetaUsage = MetaUsage.All)]
    public class CMatSubStructure : CMatCovering
    {
        internal override bool ContainsMaterial(CMatMaterial material)
        {
            return false;
        }
        internal override void RefreshMaterial(CMatMaterial material)
        {
        }
        protected override IEnumerable<CMatSegment> ComputeSegments()
        {
            return new CMatSegment[0];
        }
    }
}
