/*
 * Abstract shape on a plot; subclasses supply Points and are stored with a string discriminator.
 * An object owns no coverings: Coverings gathers, layer by layer, the covering attached to it.
 * Computing an object recomputes its coverings and, while it is being changed, those of every
 * other object on the plot. Deactivating it tells its coverings of the removal, recomputes the
 * project and updates the other objects.
 */
namespace AlveFen.Product.Covermat.Model
{
    using AlveFen.Common;
    using AlveFen.Common.App;
    using AlveFen.Common.Geometry;
    using AlveFen.Common.Objects;
    using AlveFen.FFrx.Common;
    using AlveFen.FFrx.Common.Attributes;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    [XmlAttribute]
    [DiscriminatorColumn(XtDataType.String, MetaUsage.All)]
    public abstract class CMatPlotObject : DataObject
    {
        [Component(MetaUsage.All)]
        public abstract IEnumerable<DoublePoint> Points { get; }

        [Column(XtDataType.String, MetaUsage.Internal)]
        public string Caption
        {
            get { return AppController.GetInstance().UIMediator.GetResourceString("Label_PlotObject", ""); }
        }

        [Column(XtDataType.Int32, MetaUsage.All)]
        public int Position
        {
            get { return ParentPlot.Objects.Where(o => o.IsActive).PositionOf(this); }
        }

        [Column(XtDataType.String, 100, MetaUsage.Undo | MetaUsage.All)]
        [InitValueExpression("p => p.Caption + \" \" + p.Position.ToString()")]
        public string Name { get; internal set; }

        [ManyToOne(false, MetaUsage.Internal)]
        public CMatPlot ParentPlot { get { return Parent as CMatPlot; } }

        /// <summary>
        /// ParentProject goes through the plot, so the object must have a parent plot that itself
        /// has a parent project.
        /// </summary>
        public CMatProject ParentProject { get { return ParentPlot.ParentProject; } }

        [OneToMany(false, MetaUsage.Internal)]
        public IEnumerable<CMatCovering> Coverings
        {
            // Layers with no covering for this object yield null and are filtered out, leaving at
            // most one covering per layer.
            get { return ParentPlot.Layers.Select(l => l.CoveringByPlotObject(this)).Where(o => o != null); }
        }

        public IEnumerable<CMatPlotObject> OtherObjects
        {
            // Unlike Position, OtherObjects also includes inactive objects.
            get { return ParentPlot.Objects.Where(p => p != this); }
        }

        protected override void DoActiveChanged(bool isNew)
        {
            base.DoActiveChanged(isNew);

            if (!IsActive)
            {
                // Coverings are told of the removal and the project is recomputed first, then
                // every other object recomputes its coverings and refreshes its observer.
                RemoveCoverings();
                ComputeOtherObjects();
            }

            RefreshSiblingItems(true, true);
        }

        protected override void DoCompute()
        {
            base.DoCompute();

            // A compute that carries a Delete stops here; coverings are only removed through
            // DoActiveChanged when the object becomes inactive.
            if (ContainsChangeUsage(MetaUsage.Delete))
                return;

            ComputeCoverings();
            // Other objects recompute only while this object is inside a change; a compute started
            // from elsewhere, for example by the plot, updates only this object's coverings, so
            // objects do not recompute one another in a chain.
            if (IsChanging)
                ComputeOtherObjects();
        }

        private void ComputeOtherObjects()
        {
            foreach (CMatPlotObject o in OtherObjects)
            {
                o.ComputeCoverings();
                o.RefreshObserver();
            }
        }

        private void ComputeCoverings()
        {
            foreach (CMatCovering o in Coverings)
                o.Compute();
        }

        private void RemoveCoverings()
        {
            foreach (CMatCovering o in Coverings)
                o.OnRemoveObject();

            ParentProject.Compute();
        }
    }
}
