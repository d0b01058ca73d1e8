/*
 * Holds a plot's drawing size, its plot objects and its layers, and inserts new polygons at the
 * front of the object list. When an undo manager is present, the whole insert is grouped into one
 * undo process.
 */
using System.Collections.Generic;

using AlveFen.FFrx.Common;
using AlveFen.FFrx.Common.Attributes;

using AlveFen.Common.Geometry;
using AlveFen.Common.Objects;

namespace AlveFen.App.Zonemeter.Model
{
    [Entity(MetaUsage.All)]
    public class ZmtPlot : DataObject
    {
        [Column(XtDataType.Double, MetaUsage.All)]
        [InitValue(1000)]
        public double Width { get; set; }

        [Column(XtDataType.Double, MetaUsage.All)]
        [InitValue(800)]
        public double Height { get; set; }

        [ManyToOne(false, MetaUsage.Internal)]
        public ZmtProject ParentProject => this.Parent as ZmtProject;

        [OneToMany(true, MetaUsage.All)]
        public IEnumerable<ZmtPlotObject> Objects { get; protected set; }

        [OneToMany(true, MetaUsage.All)]
        public IEnumerable<ZmtPlotLayer> Layers { get; protected set; }

        /// <summary>
        /// Adds a polygon in front of the others, as one undo step (the insert tool calls it outside of a command).
        /// </summary>
        public ZmtPlotPolygon AddPolygon(IEnumerable<DoublePoint> points)
        {
            // The undo manager is only available through an MVC context. Without one, the polygon
            // is still inserted, just not grouped.
            var undoManager = this.MvcContext?.UndoManager;
            undoManager?.BeginProcess();
            try
            {
                // Index 0 places the new polygon first in Objects. The lambda hands the points to
                // the new polygon's InsertPoints.
                return this.MetaSession.InsertReferenceInstance<ZmtPlotPolygon>(this, p => p.InsertPoints(points), 0);
            }
            finally
            {
                // EndProcess sits in finally, so a failing insert still closes the process opened
                // above.
                undoManager?.EndProcess();
            }
        }
    }
}
