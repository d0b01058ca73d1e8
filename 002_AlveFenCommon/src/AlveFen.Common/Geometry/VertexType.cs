/*
 * Classifies a polygon vertex; Unknown comes first and so is the default value.
 */
namespace AlveFen.Common.Geometry {
  public enum VertexType {
    Unknown,
    Convex,
    Concave,
    Linear
  }
}
