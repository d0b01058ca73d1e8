/*
 * Non-generic form of the list, passing parent and initial items to the generic base.
 */
namespace AlveFen.Common.Graphics {
  public class GphObjectList : GphObjectList<GphObject> {
    public GphObjectList(GphObject parent = null, GphObject[] items = null) : base(parent, items) {
    }
  }
}
