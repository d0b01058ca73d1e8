/*
 * A drawing target contract that draws lines, rectangles, ellipses, polygons and text, measures
 * text height and width, and exposes its scale and visibility.
 */
namespace AlveFen.Common.Graphics {
  public interface IGphOutput {
    GphScale Scale { get; }
    GphVisibility Visibility { get; }
    void DrawLine(GphLine line);
    void DrawRectangle(GphRectangle rectangle);
    void DrawEllipse(GphEllipse ellipse);
    void DrawPolygon(GphPolygon polygon);
    void DrawText(GphText text);
    double GetTextHeight(GphText text);
    double GetTextWidth(GphText text);
  }
}
