/*
 * A contract for graphics edited by pointer input at positions paired with a GphScale, with
 * handlers for take, release, move and complete. HandleCommands returns a bool and hands out
 * commands for a position. The Editing and Edited events pass the editable object, and IsEditing
 * exposes the edit state.
 */
using AlveFen.Common.Geometry;
using AlveFen.FFrx.Mvc;
using AlveFen.FFrx.Persistence;
using System;
using System.Collections.Generic;

namespace AlveFen.Common.Graphics {
  public interface IGphEditable {
    event Action<IGphEditable> Editing;
    event Action<IGphEditable> Edited;
    bool IsEditing { get; }
    bool HandleCommands(DoublePoint position, GphScale scale, out IEnumerable<MvcCommand> commands);
    void HandleTake(DoublePoint position, GphScale scale);
    void HandleTakeRelease(DoublePoint position, GphScale scale);
    void HandleMove(DoublePoint position, GphScale scale);
    void HandleComplete(DoublePoint position, GphScale scale);    
  }
}
