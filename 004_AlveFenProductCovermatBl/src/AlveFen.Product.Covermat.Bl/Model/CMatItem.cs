/*
 * Abstract base for items handed to a one-dimensional bin packer: each item has a length, a count
 * and a material, and takes the project's default material when it is inserted. Position,
 * UnlimitCount and the initial Name are derived from other values instead of being stored.
 */
namespace AlveFen.Product.Covermat.Model
{
    using AlveFen.Common;
    using AlveFen.Common.BinPacking1D;
    using AlveFen.Common.Objects;
    using AlveFen.FFrx.Common;
    using AlveFen.FFrx.Common.Attributes;
    using System;
    using System.Linq;

    public abstract class CMatItem : DataObject, IBinPacker1DItem
    {
        [Column(XtDataType.Int32, MetaUsage.All)]
        public int Position
        {
            get
            {
                // Position comes from this item's place in the sibling list returned by
                // GetSiblingItems(true), so it shifts when earlier siblings are added or removed.
                return GetSiblingItems(true).PositionOf(this);
            }
        }

        [Column(XtDataType.String, 100, MetaUsage.Undo | MetaUsage.All)]
        [InitValueExpression("p => p.Caption + \" \" + p.Position.ToString()")]
        public string Name { get; protected set; } // at first the caption and position

        [Column(XtDataType.Double, MetaUsage.All)]
        [InitValue(100)]
        public double Length { get; protected set; }

        [Column(XtDataType.Int32, MetaUsage.All)]
        public int Count { get; protected set; }

        [Column(XtDataType.Boolean, MetaUsage.All)]
        public bool UnlimitCount { get { return (Count == 0); } }

        [ManyToOne(false, MetaUsage.Internal)]
        public CMatProject ParentProject { get { return Parent as CMatProject; } }

        [ManyToOne(false, MetaUsage.All)]
        public CMatMaterial Material { get; protected set; }

        public abstract string Caption { get; }

        public override void Insert()
        {
            // The material is set before base.Insert so the item is inserted already carrying the
            // project default; the parent must be a CMatProject at this point or ParentProject is
            // null.
            Material = ParentProject.DefaultMaterial;
            base.Insert();
        }
    }
}
