/*
 * Ruler direction, up or down; Up is the default value.
 */
namespace AlveFen.Common.Graphics {
  public enum GphRulerDirection {
    Up, 
    Down
  }
}
