/*
 * Ordered collection of graphics objects that owns its children and supplies its backing list as
 * the set's content. Adding sets this list as the child's parent, and removing or clearing
 * detaches it, so parent links follow membership. The last item serves as a stack top for Peek and
 * Pop. The find-and-remove variants look up an item by tag through Find or TryFind. Sorting
 * reorders the list in place, either directly, through a cast to a subtype, or by the items' tags.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace AlveFen.Common.Graphics
{
    public class GphObjectList<T> : GphObjectSet<T> where T : GphObject
    {
        private readonly List<T> list = new List<T>();

        public GphObjectList(GphObject parent = null, T[] items = null)
        {
            if (parent != null)
                AssignParent(parent);
            if (items != null)
                foreach (var item in items)
                    Add(item);
        }

        public void Add(T child)
        {
            child.AssignParent(this);
            list.Add(child);
        }

        public bool Remove(T child)
        {
            child.RemoveParent(this);
            return list.Remove(child);
        }

        public T Peek()
        {
            // An empty list yields null rather than throwing.
            return list.Count > 0 ? list.Last() : null;
        }

        public T Pop()
        {
            if (list.Count > 0)
            {
                var dest = list.Last();
                // Goes through Remove so the popped child is detached from this parent as well.
                Remove(dest);
                return dest;
            }
            return null;
        }

        public bool FindAndRemove<TT>(object tag)
            where TT : T
        {
            return Remove(this.Find<TT>(tag));
        }

        public bool FindAndRemove(object tag)
        {
            return FindAndRemove<T>(tag);
        }

        public bool TryFindAndRemove<TT>(object tag)
            where TT : T
        {
            // The short-circuit calls Remove only when TryFind reported a match.
            return this.TryFind<TT>(tag, out var found) && Remove(found);
        }

        public bool TryFindAndRemove(object tag)
        {
            return TryFindAndRemove<T>(tag);
        }

        public void Clear()
        {
            // Parent links are dropped before the list is emptied, while the children can still be
            // enumerated.
            foreach (var child in this)
                child.RemoveParent(this);
            list.Clear();
        }

        public void Sort(Comparison<T> compare)
        {
            list.Sort(compare);
        }

        public void Sort<TT>(Comparison<TT> compare)
            where TT : T
        {
            // Items that are not a TT reach the comparison as null, so the comparison must accept
            // null.
            Sort(new Comparison<T>((x, y) => compare(x as TT, y as TT)));
        }

        public void SortByTag<TAG>(Comparison<TAG> compare)
        {
            // Each Tag is cast to TAG, so a tag of another type makes the sort throw.
            Sort(new Comparison<T>((x, y) => compare((TAG)x.Tag, (TAG)y.Tag)));
        }

        protected override IEnumerable<T> GetContent()
        {
            return list;
        }
    }

    /// <summary>
    /// Shorthand for a set whose items may be any GphObject.
    /// </summary>
    public abstract class GphObjectSet : GphObjectSet<GphObject> { }
}
