/*
 * Combinable bit flags for polygon comparison; None is zero, meaning no option is set, e.g.
 * Relatively | Round gives 9.
 */
using AlveFen.FFrx.Common;
using System;

namespace AlveFen.Common.Geometry {
  [Flags]
  public enum PolygonEqualityComparerOption {
    None = 0,
    Relatively = 1,
    ForceClockwise = 2,
    ForceSequence = 4,
    Round = 8,
  }
}
