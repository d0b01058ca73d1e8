/*
 * Builds the drawable form of one covering. The segment graphics and outline polygons are created
 * once, from the observed covering, when this object is constructed. Later model changes reach the
 * screen only when the owning layer replaces this object with a new one. Its content yields the
 * segments first and then the polygons.
 */
using System.Collections.Generic;
using System.Linq;


using AlveFen.Common.Geometry;
using AlveFen.Common.Graphics;

using AlveFen.Product.Covermat.Model;

namespace AlveFen.Product.Covermat.Graphics
{
    public class CMatGphCovering : GphObjectSet
    {
        /// <summary>
        /// Objects always starts with the attached object's outline, followed by one polygon for
        /// each barrier object, in their enumeration order.
        /// </summary>
        public CMatGphCovering(CMatCovering observable)
        {
            this.Observable = observable;
            this.Tag = observable;

            this.Segments = new GphObjectList<CMatGphSegment>(this);
            foreach (var segment in this.Observable.Segments)
            {
                this.Segments.Add(new CMatGphSegment(segment));
            }

            this.Objects = new GphObjectList<GphObject>(this);
            this.Objects.Add(new GphPolygon(this.Observable.AttachedObject.Points));
            foreach (var plotObject in this.Observable.BarrierObjects)
            {
                this.Objects.Add(new GphPolygon(plotObject.Points));
            }
        }

        public CMatCovering Observable { get; private set; }

        //  Children

        public GphObjectList<CMatGphSegment> Segments { get; private set; }

        public GphObjectList<GphObject> Objects { get; private set; }

        //  Services

        public static int Compare(CMatGphCovering left, CMatGphCovering right)
        {
            // Right is compared to left, so coverings sort by descending AttachedObject.Position:
            // positions 1, 3, 2 come out as 3, 2, 1.
            return right.Observable.AttachedObject.Position.CompareTo(left.Observable.AttachedObject.Position);
        }

        protected override IEnumerable<GphObject> GetContent()
        {
            // Union drops duplicates and keeps the first occurrence, so segments come before the
            // polygons.
            return this.Segments.Cast<GphObject>().Union(this.Objects);
        }
    }
}
