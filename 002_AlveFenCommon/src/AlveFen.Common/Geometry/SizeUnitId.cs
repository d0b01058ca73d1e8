/*
 * Identifies nine length units, inch through km; inch is the default value.
 */
namespace AlveFen.Common.Geometry {
  public enum SizeUnitId {
    inch,
    ft,
    yd,
    mi,
    mm,
    cm,
    dm,
    m,
    km
  }
}
