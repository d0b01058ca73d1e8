/*
 * Line dash patterns; Solid comes first and so is the default value.
 */
namespace AlveFen.Common.Graphics {
  public enum GphDashStyle {
    Solid,
    Dash,
    DashDot,
    DashDotDot,
    Dot
  }
}
