/*
 * Provides a fixed, shared catalogue of angle units: the static constructor builds exactly two
 * instances, dd with Order 1 and rad with Order 2, and GetSet hands out that same list. The
 * private constructor and private setters keep callers from creating or altering units.
 */
using System.Collections.Generic;

using AlveFen.FFrx.Common;
using AlveFen.FFrx.Common.Attributes;

namespace AlveFen.Common.Geometry
{
    [Entity("")]
    public class AngleUnit
    {
        #region Static members
        private static List<AngleUnit> units;

        static AngleUnit()
        {
            units = new List<AngleUnit>();
            units.Add(new AngleUnit() { Id = AngleUnitId.dd, Order = 1 });
            units.Add(new AngleUnit() { Id = AngleUnitId.rad, Order = 2 });
        }
        #endregion

        #region Constructors
        private AngleUnit()
        {
        }
        #endregion

        #region Properties

        [Column("", XtDataType.String, 3, 0, true)]
        public AngleUnitId Id { get; private set; }

        [Column("")]
        public int Order { get; private set; }

        #endregion

        #region Methods
        public static IEnumerable<AngleUnit> GetSet()
        {
            return units;
        }
        #endregion
    }
}
