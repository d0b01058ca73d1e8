/*
 * Uniform access to a set of references held as key and value pairs, with indexed insert, lookup,
 * removal, enumeration, sorting and a read-only flag.
 */
using System.Collections;

namespace AlveFen.FFrx.Common
{
    public interface IReferenceSetAccess
    {
        bool IsReadOnly { get; }

        void Add(object key, object value, int index);

        bool Contains(object key, object value);

        IEnumerable GetEnumerable();

        bool Remove(object key, object value);

        void Sort(System.Comparison<object> comparison);
    }
}
