using System.Collections.Generic;

namespace AlveFen.FFrx.Common.Collections
{
    /// <summary>
    /// Liste, die die MetaSession für eine noch leere Referenz-Menge (IEnumerable&lt;T&gt;, IList&lt;T&gt;, ...) anlegt
    /// </summary>
    public class RichSerializeableList<T> : List<T>
    {
    }
}
