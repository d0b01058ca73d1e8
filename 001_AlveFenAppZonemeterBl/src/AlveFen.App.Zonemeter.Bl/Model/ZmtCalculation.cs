using System.Collections.Generic;
using System.Linq;

using AlveFen.FFrx.Common;
using AlveFen.FFrx.Common.Attributes;

using AlveFen.Common.Geometry;
using AlveFen.Common.Objects;

namespace AlveFen.App.Zonemeter.Model
{
    /// <summary>
    /// The calculation of one plot object in one layer: its area, volume or perimeter, plus or minus those of other objects.
    /// </summary>
    [Entity(MetaUsage.All)]
    public class ZmtCalculation : DataObject
    {
        [ManyToOne(false, MetaUsage.Internal)]
        public ZmtPlotLayer ParentLayer => this.Parent as ZmtPlotLayer;

        [ManyToOne(false, MetaUsage.All)]
        public ZmtPlotObject AttachedObject { get; set; }

        [Column("", XtDataType.Int32)]
        public ZmtCalculationType CalculationType { get; set; }

        [Column("", XtDataType.Int32), InitValue(SizeUnitId.m)]
        public SizeUnitId SizeUnitId { get; set; }

        [Column("", XtDataType.Int32), InitValue(2)]
        public int Decimals { get; set; }

        [OneToMany(true, MetaUsage.All)]
        public IEnumerable<ZmtCalculationStep> Steps { get; protected set; }

        /// <summary>
        /// The measure of the attached object.
        /// </summary>
        public double Value => this.AttachedObject.ComputeValue(this.CalculationType, this.SizeUnitId);

        /// <summary>
        /// The value, plus the measures of the objects of the Plus steps, minus those of the Minus steps.
        /// </summary>
        public double Result
        {
            get
            {
                double result = this.Value;
                foreach (var step in this.Steps.Where(s => s.IsActive && s.Object != null))
                {
                    double value = step.Object.ComputeValue(this.CalculationType, this.SizeUnitId);
                    result += step.Operator == ZmtCalculationOperator.Minus ? -value : value;
                }
                return result;
            }
        }
    }
}
