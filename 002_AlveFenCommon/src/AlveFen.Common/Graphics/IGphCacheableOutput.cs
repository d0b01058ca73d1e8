/*
 * An output that can build an opaque cache object for a graphic and later draw from it.
 */
namespace AlveFen.Common.Graphics {
  public interface IGphCacheableOutput: IGphOutput {
    object CreateCache(GphObject graphic);
    void DrawCache(object cache);
  }
}
