/*
 * Holds a project's display units and drawing scale as persisted integer and double columns with
 * initial values. It also exposes the size and angle unit objects that match the stored ids.
 */
using System.Linq;

using AlveFen.FFrx.Common;
using AlveFen.FFrx.Common.Attributes;
using AlveFen.FFrx.Common.Objects;

using AlveFen.Common.Geometry;

namespace AlveFen.Product.Covermat.Model
{
    public class CMatUnitSettings
    {
        [Column("", XtDataType.Int32), InitValue(SizeUnitId.mm)]
        public SizeUnitId SizeUnitId { get; protected set; }

        /// <summary>
        /// Resolved from SizeUnitId on every read.
        /// </summary>
        [OneToOne("", false, MetaUsage.Internal)]
        public SizeUnit SizeUnit => SizeUnit.GetSizeUnitById(this.SizeUnitId);

        //  AngleUnitId

        [Column("", XtDataType.Int32), InitValue(AngleUnitId.dd)]
        public AngleUnitId AngleUnitId { get; protected set; }

        [OneToOne("", false, MetaUsage.Internal)]
        public AngleUnit AngleUnit
        {
            // Looks up the unit with the stored id, giving null when none matches.
            get => AngleUnit.GetSet().Where(u => u.Id == this.AngleUnitId).SingleOrDefault();
            protected set
            {
                // Assigning null leaves AngleUnitId unchanged.
                if (value != null) { this.AngleUnitId = value.Id; }
            }
        }

        //  ScaleDividend

        [Column("", XtDataType.Int32), InitValue(1)]
        public int ScaleDividend { get; protected set; }

        //  ScaleDivisor

        [Column("", XtDataType.Int32), InitValue(50)]
        public int ScaleDivisor { get; protected set; }

        //  ScaleSize

        [Column("", XtDataType.Int32), InitValue(10)]
        public int ScaleSize { get; protected set; }

        //  ScaleRaster

        [Column("", XtDataType.Double), InitValue(10)]
        public double ScaleRaster { get; protected set; }
    }
}
