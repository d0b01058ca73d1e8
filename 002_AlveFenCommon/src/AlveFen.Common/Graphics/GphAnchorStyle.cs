/*
 * Anchor shapes: circle, rectangle or diamond; Circle is the default value.
 */
namespace AlveFen.Common.Graphics {
  public enum GphAnchorStyle {
    Circle,
    Rectangle,
    Diamond
  }
}
