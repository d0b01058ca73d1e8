/*
 * Brush fill kinds: solid or one of three gradient forms; Solid is the default.
 */
namespace AlveFen.Common.Graphics {
  public enum GphBrushStyle {
    Solid,
    LinearGradient,
    RadialGradient,
    LinearReflectedGradient
  }
}
