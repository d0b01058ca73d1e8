using System.Collections.Generic;
using System.Linq;

namespace AlveFen.Common.Geometry
{
    /// <summary>
    /// Helpers that turn clipper nodes and solutions back into plain point sequences, and chain
    /// clips.
    /// </summary>
    public static class PolygonClipperExtensions
    {
        /// <summary>
        /// The points of a ring or of a solution.
        /// </summary>
        public static IEnumerable<DoublePoint> SelectPoints(this IEnumerable<PolygonClipperPath> path)
        {
            return path.Select(n => n.Point);
        }

        public static IEnumerable<IEnumerable<DoublePoint>> SelectPolygons(this IEnumerable<PolygonClipperSolution> solutions)
        {
            // Each polygon is copied into a list, so it no longer depends on the nodes' shared
            // rings.
            return solutions.Select(s => s.SelectPoints().ToList());
        }

        /// <summary>
        /// Clips the solutions with each clip in turn, the result of one clip being the subjects of the next.
        /// </summary>
        public static IEnumerable<PolygonClipperSolution> ExecuteSuccessivelyAsSubjects(this IEnumerable<PolygonClipperSolution> solutions, IEnumerable<IEnumerable<DoublePoint>> clips, PolygonClipperMethod method)
        {
            // With no clips the solutions come back as given.
            foreach (var clip in clips)
                solutions = PolygonClipper.Execute(solutions.SelectPolygons().ToList(), new[] { clip }, method).ToList();
            return solutions;
        }
    }
}
