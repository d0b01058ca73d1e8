/*
 * Layer of a plot that owns coverings, with at most one covering per plot object, looked up
 * through CoveringByPlotObject. Position counts only active layers of the parent plot. Activating
 * or deactivating a layer renumbers sibling layers and recomputes every covering on it.
 */
namespace AlveFen.Product.Covermat.Model
{
    using AlveFen.Common;
    using AlveFen.Common.App;
    using AlveFen.Common.Objects;
    using AlveFen.FFrx.Common;
    using AlveFen.FFrx.Common.Attributes;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    [Entity(MetaUsage.All)]
    public class CMatPlotLayer : DataObject
    {
        [Column(XtDataType.String, MetaUsage.Internal)]
        public string Caption
        {
            get { return AppController.GetInstance().UIMediator.GetResourceString("Label_PlotLayer", ""); }
        }

        [Column(XtDataType.Int32, MetaUsage.All)]
        public int Position
        {
            get { return ParentPlot.Layers.Where(l => l.IsActive).PositionOf(this); }
        }

        [ManyToOne(false, MetaUsage.Internal)]
        public CMatPlot ParentPlot { get { return Parent as CMatPlot; } }

        [OneToMany(true, MetaUsage.All)]
        public IEnumerable<CMatCovering> Coverings { get; protected set; }

        public CMatCovering CoveringByPlotObject(CMatPlotObject plotObject)
        {
            // SingleOrDefault returns null when the object has no covering on this layer and
            // throws if it has more than one, so a plot object may be covered at most once per
            // layer.
            return (from c in Coverings where c.AttachedObject == plotObject select c).SingleOrDefault();
        }

        protected override void DoActiveChanged(bool isNew)
        {
            base.DoActiveChanged(isNew);

            RefreshSiblingItems(true, true);

            // Every covering recomputes, whether the layer was just turned on or off.
            foreach (CMatCovering o in Coverings)
                o.Compute();
        }
    }
}
