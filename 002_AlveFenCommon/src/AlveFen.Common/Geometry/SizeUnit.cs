/*
 * Fixed catalogue of length units, each described by how many inches one unit equals. The static
 * constructor fills one list for US units and one for DE units, GetSet and GetSizeUnitById look
 * units up in them, and Convert scales a value through inches from one unit to another. Instances
 * come only from the two Create methods, since the constructor and all setters are private.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using AlveFen.FFrx.Common.Attributes;
using AlveFen.FFrx.Common;

namespace AlveFen.Common.Geometry
{
    /// <summary>Gets<Br/>
    /// SizeUnitId Id<Br/>
    /// double InInch<Br/>
    /// SizeUnitCategory Category<Br/>
    /// int Order<Br/>
    /// </summary>
    [Entity]
    public class SizeUnit
    {
        #region Cons
        /// <summary>
        /// Runs once before first use of the type, so both lists are filled before any lookup or
        /// conversion.
        /// </summary>
        static SizeUnit()
        {
            unitsUS = new List<SizeUnit>();
            unitsDE = new List<SizeUnit>();
            CreateUS(unitsUS);
            CreateDE(unitsDE);
        }

        private SizeUnit()
        { }
        #endregion

        #region Set
        static List<SizeUnit> unitsUS = null;
        static List<SizeUnit> unitsDE = null;

        /// <summary>
        /// Hands out the shared list itself for US or DE, and an empty sequence for any other
        /// category.
        /// </summary>
        public static IEnumerable<SizeUnit> GetSet(SizeUnitCategory category)
        {
            switch (category)
            {
                case SizeUnitCategory.US:
                    return unitsUS;
                case SizeUnitCategory.DE:
                    return unitsDE;
                default:
                    return new SizeUnit[] { };
            }
        }

        public static IEnumerable<SizeUnit> GetSet()
        {
            // Union drops duplicates by default equality; the two lists hold distinct instances,
            // so all nine units come through, US first.
            return unitsUS.Union(unitsDE);
        }

        public static SizeUnit GetSizeUnitById(SizeUnitId sizeUnitId)
        {
            // Single throws if no unit or more than one unit has the id, so an id outside the
            // catalogue fails here rather than returning null.
            return GetSet().Single(u => u.Id == sizeUnitId);
        }

        public static double Convert(SizeUnitId sourceUnitId, SizeUnitId destUnitId, double unitSize)
        {
            SizeUnit sourceUnit = GetSizeUnitById(sourceUnitId);
            SizeUnit destUnit = GetSizeUnitById(destUnitId);
            return sourceUnit.Convert(destUnit, unitSize);
        }
        #endregion

        #region Id
        [Column(ColumnAttribute.Options.Property)]
        public SizeUnitId Id
        {
            get;
            private set;
        }
        #endregion

        #region InInch
        [Column(ColumnAttribute.Options.Property)]
        public double InInch
        {
            get;
            private set;
        }
        #endregion

        #region Category
        [Column(ColumnAttribute.Options.Property)]
        public SizeUnitCategory Category
        {
            get;
            private set;
        }
        #endregion

        #region Order
        [Column(ColumnAttribute.Options.Property)]
        public int Order
        {
            get;
            private set;
        }
        #endregion

        /// <summary>
        /// Converts through inches: value times this InInch divided by the target's InInch, e.g. 3
        /// ft to inch is 12 * 3 / 1 = 36 and 2 ft to yd is 24 / 36, about 0.667. Equal ids return
        /// the input untouched, so no floating-point drift is added.
        /// </summary>
        public double Convert(SizeUnit destUnit, double unitSize)
        {
            if (this.Id == destUnit.Id)
            {
                return unitSize;
            }
            return InInch * unitSize / destUnit.InInch;
        }

        /// <summary>
        /// Same conversion, resolving the target id first; an unknown id throws in GetSizeUnitById.
        /// </summary>
        public double Convert(SizeUnitId destUnitId, double unitSize)
        {
            SizeUnit destUnit = GetSizeUnitById(destUnitId);
            return Convert(destUnit, unitSize);
        }

        #region private static void CreateUS(IList<SizeUnit> result)
        /// <summary>
        /// Order numbers each unit by size within its category, starting at 1.
        /// </summary>
        private static void CreateUS(IList<SizeUnit> result)
        {
            result.Add(new SizeUnit
            {
                Id = SizeUnitId.inch
                    ,
                InInch = 1
                    ,
                Category = SizeUnitCategory.US
                    ,
                Order = 1
            });
            result.Add(new SizeUnit
            {
                Id = SizeUnitId.ft
                    ,
                InInch = 12
                    ,
                Category = SizeUnitCategory.US
                    ,
                Order = 2
            });
            result.Add(new SizeUnit
            {
                Id = SizeUnitId.yd
                    ,
                InInch = 36
                    ,
                Category = SizeUnitCategory.US
                    ,
                Order = 3
            });
            result.Add(new SizeUnit
            {
                Id = SizeUnitId.mi
                    ,
                InInch = 63360
                    ,
                Category = SizeUnitCategory.US
                    ,
                Order = 4
            });
        }
        #endregion

        #region private static void CreateDE(IList<SizeUnit> result)
        /// <summary>
        /// InInch values here are fractions or multiples of an inch; with m at about 39.37 and cm
        /// at about 0.3937, converting 1 m to cm gives about 100.
        /// </summary>
        private static void CreateDE(IList<SizeUnit> result)
        {
            result.Add(new SizeUnit
            {
                Id = SizeUnitId.mm
                    ,
                InInch = 0.03937007874015748
                    ,
                Category = SizeUnitCategory.DE
                    ,
                Order = 1
            });
            result.Add(new SizeUnit
            {
                Id = SizeUnitId.cm
                    ,
                InInch = 0.39370078740157477
                    ,
                Category = SizeUnitCategory.DE
                    ,
                Order = 2
            });
            result.Add(new SizeUnit
            {
                Id = SizeUnitId.dm
                    ,
                InInch = 3.9370078740157477
                    ,
                Category = SizeUnitCategory.DE
                    ,
                Order = 3
            });
            result.Add(new SizeUnit
            {
                Id = SizeUnitId.m
                    ,
                InInch = 39.370078740157474
                    ,
                Category = SizeUnitCategory.DE
                    ,
                Order = 4
            });
            result.Add(new SizeUnit
            {
                Id = SizeUnitId.km
                    ,
                InInch = 39370.07874015748
                    ,
                Category = SizeUnitCategory.DE
                    ,
                Order = 5
            });
        }
        #endregion
    }
}
