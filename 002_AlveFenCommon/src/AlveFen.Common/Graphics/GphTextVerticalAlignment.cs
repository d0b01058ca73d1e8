/*
 * Vertical text alignment of top, center or bottom; Top is the default.
 */
namespace AlveFen.Common.Graphics {
  public enum GphTextVerticalAlignment {
    Top,
    Center,
    Bottom
  }
}
