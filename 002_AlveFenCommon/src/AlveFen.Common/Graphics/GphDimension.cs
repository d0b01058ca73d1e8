/*
 * Draws dimension annotations along one side of one or more point outlines: the constructor fixes
 * the side, the caller supplies outlines through SingleObject or MultipleObjects, and DoRender
 * turns them into extension lines, one dimension line and a length label per gap. OrderedPoints
 * gathers the vertices, optionally keeps only those visible from the chosen side, can add a zero
 * point, sorts them along the measuring axis and drops repeats of the same position. Sizes come
 * from the output's height of a sample glyph, and GetOuterDistanceCoordinate places every line
 * beyond the outermost point on that side. The three templates are state that DoRender rewrites on
 * each draw.
 */
using AlveFen.Common.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AlveFen.Common.Graphics {
  public class GphDimension : GphObject {
    public GphDimension(GphPosition position) {
      Position = position;
      DistanceFactor = 0.3d;
      CrossFactor = 0.3d;
      WithZeroPoint = false;
      OnlyOuterPoints = false;
      // The default templates share one colour and thickness, and AssignParent links each to this
      // dimension.
      DistanceLineTemplate = new GphLine();
      DistanceLineTemplate.Dash.Thickness = 1.5d;
      DistanceLineTemplate.Dash.Brush.Color = 0xFF0000;
      DistanceLineTemplate.AssignParent(this);
      DimensionLineTemplate = new GphLine();
      DimensionLineTemplate.Dash.Thickness = 1.5d;
      DimensionLineTemplate.Dash.Brush.Color = 0xFF0000;
      DimensionLineTemplate.AssignParent(this);
      TextTemplate = new GphText() {
        HorizontalAlignment = GphTextHorizontalAlignment.Center,
        VerticalAlignment = GphTextVerticalAlignment.Center
      };
      TextTemplate.Brush.Color = 0xFF0000;
      TextTemplate.AssignParent(this);
    }
    public GphPosition Position { get; private set; }
    public double DistanceFactor { get; set; }
    public double CrossFactor { get; set; }
    public bool WithZeroPoint { get; set; }
    public bool OnlyOuterPoints { get; set; }
    public GphLine DistanceLineTemplate { get; set; }
    public GphLine DimensionLineTemplate { get; set; }
    public GphText TextTemplate { get; set; }
    /// <summary>
    /// The getter returns null when there are zero or several outlines; setting null clears
    /// MultipleObjects.
    /// </summary>
    public IEnumerable<DoublePoint> SingleObject {
      get {
        return MultipleObjects != null && MultipleObjects.Count() == 1 ? MultipleObjects.Single() : null;
      }
      set {
        if (value != null) {
          MultipleObjects = new IEnumerable<DoublePoint>[] { value };
        } else {
          MultipleObjects = null;
        }
      }
    }
    public IEnumerable<IEnumerable<DoublePoint>> MultipleObjects { get; set; }
    /// <summary>
    /// Top and Bottom measure along X and stack outward in Y; Left and Right measure along Y and
    /// stack outward in X.
    /// </summary>
    private bool IsHorizontal {
      get { return Position == GphPosition.Top || Position == GphPosition.Bottom; }
    }
    /// <summary>
    /// On Left and Top the outward direction is towards smaller distance coordinates, so offsets
    /// are subtracted there and added on the other sides.
    /// </summary>
    private bool IsLeftOrTop {
      get { return Position == GphPosition.Left || Position == GphPosition.Top; }
    }
    private bool IsLeftOrBottom {
      get { return Position == GphPosition.Left || Position == GphPosition.Bottom; }
    }
    /// <summary>
    /// Yields points sorted along the measuring axis, with at most one point per measuring
    /// coordinate; a null or empty MultipleObjects yields nothing.
    /// </summary>
    private IEnumerable<DoublePoint> OrderedPoints {
      get {
        List<DoublePoint> points = new List<DoublePoint>();
        if (MultipleObjects != null) {
          foreach (IEnumerable<DoublePoint> polygon in MultipleObjects) {
            if (OnlyOuterPoints) {
              foreach (DoublePoint point in polygon) {
                // The probe lies 5 units beyond the outline's outermost extent on this side,
                // straight out from the vertex; intersections that are themselves vertices are
                // ignored, so a vertex whose probe meets no other edge is kept.
                DoublePoint otherPointOut = GetOuterDistancePoint(polygon, 5, point);
                if (polygon.IntersectLine(point, otherPointOut).Where(p => !polygon.Contains(p)).IsEmpty()) {
                  points.Add(point);
                } else {
                  // The outward probe is blocked, so the opposite side is probed too: the vertex
                  // is kept only if that side is also blocked and the outward probe is not longer,
                  // so vertices freely visible from the opposite side are dropped.
                  DoublePoint otherPointIn = GetOuterDistancePoint(polygon, 5, point, true);
                  if (!polygon.IntersectLine(point, otherPointIn).Where(p => !polygon.Contains(p)).IsEmpty()) {
                    if (new DoubleLine(point, otherPointOut).Length <= new DoubleLine(point, otherPointIn).Length) {
                      points.Add(point);
                    }
                  }
                }
              }
            } else {
              points.AddRange(polygon);
            }
          }
        }
        if (!points.IsEmpty()) {
          if (WithZeroPoint) {
            // The zero point copies the first collected point with its measuring coordinate set to
            // 0, so with positive coordinates the chain of dimensions starts at 0.
            DoublePoint zeroPoint = points.First();
            if (IsHorizontal) {
              zeroPoint.X = 0;
            } else {
              zeroPoint.Y = 0;
            }
            points.Add(zeroPoint);
          }
          // Ties on the measuring coordinate are ordered by distance coordinate, ascending on
          // Left/Top and descending otherwise, so the point nearest this side comes first and is
          // the one kept below.
          points.Sort((l, r) => ComparePoints(l, r, false));
          DoublePoint lastPoint = new DoublePoint();
          foreach (DoublePoint point in points) {
            // Only the measuring coordinate is compared, so on Top or Bottom the X values 0, 10,
            // 10, 25 yield three points; the empty initial lastPoint lets the first point through.
            if (lastPoint.IsEmpty || ComparePoints(lastPoint, point, true) != 0) {
              yield return point;
            }
            lastPoint = point;
          }
        }
      }
    }
    protected override void DoRender(IGphOutput output) {
      List<DoublePoint> orderedPoints = new List<DoublePoint>(OrderedPoints);
      // A single position gives no span to measure.
      if (orderedPoints.Count <= 1) {
        return;
      }
      // Labels round to two decimals unless the output's scale supplies its own precision.
      int significantDigits = 2;
      if (output.Scale != null) {
        significantDigits = output.Scale.DisplayPrecision;
      }
      // The height of a sample "8" sizes the whole layout: with height 10 and both factors at 0.3,
      // dimensionDistance is 13 and distance 3.9, so extension lines run from 3.9 to 16.9 beyond
      // the outermost point.
      TextTemplate.Text = "8";
      double textHeight = output.GetTextHeight(TextTemplate);
      double dimensionDistance = textHeight * CrossFactor + textHeight;
      double distance = dimensionDistance * DistanceFactor;
      // Both coordinates are taken from the outermost point on this side, so every extension line
      // ends on the same line even when points lie at different depths.
      double distanceLineLeftOrTopAt = GetOuterDistanceCoordinate(orderedPoints, distance);
      double dimensionLineLeftOrTopAt = GetOuterDistanceCoordinate(orderedPoints, distance + dimensionDistance);
      foreach (DoublePoint point in orderedPoints) {
        if (IsHorizontal) {
          DistanceLineTemplate.Line = new DoubleLine(new DoublePoint(point.X, distanceLineLeftOrTopAt), new DoublePoint(point.X, dimensionLineLeftOrTopAt));
        } else {
          DistanceLineTemplate.Line = new DoubleLine(new DoublePoint(distanceLineLeftOrTopAt, point.Y), new DoublePoint(dimensionLineLeftOrTopAt, point.Y));
        }
        output.DrawLine(DistanceLineTemplate);
      }
      // The dimension line is pulled back towards the object by one text height, so extension
      // lines overshoot it by that amount; in the example it sits 6.9 beyond the outermost point.
      if (IsLeftOrTop) {
        dimensionLineLeftOrTopAt += textHeight;
      } else {
        dimensionLineLeftOrTopAt -= textHeight;
      }
      DoublePoint firstPoint = orderedPoints.First();
      DoublePoint lastPoint = orderedPoints.Last();
      if (IsHorizontal) {
        // The dimension line overshoots the first and last points by textHeight * CrossFactor,
        // which is 3 in the example.
        DimensionLineTemplate.Line = new DoubleLine(new DoublePoint(firstPoint.X - textHeight * CrossFactor, dimensionLineLeftOrTopAt), new DoublePoint(lastPoint.X + textHeight * CrossFactor, dimensionLineLeftOrTopAt));
      } else {
        DimensionLineTemplate.Line = new DoubleLine(new DoublePoint(dimensionLineLeftOrTopAt, firstPoint.Y - textHeight * CrossFactor), new DoublePoint(dimensionLineLeftOrTopAt, lastPoint.Y + textHeight * CrossFactor));
      }
      output.DrawLine(DimensionLineTemplate);
      if (IsHorizontal) {
        TextTemplate.Rotation = 0;
      } else {
        TextTemplate.Rotation = RightAngledTriangle.DegreesToRadians(90);
      }
      // Rotation and alignment are set on each render, overwriting whatever the caller put in
      // TextTemplate.
      TextTemplate.HorizontalAlignment = GphTextHorizontalAlignment.Center;
      if (IsLeftOrBottom) {
        TextTemplate.VerticalAlignment = GphTextVerticalAlignment.Top;
      } else {
        TextTemplate.VerticalAlignment = GphTextVerticalAlignment.Bottom;
      }
      // Each line from DoubleLine.GetLines after the first is projected onto the dimension line
      // and labelled at its midpoint with its rounded length.
      foreach (DoubleLine line in DoubleLine.GetLines(orderedPoints).Skip(1)) {
        DoubleLine dimensionLine;
        if (IsHorizontal) {
          dimensionLine = new DoubleLine(
            new DoublePoint(line.Point1.X, dimensionLineLeftOrTopAt),
            new DoublePoint(line.Point2.X, dimensionLineLeftOrTopAt)
          );
        } else {
          dimensionLine = new DoubleLine(
            new DoublePoint(dimensionLineLeftOrTopAt, line.Point1.Y),
            new DoublePoint(dimensionLineLeftOrTopAt, line.Point2.Y)
          );
        }
        TextTemplate.Origin = dimensionLine.Centroid;
        TextTemplate.Text = Math.Round(dimensionLine.Length, significantDigits).ToString();
        // Spans that round to zero get no label.
        if (TextTemplate.Text != "0") {
          output.DrawText(TextTemplate);
        }
      }
    }
    /// <summary>
    /// The distance coordinate runs across the measuring axis and the dimension coordinate runs
    /// along it.
    /// </summary>
    private double GetDistanceCoordinate(DoublePoint point) {
      if (IsHorizontal) {
        return point.Y;
      } else {
        return point.X;
      }
    }
    private double GetDimensionCoordinate(DoublePoint point) {
      if (IsHorizontal) {
        return point.X;
      } else {
        return point.Y;
      }
    }
    /// <summary>
    /// With onlyStraight only the measuring coordinate is compared, as the duplicate check in
    /// OrderedPoints needs; otherwise ties fall to the distance coordinate, inverted for Right and
    /// Bottom.
    /// </summary>
    private int ComparePoints(DoublePoint left, DoublePoint right, bool onlyStraight) {
      int result = GetDimensionCoordinate(left).CompareTo(GetDimensionCoordinate(right));
      if (result == 0 && !onlyStraight) {
        result = GetDistanceCoordinate(left).CompareTo(GetDistanceCoordinate(right));
        if (!IsLeftOrTop) {
          result *= -1;
        }
      }
      return result;
    }
    /// <summary>
    /// Returns the minimum of coordinate minus delta on Left/Top and the maximum of coordinate plus
    /// delta on Right/Bottom; reverse swaps the sides. For Y values 5 and 20 with delta 5, Top
    /// gives 0 and Bottom 25, and no points gives 0.
    /// </summary>
    private double GetOuterDistanceCoordinate(IEnumerable<DoublePoint> orderedPoints, double delta, bool reverse = false) {
      bool isSet = false;
      double distanceLeftOrTopAt = 0;
      foreach (DoublePoint point in orderedPoints) {
        double distanceOfPoint = GetDistanceCoordinate(point);
        if ((IsLeftOrTop && !reverse) || (!IsLeftOrTop & reverse)) {
          if (!isSet || distanceLeftOrTopAt > distanceOfPoint - delta) {
            distanceLeftOrTopAt = distanceOfPoint - delta;
          }
        } else {
          if (!isSet || distanceLeftOrTopAt < distanceOfPoint + delta) {
            distanceLeftOrTopAt = distanceOfPoint + delta;
          }
        }
        isSet = true;
      }
      return distanceLeftOrTopAt;
    }
    /// <summary>
    /// Projects refPoint straight out to that coordinate and keeps its measuring coordinate;
    /// OrderedPoints uses it as the probe end.
    /// </summary>
    private DoublePoint GetOuterDistancePoint(IEnumerable<DoublePoint> orderedPoints, double delta, DoublePoint refPoint, bool reverse = false) {
      double distanceLeftOrTopAt = GetOuterDistanceCoordinate(orderedPoints, delta, reverse);
      if (IsHorizontal) {
        return new DoublePoint(refPoint.X, distanceLeftOrTopAt);
      } else {
        return new DoublePoint(distanceLeftOrTopAt, refPoint.Y);
      }
    }
  }
}
