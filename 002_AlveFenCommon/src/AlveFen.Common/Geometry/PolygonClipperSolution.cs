/*
 * Holds the rings of one clipped polygon as a list of paths and enumerates them directly, so
 * callers can iterate the solution just as they would its Path list.
 */
using System.Collections;
using System.Collections.Generic;

namespace AlveFen.Common.Geometry
{
    /// <summary>
    /// One polygon found by the <see cref="PolygonClipper"/>: the nodes walked along the rings.
    /// </summary>
    public class PolygonClipperSolution : IEnumerable<PolygonClipperPath>
    {
        public PolygonClipperSolution()
        {
            Path = new List<PolygonClipperPath>();
        }

        public PolygonClipperSolution(PolygonClipperPath ring)
            : this()
        {
            Path.AddRange(ring);
        }

        public List<PolygonClipperPath> Path { get; private set; }

        /// <summary>
        /// Recomputed on every read, so it reflects later changes to Path.
        /// </summary>
        public bool Clockwise => this.SelectPoints().IsClockwise();

        public IEnumerator<PolygonClipperPath> GetEnumerator() => Path.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
