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
                return GetSiblingItems(true).PositionOf(this);
            }
        }

        [Column(XtDataType.String, 100, MetaUsage.Undo | MetaUsage.All)]
        [InitValueExpression("p => p.Caption + \" \" + p.Position.ToString()")]
        public string Name { get; protected set; } // 名称（自动生成：类型+序号）

        [Column(XtDataType.Double, MetaUsage.All)]
        [InitValue(100)]
        public double Length { get; protected set; } // 长度

        [Column(XtDataType.Int32, MetaUsage.All)]
        public int Count { get; protected set; } // 数量

        [Column(XtDataType.Boolean, MetaUsage.All)]
        public bool UnlimitCount { get { return (Count == 0); } } // 不限数量

        [ManyToOne(false, MetaUsage.Internal)]
        public CMatProject ParentProject { get { return Parent as CMatProject; } } // 此对象的顶级项目

        [ManyToOne(false, MetaUsage.All)]
        public CMatMaterial Material { get; protected set; } // 材料

        public abstract string Caption { get; }

        public override void Insert()
        {
            Material = ParentProject.DefaultMaterial;
            base.Insert();
        }
    }
}
