using System.Collections.Generic;
using System.Linq;

namespace AlveFen
{
    /// <summary>
    /// Small sequence helpers used throughout the assemblies (namespace AlveFen encloses every caller).
    /// </summary>
    public static class EnumerableExtensions
    {
        public static bool IsEmpty<T>(this IEnumerable<T> source)
        {
            // Stops at the first element, so only one item of the sequence is ever produced.
            return !source.Any();
        }

        /// <summary>
        /// The only element, or the default when there is none or more than one.
        /// </summary>
        public static T SingleOrEverDefault<T>(this IEnumerable<T> source)
        {
            // Takes at most two items to tell "one" from "many" without enumerating everything.
            // Unlike SingleOrDefault, more than one item gives the default instead of throwing.
            var two = source.Take(2).ToList();
            return two.Count == 1 ? two[0] : default(T);
        }

        public static IEnumerable<T> AsSingle<T>(this T item)
        {
            yield return item;
        }

        /// <summary>
        /// The zero-based index of the item, -1 when it is missing.
        /// </summary>
        public static int IndexOf<T>(this IEnumerable<T> source, T item)
        {
            int index = 0;
            // Uses the default equality, so a null item matches the first null element.
            var comparer = EqualityComparer<T>.Default;
            foreach (var element in source)
            {
                if (comparer.Equals(element, item))
                    return index;
                index++;
            }
            return -1;
        }

        /// <summary>
        /// The one-based position of the item, 0 when it is missing.
        /// </summary>
        public static int PositionOf<T>(this IEnumerable<T> source, T item)
        {
            // A missing item gives -1 + 1 = 0, and the first element gives 1.
            return source.IndexOf(item) + 1;
        }

        public static IEnumerable<T> ConcatSingle<T>(this T item, T other, bool skipNull)
        {
            return item.AsSingle().ConcatSingle(other, skipNull);
        }

        public static IEnumerable<T> ConcatSingle<T>(this IEnumerable<T> source, T other, bool skipNull)
        {
            // Without skipNull a null is appended as an element. For value types other is never
            // null, so skipNull has no effect there.
            return skipNull && other == null ? source : source.Concat(other.AsSingle());
        }
    }
}
