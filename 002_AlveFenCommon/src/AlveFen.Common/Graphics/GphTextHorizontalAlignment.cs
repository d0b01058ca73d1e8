/*
 * Horizontal text alignment of left, center or right; Left is the default.
 */
namespace AlveFen.Common.Graphics {
  public enum GphTextHorizontalAlignment {
    Left,
    Center,
    Right
  }
}
