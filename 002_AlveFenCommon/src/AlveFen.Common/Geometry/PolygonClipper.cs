/*
 * Clips sets of subject polygons against sets of clip polygons by intersection, union, difference
 * or segment extraction. Every added subject is paired with every clip already present, and every
 * added clip with every stored subject. Each pair that intersects is stored as a path, and both of
 * its polygons leave the unused lists. Execute then walks each path's intersection points,
 * switching between subject and clip boundaries according to Method, to trace closed solution
 * outlines. Afterwards, polygons that never crossed anything are handled by containment rules.
 * Method must be set before Execute, which is where the tracing reads it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace AlveFen.Common.Geometry
{
    public class PolygonClipper
    {
        #region Constructors
        public PolygonClipper()
        {
            subjects = new List<IEnumerable<DoublePoint>>();
            unusedSubjects = new List<IEnumerable<DoublePoint>>();
            clips = new List<IEnumerable<DoublePoint>>();
            unusedClips = new List<IEnumerable<DoublePoint>>();
            paths = new List<PolygonClipperPath>();
            solutions = new List<PolygonClipperSolution>();

            // Intersection is the default operation; the static helpers replace it after adding
            // their input.
            Method = PolygonClipperMethod.Intersection;
            // Default precisions: 12 decimals for intersection points, 5 decimals for point
            // comparisons. ComparePrecision drives RoundPoints, IsLineInside and IsPointInside
            // below.
            Precision = 12;
            ComparePrecision = 5;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Represents the precision used to calculate intersection points.
        /// </summary>
        public int Precision { get; set; }

        /// <summary>
        /// Represents the precision used to compare points.
        /// </summary>
        public int ComparePrecision { get; set; }

        /// <summary>
        /// Contains all defined subjects.
        /// </summary>
        public IEnumerable<IEnumerable<DoublePoint>> Subjects { get { return subjects; } }

        /// <summary>
        /// Contains all defined clips.
        /// </summary>
        public IEnumerable<IEnumerable<DoublePoint>> Clips { get { return clips; } }

        /// <summary>
        /// Contains all defined paths.
        /// </summary>
        public IEnumerable<PolygonClipperPath> Paths { get { return paths; } }

        /// <summary>
        /// Contains all calculated solutions.
        /// </summary>
        public IEnumerable<PolygonClipperSolution> Solutions { get { return solutions; } }

        /// <summary>
        /// Represents the method that is used to clip polygons.
        /// </summary>
        public PolygonClipperMethod Method { get; set; }
        #endregion

        #region Methods
        /// <summary>
        /// Executes a clipping operation, using a list of subjects and clips as input.
        /// </summary>
        public static IEnumerable<PolygonClipperSolution> Execute(IEnumerable<IEnumerable<DoublePoint>> subjects, IEnumerable<IEnumerable<DoublePoint>> clips, PolygonClipperMethod method = PolygonClipperMethod.Intersection)
        {
            // Adds all subjects before all clips. Because AddClip pairs each clip with every
            // stored subject, each subject–clip pair is tested exactly once.
            PolygonClipper clipper = new PolygonClipper();

            clipper.AddSubjects(subjects);
            clipper.AddClips(clips);
            clipper.Method = method;
            clipper.Execute();

            return clipper.Solutions;
        }

        /// <summary>
        /// Executes a clipping operation, using two polygons as input.
        /// </summary>
        public static IEnumerable<PolygonClipperSolution> Execute(IEnumerable<DoublePoint> subject, IEnumerable<DoublePoint> clip, PolygonClipperMethod method = PolygonClipperMethod.Intersection)
        {
            PolygonClipper clipper = new PolygonClipper();

            clipper.AddSubject(subject);
            clipper.AddClip(clip);
            clipper.Method = method;
            clipper.Execute();

            return clipper.Solutions;
        }

        /// <summary>
        /// Stores the subject, marks it unused and pairs it with each clip added so far, returning
        /// how many of those pairs intersect (0 when no clips exist yet). Clips added later pair
        /// with it from AddClip, so the order of adding does not change which pairs are tested.
        /// </summary>
        public int AddSubject(IEnumerable<DoublePoint> subject)
        {
            int success = 0;

            this.subjects.Add(subject);
            this.unusedSubjects.Add(subject);

            foreach (var clip in clips)
            {
                if (AddPath(subject, clip))
                    success++;
            }

            return success;
        }

        public int AddSubjects(IEnumerable<IEnumerable<DoublePoint>> subjects)
        {
            int success = 0;

            foreach (var subject in subjects)
                success += AddSubject(subject);

            return success;
        }

        /// <summary>
        /// Mirror of AddSubject: stores the clip, marks it unused and pairs it with every stored
        /// subject, returning the number of intersecting pairs.
        /// </summary>
        public int AddClip(IEnumerable<DoublePoint> clip)
        {
            int success = 0;

            this.clips.Add(clip);
            this.unusedClips.Add(clip);

            foreach (var subject in subjects)
            {
                if (AddPath(subject, clip))
                    success++;
            }

            return success;
        }

        public int AddClips(IEnumerable<IEnumerable<DoublePoint>> clips)
        {
            int success = 0;

            foreach (var clip in clips)
                success += AddClip(clip);

            return success;
        }

        /// <summary>
        /// Builds a path on the subject and intersects it with a path on the clip. The path is kept
        /// for Execute, and both polygons are removed from the unused lists, only when at least one
        /// intersection is found. That way ExecuteUnused later sees only polygons that crossed
        /// nothing. Otherwise result is null and false is returned.
        /// </summary>
        public bool AddPath(IEnumerable<DoublePoint> subject, IEnumerable<DoublePoint> clip, out PolygonClipperPath result)
        {
            result = new PolygonClipperPath(this, subject);

            if (result.Intersect(new PolygonClipperPath(this, clip)) > 0)
            {
                paths.Add(result);
                // List.Remove drops only the first equal entry and does nothing if it is already
                // gone, so a polygon that intersects several partners is removed once.
                unusedSubjects.Remove(subject);
                unusedClips.Remove(clip);
                return true;
            }

            result = null;
            return false;
        }

        public bool AddPath(IEnumerable<DoublePoint> subject, IEnumerable<DoublePoint> clip)
        {
            return AddPath(subject, clip, out var result);
        }

        /// <summary>
        /// Traces every stored path, then adds results for the non-intersecting polygons, returning
        /// the number of solutions added. Solutions are appended to the shared list and are not
        /// cleared here, so a second call adds them again.
        /// </summary>
        public int Execute()
        {
            int success = 0;

            foreach (var path in Paths)
                success += Execute(path);

            success += ExecuteUnused();

            return success;
        }

        public int Execute(PolygonClipperPath path)
        {
            // The clip side's orientation is set first because ExecuteClipping's tracing follows
            // the clip side's direction.
            ExecuteClockwise(path);
            return ExecuteClipping(path);
        }

        /// <summary>
        /// Sets the clip side's orientation relative to the subject's: the same direction for
        /// intersection, union and segments, reversed for difference. Only the local parameter is
        /// reassigned to the associated intersection. Any other Method throws
        /// NotImplementedException.
        /// </summary>
        private void ExecuteClockwise(PolygonClipperPath path)
        {
            path = path.AssociatedIntersection;

            switch (Method)
            {
                case PolygonClipperMethod.Intersection:
                case PolygonClipperMethod.Union:
                case PolygonClipperMethod.Segments:
                    path.IntersectionSide.Clockwise = path.Clockwise;
                    break;

                case PolygonClipperMethod.Difference:
                    path.IntersectionSide.Clockwise = !path.Clockwise;
                    break;

                default:
                    throw new NotImplementedException(
                        string.Format("Method {0} not considered!", Method.ToString())
                    );
            }
        }

        /// <summary>
        /// Only difference restricts start points: an intersection is skipped when its subject-side
        /// factor is zero or positive and its clip-side factor is zero or negative. Example:
        /// factors 1 and -1 reject the start, while -1 and 1 accept it.
        /// </summary>
        private bool ValidateClippingStart(PolygonClipperPath path)
        {
            switch (Method)
            {
                case PolygonClipperMethod.Difference:
                    if (path.SegmentSideFactor >= 0 && path.IntersectionSide.SegmentSideFactor <= 0)
                        return false;
                    break;
            }

            return true;
        }

        /// <summary>
        /// Decides from the sign of SegmentSideFactor whether tracing may continue along the
        /// subject side. The clip variant below matches it except for difference, where the clip
        /// side needs a strictly positive factor while the subject side accepts zero or less.
        /// </summary>
        private bool ValidateClippingStepAsSubject(PolygonClipperPath path)
        {
            switch (Method)
            {
                case PolygonClipperMethod.Intersection:
                    return path.SegmentSideFactor >= 0;

                case PolygonClipperMethod.Difference:
                    return path.SegmentSideFactor <= 0;

                case PolygonClipperMethod.Union:
                    return path.SegmentSideFactor <= 0;

                case PolygonClipperMethod.Segments:
                    return true;

                default:
                    return false;
            }
        }

        private bool ValidateClippingStepAsClip(PolygonClipperPath path)
        {
            switch (Method)
            {
                case PolygonClipperMethod.Intersection:
                    return path.SegmentSideFactor >= 0;

                case PolygonClipperMethod.Difference:
                    return path.SegmentSideFactor > 0;

                case PolygonClipperMethod.Union:
                    return path.SegmentSideFactor <= 0;

                case PolygonClipperMethod.Segments:
                    return true;

                default:
                    return false;
            }
        }

        /// <summary>
        /// Decides at one intersection whether tracing can continue and on which polygon. asSubject
        /// is always judged on the subject-side node and asClip on the clip-side node, whichever
        /// one current is. If neither passes, the trace fails. If only one passes, the tracer moves
        /// to it: for example, standing on the subject with only asClip true switches to the clip.
        /// On a switch, both ref arguments change together so current and issubject stay in step.
        /// </summary>
        private bool ValidateClippingStep(ref PolygonClipperPath path, ref bool issubject)
        {
            bool change = false;
            bool asSubject = ValidateClippingStepAsSubject(issubject ? path : path.IntersectionSide);
            bool asClip = ValidateClippingStepAsClip(!issubject ? path : path.IntersectionSide);

            if (!asSubject && !asClip)
                return false;

            // Tie-breaks when both sides pass: intersection switches when on the subject or at a
            // clip-side vertex; difference switches when on the subject or at the current vertex;
            // union always ends on the subject; segments switches except at vertices.
            if (asSubject && asClip)
                switch (Method)
                {
                    case PolygonClipperMethod.Intersection:
                        change = issubject || path.IntersectionSide.IsVertex;
                        break;

                    case PolygonClipperMethod.Difference:
                        change = issubject || path.IsVertex;
                        break;

                    case PolygonClipperMethod.Union:
                        change = !issubject;
                        break;

                    case PolygonClipperMethod.Segments:
                        change = !path.IsVertex;
                        break;
                }
            else
                change = issubject ? asClip : asSubject;

            if (change)
            {
                path = path.IntersectionSide;
                issubject = !issubject;
            }

            return true;
        }

        /// <summary>
        /// Treats a new solution as a duplicate when an earlier solution contains its first two
        /// rounded points. Counting stops at the first missing point, so only a matching leading
        /// pair counts. Example: a new A, B, C against an earlier solution holding A and B returns
        /// false; if A is missing, that earlier solution never matches.
        /// </summary>
        private bool ValidateClippingSolutionForDuplicate(PolygonClipperSolution solution)
        {
            foreach (var s in solutions)
            {
                int found = 0;
                foreach (var p in solution.SelectPoints().RoundPoints(ComparePrecision))
                {
                    if (!s.SelectPoints().RoundPoints(ComparePrecision).Contains(p))
                        break;

                    found++;
                    if (found >= 2)
                        return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Fewer than three points is rejected, which also discards traces cleared after a failed
        /// step. For intersection, IsLineInside on the subject path's points must accept the
        /// closing edge from the last point to the first. Segment results must not duplicate
        /// earlier ones, and the other methods accept any closed trace.
        /// </summary>
        private bool ValidateClippingSolution(PolygonClipperPath path, PolygonClipperSolution solution)
        {
            if (solution.Count() < 3)
                return false;

            switch (Method)
            {
                case PolygonClipperMethod.Intersection:
                    return path.SelectPoints().IsLineInside(new DoubleLine(solution.First().Point, solution.Last().Point), true, ComparePrecision);

                case PolygonClipperMethod.Segments:
                    return ValidateClippingSolutionForDuplicate(solution);
            }

            return true;
        }

        /// <summary>
        /// Starts a trace at each accepted intersection of the path. Each trace appends segments
        /// and hops to the next intersection until it reaches a point already in the solution,
        /// meaning the outline has closed. Returns the number of accepted solutions.
        /// </summary>
        private int ExecuteClipping(PolygonClipperPath path)
        {
            int success = 0;
            List<DoublePoint> intersectionsSelected = new List<DoublePoint>();

            foreach (var intersection in path.Intersections)
            {
                if (!ValidateClippingStart(intersection))
                    continue;

                // An intersection already visited by an earlier trace would reproduce the same
                // outline, so it is skipped; only segments mode restarts from visited non-vertex
                // intersections.
                if (intersectionsSelected.Contains(intersection.Point) && !(Method == PolygonClipperMethod.Segments && !intersection.IsVertex))
                    continue;

                var solution = new PolygonClipperSolution();
                var current = intersection;
                var asSubject = true;

                do
                {
                    // A failed step clears the partial outline so that ValidateClippingSolution
                    // rejects it by its point count.
                    if (!ValidateClippingStep(ref current, ref asSubject))
                    {
                        solution.Path.Clear();
                        break;
                    }

                    // The point is recorded even if this trace is later rejected, so later starts
                    // at that point are still skipped.
                    intersectionsSelected.Add(current.Point);
                    solution.Path.AddRange(current.Segment);

                    current = current.NextIntersection;
                }
                while (!solution.SelectPoints().Contains(current.Point));

                if (ValidateClippingSolution(path, solution))
                {
                    solutions.Add(solution);
                    success++;
                }
            }

            return success;
        }

        /// <summary>
        /// Handles polygons that intersected nothing. For intersection, each remaining subject–clip
        /// pair contributes whichever polygon lies inside the other, with the clip tested first.
        /// For difference, each remaining subject is kept unless its first point lies inside a
        /// remaining clip; with no crossings, that one point decides containment for the whole
        /// subject. Union and segments add nothing here, and unknown methods throw.
        /// </summary>
        private int ExecuteUnused()
        {
            int success = 0;

            switch (Method)
            {
                case PolygonClipperMethod.Intersection:
                    foreach (var unusedSubject in unusedSubjects)
                    {
                        foreach (var unusedClip in unusedClips)
                        {
                            if (unusedClip.IsInside(unusedSubject))
                            {
                                solutions.Add(new PolygonClipperSolution(new PolygonClipperPath(this, unusedClip)));
                                success++;
                            }
                            else if (unusedSubject.IsInside(unusedClip))
                            {
                                solutions.Add(new PolygonClipperSolution(new PolygonClipperPath(this, unusedSubject)));
                                success++;
                            }
                        }
                    }

                    break;

                case PolygonClipperMethod.Difference:
                    // The query is deferred and runs twice, once for AddRange and once for Count.
                    // Both runs give the same result because neither unused list changes in
                    // between.
                    var unusedSubjectsPath = unusedSubjects
                        .Where(s =>
                        {
                            foreach (var unusedClip in unusedClips)
                            {
                                if (unusedClip.IsPointInside(s.First(), false, ComparePrecision))
                                    return false;
                            }

                            return true;
                        });

                    solutions.AddRange(unusedSubjectsPath.Select(s => new PolygonClipperSolution(new PolygonClipperPath(this, s))));
                    success += unusedSubjectsPath.Count();

                    break;

                case PolygonClipperMethod.Union:
                case PolygonClipperMethod.Segments:
                    break;

                default:
                    throw new NotImplementedException(
                        string.Format("Method {0} not considered!", Method.ToString())
                    );
            }

            return success;
        }
        #endregion

        #region Attributes
        /// <summary>
        /// subjects and clips keep every added polygon, while the unused lists keep those not yet
        /// in an intersecting pair. paths holds one subject path per intersecting pair, and
        /// solutions collects results across Execute calls.
        /// </summary>
        private readonly List<IEnumerable<DoublePoint>> subjects;
        private readonly List<IEnumerable<DoublePoint>> unusedSubjects;
        private readonly List<IEnumerable<DoublePoint>> clips;
        private readonly List<IEnumerable<DoublePoint>> unusedClips;
        private readonly List<PolygonClipperPath> paths;
        private readonly List<PolygonClipperSolution> solutions;
        #endregion
    }
}
