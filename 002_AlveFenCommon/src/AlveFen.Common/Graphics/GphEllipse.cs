/*
 * Holds an ellipse as a centre and two radii; rendering draws it through the output and then runs
 * the base shape's rendering.
 */
namespace AlveFen.Common.Graphics {
  public class GphEllipse : GphShape {
    public GphEllipse(Geometry.DoublePoint centroid, double radiusX, double radiusY) {
      Centroid = centroid;
      RadiusX = radiusX;
      RadiusY = radiusY;
    }
    /// <summary>
    /// Defaults to a unit circle at a default-constructed point.
    /// </summary>
    public GphEllipse() : this(new Geometry.DoublePoint(), 1, 1) { }
    public override Geometry.DoublePoint Centroid { get; set; }
    public double RadiusX { get; set; }
    public double RadiusY { get; set; }
    public bool IsCircle {
      // Uses exact floating-point equality of the radii.
      get { return RadiusX == RadiusY; }
    }
    protected override void DoRender(IGphOutput output) {
      output.DrawEllipse(this);
      base.DoRender(output);
    }
  }
}
