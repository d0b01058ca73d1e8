/*
 * Shared by bins and segments: a length, a count and a flag that lifts the count limit.
 */
namespace AlveFen.Common.BinPacking1D {
    public interface IBinPacker1DItem {
        double Length { get; }
        int Count { get; }
        bool UnlimitCount { get; }
    }
}
