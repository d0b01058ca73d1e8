/*
 * Combinable side flags, e.g. Left | Top gives 3; no member is zero.
 */
using AlveFen.FFrx;
using System;

namespace AlveFen.Common.Graphics {
  [Flags]
  public enum GphPosition {
    Left = 1,
    Top = 2,
    Right = 4,
    Bottom = 8,
  }
}
