using AlveFen.FFrx.Common;
using AlveFen.FFrx.Common.Attributes;
using AlveFen.Common.Geometry;
using AlveFen.Common.App;
using AlveFen.Common.Objects;
using AlveFen.Common.BinPacking1D;
using System.Collections.Generic;

namespace AlveFen.Product.Covermat.Model
{
    /// <summary>
    /// Ein Rohmaterial ist eine Platte aus einem Material welches in Größe, Anzahl angeschnitten wird.
    /// </summary>
    [Entity(MetaUsage = MetaUsage.All)]
    public class CMatBin : CMatItem, IBinPacker1DBin
    {
        [Column]
        public override string Caption
        {
            get { return AppController.GetInstance().UIMediator.GetResourceString("Label_Bin"); }
        }

        [Column]
        public double Width
        {
            get { return Material == null ? 0.0 : Material.Width; }
        }

        /// <summary>
        /// Angeben, dass die der Zuschnitt immer genau in der gleichen Richtung erfolgen soll.<br/>
        /// Platzhalter für zukünftige Eigenschaften.
        /// </summary>
        [Column(MetaUsage = MetaUsage.All), InitValue(true)]
        public bool StrictDirection { get; protected set; }

        /// <summary>
        /// Angeben, dass die der Zuschnitt immer genau parallel zu den Materialkanten erfolgen soll.<br/>
        /// Platzhalter für zukünftige Eigenschaften.
        /// </summary>
        [Column(MetaUsage = MetaUsage.All), InitValue(true)]
        public bool StrictTop { get; protected set; }

        public IEnumerable<DoublePoint> Geometry
        {
            get
            {
                return new[]
                {
                    new DoublePoint(0,0),
                    new DoublePoint(Length,0),
                    new DoublePoint(Length, Width),
                    new DoublePoint(0, Width)
                };
            }
        }

        protected override void DoActiveChanged(bool isNew)
        {
            base.DoActiveChanged(isNew);
            if (!IsActive) ParentProject.Compute();
            RefreshSiblingItems(true, true, false);
        }

        protected override void DoCompute()
        {
            base.DoCompute();
            ParentProject.Compute();
        }
    }
}
