using System.Collections.Generic;
using AlveFen.Common.Geometry;

namespace AlveFen.Common.BinPacking1D {
    public interface IBinPacker1DSegment : IBinPacker1DItem {
        IEnumerable<DoublePoint> Geometry { get; }
    }
}
