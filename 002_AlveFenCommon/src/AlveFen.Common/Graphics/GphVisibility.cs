/*
 * Flags for where a graphic appears: All equals Display | Printing, which is 3, and None is 0.
 */
using System;

namespace AlveFen.Common.Graphics {
  [Flags]
  public enum GphVisibility {
    None,
    Display = 0b01,
    Printing = 0b10,
    All = 0b11
  }
}
