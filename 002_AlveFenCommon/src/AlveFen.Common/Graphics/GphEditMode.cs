/*
 * Edit modes; None comes first and so is the default value.
 */
namespace AlveFen.Common.Graphics {
  public enum GphEditMode {
    None,
    Move,
    ClickSeries
  }
}
