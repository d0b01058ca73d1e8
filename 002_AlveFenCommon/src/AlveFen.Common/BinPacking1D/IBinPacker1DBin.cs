/*
 * A stock piece for the packer, adding a width and two strictness flags to the item's length and
 * count.
 */
namespace AlveFen.Common.BinPacking1D {
    public interface IBinPacker1DBin : IBinPacker1DItem {
        double Width { get; }
        bool StrictDirection { get; }
        bool StrictTop { get; }
    }
}
