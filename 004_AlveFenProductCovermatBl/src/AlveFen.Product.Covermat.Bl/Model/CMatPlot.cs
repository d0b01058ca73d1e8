/*
 * Plot entity: a named drawing area, 1000 by 800 by default, that owns plot objects and layers.
 * AddPolygon inserts a polygon with its points as one undo step. Activation changes renumber
 * sibling plots, and a compute that includes a delete recomputes every owned object.
 */
namespace AlveFen.Product.Covermat.Model
{
    using AlveFen.Common;
    using AlveFen.Common.Geometry;
    using AlveFen.Common.Objects;
    using AlveFen.FFrx.Common;
    using AlveFen.FFrx.Common.Attributes;
    using System;
    using System.Collections.Generic;

    [Entity(MetaUsage.All)]
    public class CMatPlot : DataObject
    {
        [Column(XtDataType.String, 100, MetaUsage.Undo | MetaUsage.All)]
        public string Name { get; protected set; }

        [Column(XtDataType.Double, MetaUsage.All)]
        [InitValue(1000)]
        public double Width { get; protected set; }

        [Column(XtDataType.Double, MetaUsage.All)]
        [InitValue(800)]
        public double Height { get; protected set; }

        [ManyToOne(false, MetaUsage.Internal)]
        public CMatProject ParentProject { get { return Parent as CMatProject; } }

        [OneToMany(true, MetaUsage.All)]
        public IEnumerable<CMatPlotObject> Objects { get; protected set; }

        [OneToMany(true, MetaUsage.All)]
        public IEnumerable<CMatPlotLayer> Layers { get; protected set; }

        public CMatPlotPolygon AddPolygon(IEnumerable<DoublePoint> points)
        {
            var undoManager = MvcContext?.UndoManager; // one undo step: the insert tool calls it outside of a command
            undoManager?.BeginProcess();
            // The finally pairs EndProcess with BeginProcess even if the insert throws; without an
            // MvcContext no undo process is opened.
            try
            {
                // The initializer fills the new polygon with the given points; an empty sequence
                // gives a polygon with no vertices.
                return MetaSession.InsertReferenceInstance<CMatPlotPolygon>(this,
                    p => p.InsertPoints(points), 0);
            }
            finally
            {
                undoManager?.EndProcess();
            }
        }

        protected override void DoActiveChanged(bool isNew)
        {
            base.DoActiveChanged(isNew);

            RefreshSiblingItems(true, true);
        }

        protected override void DoCompute()
        {
            base.DoCompute();

            // Only a change that includes Delete recomputes each owned object; other plot changes,
            // such as Width or Name, leave the objects as they are.
            if (ContainsChangeUsage(MetaUsage.Delete))
                foreach (CMatPlotObject o in Objects)
                    o.Compute();
        }
    }
}
