using System.Collections.Generic;
using System.Linq;

using AlveFen.FFrx.Common;
using AlveFen.FFrx.Common.Attributes;

using AlveFen.Common;
using AlveFen.Common.App;
using AlveFen.Common.Geometry;
using AlveFen.Common.Objects;

namespace AlveFen.App.Zonemeter.Model
{
    [XmlAttribute]
    [DiscriminatorColumn("Type", XtDataType.String)]
    public abstract class ZmtPlotObject : DataObject
    {
        public abstract IEnumerable<DoublePoint> Points { get; }

        [Column(XtDataType.String, MetaUsage.Internal)]
        public string Caption => AppController.GetInstance().UIMediator.GetResourceString("Label_PlotObject", "");

        [Column(XtDataType.Int32, MetaUsage.All)]
        public int Position => this.ParentPlot.Objects.Where(o => o.IsActive).PositionOf(this); // deleted objects stay in the list for undo

        [Column(XtDataType.String, 100, MetaUsage.All)]
        [InitValueExpression("p => p.Caption + \" \" + p.ParentPlot.Objects.Count(o => o.IsActive)")]
        public string Name { get; set; }

        /// <summary>
        /// The depth (height) of the object in the project's size unit, by which its area makes a volume.
        /// </summary>
        [Column(XtDataType.Double, MetaUsage.All)]
        [InitValue(1)]
        public double Depth { get; set; }

        [ManyToOne(false, MetaUsage.Internal)]
        public ZmtPlot ParentPlot => this.Parent as ZmtPlot;

        public ZmtProject ParentProject => this.ParentPlot.ParentProject;

        /// <summary>
        /// The area, volume or perimeter of the object, converted from the project's size unit into the given one.
        /// </summary>
        public double ComputeValue(ZmtCalculationType calculationType, SizeUnitId sizeUnitId)
        {
            var unitId = this.ParentProject.UnitSettings.SizeUnitId;
            switch (calculationType)
            {
                case ZmtCalculationType.Volume:
                    return this.Points.GetVolume(this.Depth, unitId, sizeUnitId);
                case ZmtCalculationType.Perimeter:
                    return this.Points.GetPerimeter(unitId, sizeUnitId);
                default:
                    return this.Points.GetArea(unitId, sizeUnitId);
            }
        }

        protected override void DoActiveChanged(bool isNew)
        {
            base.DoActiveChanged(isNew);

            if (!this.IsActive)
            {
                // Its calculations and the steps that take it in go with it (an undo brings them back).
                foreach (var calculation in this.ParentPlot.Layers.SelectMany(l => l.Calculations).Where(c => c.IsActive).ToList())
                {
                    if (calculation.AttachedObject == this)
                    {
                        calculation.Delete();
                    }
                    else
                    {
                        foreach (var step in calculation.Steps.Where(s => s.IsActive && s.Object == this).ToList())
                        {
                            step.Delete();
                        }
                    }
                }
            }

            this.RefreshSiblingItems(true, true, false);
        }
    }
}
