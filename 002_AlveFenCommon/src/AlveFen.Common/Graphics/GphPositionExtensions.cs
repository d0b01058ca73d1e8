/*
 * Maps a position to the one on the opposite side.
 */
namespace AlveFen.Common.Graphics {
  public static class GphPositionExtensions {
    public static GphPosition GetOpposite(this GphPosition position) {
      switch (position) {
        case GphPosition.Left: return GphPosition.Right;
        case GphPosition.Right: return GphPosition.Left;
        case GphPosition.Top: return GphPosition.Bottom;
        // Bottom, and any other value, maps to Top.
        default: return GphPosition.Top;
      }
    }
  }
}
