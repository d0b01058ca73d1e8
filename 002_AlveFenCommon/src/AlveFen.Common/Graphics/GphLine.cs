/*
 * Pairs a DoubleLine segment with its own GphDash style and draws itself through the output.
 */
using AlveFen.Common.Geometry;

namespace AlveFen.Common.Graphics {
  public class GphLine : GphObject {
    public GphLine(DoubleLine line) {
      Line = line;
      Dash = new GphDash();
    }
    public GphLine(DoublePoint point1, DoublePoint point2) : this(new DoubleLine(point1, point2)) { }
    /// <summary>
    /// Uses a default-constructed DoubleLine, which callers such as GphDimension replace before
    /// each draw.
    /// </summary>
    public GphLine() : this(new DoubleLine()) { }
    public DoubleLine Line { get; set; }
    public GphDash Dash { get; set; }
    protected override void DoRender(IGphOutput output) {
      output.DrawLine(this);
    }
  }
}
