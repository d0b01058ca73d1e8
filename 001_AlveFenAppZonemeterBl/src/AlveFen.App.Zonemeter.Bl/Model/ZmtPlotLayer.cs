/*
 * Keeps a layer of a plot together with its calculations and reports the layer's position among
 * the plot's active layers. CalculationByPlotObject returns a plot object's calculation in this
 * layer, creating it on the first request.
 */
using System.Collections.Generic;
using System.Linq;

using AlveFen.FFrx.Common;
using AlveFen.FFrx.Common.Attributes;

using AlveFen.Common;
using AlveFen.Common.Objects;

namespace AlveFen.App.Zonemeter.Model
{
    [Entity(MetaUsage.All)]
    public class ZmtPlotLayer : DataObject
    {
        /// <summary>
        /// Inactive layers are skipped before PositionOf, so they do not shift the numbers of the
        /// active ones.
        /// </summary>
        [Column(XtDataType.Int32, MetaUsage.All)]
        public int Position => this.ParentPlot.Layers.Where(l => l.IsActive).PositionOf(this);

        [ManyToOne(false, MetaUsage.Internal)]
        public ZmtPlot ParentPlot => this.Parent as ZmtPlot;

        [OneToMany(true, MetaUsage.All)]
        public IEnumerable<ZmtCalculation> Calculations { get; protected set; }

        /// <summary>
        /// The calculation of the plot object in this layer; the first request creates it (none for a deleted object).
        /// </summary>
        public ZmtCalculation CalculationByPlotObject(ZmtPlotObject plotObject)
        {
            // SingleOrDefault throws if two active calculations attach the same object, so each
            // object may have at most one active calculation per layer.
            var calculation = this.Calculations.Where(c => c.IsActive && c.AttachedObject == plotObject).SingleOrDefault();
            // For an inactive object nothing is created, and null is returned when no calculation
            // exists.
            if (calculation == null && plotObject.IsActive)
            {
                calculation = this.MetaSession.InsertReferenceInstance<ZmtCalculation>(this, c => c.AttachedObject = plotObject, -1, "", MetaUsage.All);
            }
            return calculation;
        }

        protected override void DoActiveChanged(bool isNew)
        {
            base.DoActiveChanged(isNew);

            // The siblings are refreshed because their Position depends on which layers are
            // active.
            this.RefreshSiblingItems(true, true, false);
        }
    }
}
