/*
 * Lists two angle unit identifiers, dd and rad; dd is the default value.
 */
namespace AlveFen.Common.Geometry {
  public enum AngleUnitId {
    dd,
    rad
  }
}
