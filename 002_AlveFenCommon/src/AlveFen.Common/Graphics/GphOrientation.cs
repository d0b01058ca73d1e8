/*
 * Horizontal or vertical orientation; Horizontal is the default value.
 */
namespace AlveFen.Common.Graphics {
  public enum GphOrientation {
    Horizontal,
    Vertical
  }
}
