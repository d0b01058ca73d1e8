/*
 * Material entity of a project, with colour, width, thickness and cut width; the project's
 * DefaultMaterial reference marks the default material. Position counts only active materials, so
 * the initial Name and the initial Default flag follow the order of active materials. Computing a
 * material makes every covering that contains it take in the material and recompute, and refreshes
 * every bin of that material. Deactivating a material computes it and renumbers its siblings.
 */
namespace AlveFen.Product.Covermat.Model
{
    using AlveFen.Common;
    using AlveFen.Common.App;
    using AlveFen.Common.Objects;
    using AlveFen.FFrx.Common;
    using AlveFen.FFrx.Common.Attributes;
    using System;
    using System.Linq;

    [Entity(MetaUsage.All)]
    public class CMatMaterial : DataObject
    {
        [Column(XtDataType.String, MetaUsage.Internal)]
        public string Caption
        {
            get { return AppController.GetInstance().UIMediator.GetResourceString("Label_Material", ""); }
        }

        [Column(XtDataType.Int32, MetaUsage.All)]
        public int Position
        {
            get { return ParentProject.Materials.Where(m => m.IsActive).PositionOf(this); }
        }

        [Column(XtDataType.String, 100, MetaUsage.Undo | MetaUsage.All)]
        [InitValueExpression("p => p.Caption + \" \" + p.Position.ToString()")]
        public string Name { get; internal set; } // at first the caption and position

        [Column(XtDataType.Boolean, MetaUsage.All)]
        [InitValueExpression("p => p.Position == 1")]
        public bool Default
        {
            // Default is not stored on the material; it is true only while the parent project
            // points at this instance.
            get { return ((ParentProject != null)
                && (ParentProject.DefaultMaterial == this)); }
            internal set
            {
                // Without a parent project the setter does nothing.
                if (ParentProject == null)
                    return;

                if (value)
                {
                    CMatMaterial defaultMaterial = ParentProject.DefaultMaterial;
                    // The old default's reference is cleared inside that material's own Change, so
                    // the change is recorded on the old default before this material takes over.
                    if ((defaultMaterial != null) && (defaultMaterial != this))
                        defaultMaterial.Change(() => ParentProject.DefaultMaterial = null);
                    ParentProject.DefaultMaterial = this;
                }
                else if (ParentProject.DefaultMaterial == this)
                    ParentProject.DefaultMaterial = null;
            }
        }

        [Column(XtDataType.Int32, MetaUsage.All)]
        [InitValue(0x13458B)]
        public int Color { get; protected set; }

        [Column(XtDataType.Double, MetaUsage.All)]
        [InitValue(20)]
        public double Width { get; protected set; }

        [Column(XtDataType.Double, MetaUsage.All)]
        [InitValue(1)]
        public double Depth { get; protected set; } // the thickness

        [Column(XtDataType.Double, MetaUsage.All)]
        public double CutWidth { get; protected set; } // the width a cut takes

        [ManyToOne(false, MetaUsage.Internal)]
        public CMatProject ParentProject { get { return Parent as CMatProject; } }

        protected override void DoActiveChanged(bool isNew)
        {
            base.DoActiveChanged(isNew);

            // A material that becomes inactive is computed once so the coverings and bins that use
            // it are updated; reactivation does not compute here.
            if (!IsActive)
                Compute();

            RefreshSiblingItems(true, true);
        }

        protected override void DoCompute()
        {
            base.DoCompute();

            foreach (CMatCovering o in ParentProject.Coverings.Where(c => c.ContainsMaterial(this)))
            {
                // RefreshMaterial runs before Compute so each covering computes with this material
                // already refreshed.
                o.RefreshMaterial(this);
                o.Compute();
            }

            foreach (CMatBin o in ParentProject.Bins.Where(b => b.Material == this))
                o.RefreshObserver();
        }
    }
}
