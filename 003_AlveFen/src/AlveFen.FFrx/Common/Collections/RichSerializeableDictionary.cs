using System.Collections.Generic;

namespace AlveFen.FFrx.Common.Collections
{
    /// <summary>
    /// Dictionary, das die MetaSession für eine noch leere Referenz-Menge (IDictionary&lt;K,V&gt;, ...) anlegt
    /// </summary>
    public class RichSerializeableDictionary<K, V> : Dictionary<K, V>
    {
    }
}
