/*
 * Holds a project's unit and scale options. Plot objects read SizeUnitId to convert their
 * coordinates into the unit a calculation asks for.
 */
using AlveFen.FFrx.Common;
using AlveFen.FFrx.Common.Attributes;

using AlveFen.Common.Geometry;

namespace AlveFen.App.Zonemeter.Model
{
    public class ZmtUnitSettings
    {
        //  SizeUnitId: the unit of the plot's coordinates

        [Column("", XtDataType.Int32), InitValue(SizeUnitId.mm)]
        public SizeUnitId SizeUnitId { get; set; }

        /// <summary>
        /// The unit object is looked up from the stored id on every access, so it always follows
        /// the current SizeUnitId.
        /// </summary>
        public SizeUnit SizeUnit => SizeUnit.GetSizeUnitById(this.SizeUnitId);

        //  AngleUnitId

        [Column("", XtDataType.Int32), InitValue(AngleUnitId.dd)]
        public AngleUnitId AngleUnitId { get; set; }

        //  ScaleDividend

        [Column("", XtDataType.Int32), InitValue(1)]
        public int ScaleDividend { get; set; }

        //  ScaleDivisor

        [Column("", XtDataType.Int32), InitValue(50)]
        public int ScaleDivisor { get; set; }

        //  ScaleSize

        [Column("", XtDataType.Int32), InitValue(10)]
        public int ScaleSize { get; set; }

        //  ScaleRaster

        [Column("", XtDataType.Double), InitValue(10)]
        public double ScaleRaster { get; set; }
    }
}
