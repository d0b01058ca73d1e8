using System.Linq;

using AlveFen.FFrx.Common;
using AlveFen.FFrx.Common.Attributes;

using AlveFen.Common;
using AlveFen.Common.Objects;

namespace AlveFen.App.Zonemeter.Model
{
    /// <summary>
    /// A step of a calculation: the measure of another object, added or subtracted.
    /// </summary>
    [Entity(MetaUsage.All)]
    public class ZmtCalculationStep : DataObject
    {
        [ManyToOne(false, MetaUsage.Internal)]
        public ZmtCalculation ParentCalculation => this.Parent as ZmtCalculation;

        [Column(XtDataType.Int32, MetaUsage.All)]
        public int Position => this.ParentCalculation.Steps.Where(s => s.IsActive).PositionOf(this);

        [Column("", XtDataType.Int32)]
        public ZmtCalculationOperator Operator { get; set; }

        [ManyToOne(false, MetaUsage.All)]
        public ZmtPlotObject Object { get; set; }

        /// <summary>
        /// An object may be taken in once: neither the calculation's own object nor one of another step.
        /// </summary>
        public bool CanAssignObject(ZmtPlotObject plotObject)
        {
            // An inactive step does not block its object from being reused.
            return plotObject != this.ParentCalculation.AttachedObject &&
                !this.ParentCalculation.Steps.Any(s => s != this && s.IsActive && s.Object == plotObject);
        }

        protected override void DoActiveChanged(bool isNew)
        {
            base.DoActiveChanged(isNew);

            // Activation shifts sibling positions, so the siblings and the calculation are
            // refreshed.
            this.RefreshSiblingItems(true, true, false);
            this.ParentCalculation.RefreshObserver();
        }

        protected override void DoCompute()
        {
            base.DoCompute();

            this.ParentCalculation.RefreshObserver();
        }
    }
}
