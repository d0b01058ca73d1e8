/*
 * Combinable font style flags, e.g. Bold | Underline gives 5.
 */
using System;

namespace AlveFen.Common.Graphics {
  [Flags]
  public enum GphTextStyle {
    None = 0,
    Bold = 1,
    Italic = 2,
    Underline = 4,
    Strikeout = 8
  }
}
