/*
 * Groups one GphDimension per requested side so the caller can configure them together. The
 * constructor walks every GphPosition value and creates a dimension for each flag present in the
 * positions mask. It turns on OnlyOuterPoints when the flag returned by GetOpposite is also in the
 * mask. The write-only properties copy a value into each dimension, and GetContent hands the
 * dimensions to the base set for rendering.
 */
using AlveFen.Common.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AlveFen.Common.Graphics {
  public class GphDimensionSet : GphObjectSet<GphDimension> {
    public GphDimensionSet(GphPosition positions = GphPosition.Left | GphPosition.Top | GphPosition.Right | GphPosition.Bottom) {
      List<GphDimension> dimensions = new List<GphDimension>();
      foreach (GphPosition position in Enum.GetValues(typeof(GphPosition))) {
        // Values that share no bit with the mask are skipped.
        if ((positions & position) > 0) {
          GphDimension dimension = new GphDimension(position);
          // When opposite sides are both dimensioned, each one keeps only the points visible from
          // its own side.
          dimension.OnlyOuterPoints = (positions & position.GetOpposite()) > 0;
          dimensions.Add(dimension);
        }
      }
      Dimensions = dimensions;
    }
    public IEnumerable<GphDimension> Dimensions {
      get; private set;
    }
    public double DistanceFactor {
      set {
        foreach (GphDimension dimension in Dimensions) {
          dimension.DistanceFactor = value;
        }
      }
    }
    public double CrossFactor {
      set {
        foreach (GphDimension dimension in Dimensions) {
          dimension.CrossFactor = value;
        }
      }
    }
    public bool WithZeroPoint {
      set {
        foreach (GphDimension dimension in Dimensions) {
          dimension.WithZeroPoint = value;
        }
      }
    }
    /// <summary>
    /// Setting this overrides the per-side choice made in the constructor.
    /// </summary>
    public bool OnlyOuterPoints {
      set {
        foreach (GphDimension dimension in Dimensions) {
          dimension.OnlyOuterPoints = value;
        }
      }
    }
    /// <summary>
    /// Every dimension gets the same template instance; this works because GphDimension.DoRender
    /// sets every template field it changes before each draw.
    /// </summary>
    public GphLine DistanceLineTemplate {
      set {
        foreach (GphDimension dimension in Dimensions) {
          dimension.DistanceLineTemplate = value;
        }
      }
    }
    public GphLine DimensionLineTemplate {
      set {
        foreach (GphDimension dimension in Dimensions) {
          dimension.DimensionLineTemplate = value;
        }
      }
    }
    public GphText TextTemplate {
      set {
        foreach (GphDimension dimension in Dimensions) {
          dimension.TextTemplate = value;
        }
      }
    }
    /// <summary>
    /// Each dimension wraps the same point sequence in its own one-element array, and null clears
    /// all of them.
    /// </summary>
    public IEnumerable<DoublePoint> SingleObject {
      set {
        foreach (GphDimension dimension in Dimensions) {
          dimension.SingleObject = value;
        }
      }
    }
    public IEnumerable<IEnumerable<DoublePoint>> MultipleObjects {
      set {
        foreach (GphDimension dimension in Dimensions) {
          dimension.MultipleObjects = value;
        }
      }
    }
    /// <summary>
    /// Returns null when the set has no dimension for that position.
    /// </summary>
    public GphDimension this[GphPosition position] {
      get {
        return Dimensions.SingleOrDefault(d => d.Position == position);
      }
    }
    protected override IEnumerable<GphDimension> GetContent() {
      return Dimensions;
    }
  }
}
