/*
 * A selectable graphic with a settable selection flag and group, whose SelectionChanged event
 * passes an IGphSelectable.
 */
using System;

namespace AlveFen.Common.Graphics {
  public interface IGphSelectable {
    event Action<IGphSelectable> SelectionChanged;
    bool IsSelected { get; set; }    
    string SelectionGroup { get; set; }
  }
}
