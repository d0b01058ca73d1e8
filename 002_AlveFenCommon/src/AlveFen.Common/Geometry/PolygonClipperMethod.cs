/*
 * Lists four polygon clipping operations: intersection, union, difference and segments.
 */
namespace AlveFen.Common.Geometry {
  public enum PolygonClipperMethod {
    Intersection,
    Union,
    Difference,
    Segments
  }
}
