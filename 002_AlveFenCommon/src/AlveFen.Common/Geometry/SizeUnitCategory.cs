/*
 * Two size unit categories, US and DE; US is the default value.
 */
namespace AlveFen.Common.Geometry {
  public enum SizeUnitCategory {
    US,
    DE
  }
}
