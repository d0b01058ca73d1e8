/*
 * Presents the child graphics a subclass returns from GetContent as an enumerable set that can be
 * searched by Tag or by position, and renders them in order. Each member calls GetContent anew and
 * keeps no state of its own.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace AlveFen.Common.Graphics
{
    /// <summary>
    /// A graphic made of child graphics: it renders, enumerates and finds them (by their Tag).
    /// </summary>
    public abstract class GphObjectSet<T> : GphObject, IEnumerable<T>
        where T : GphObject
    {
        protected abstract IEnumerable<T> GetContent();

        internal override IEnumerable<GphObject> Children => GetContent();

        public T Find(object tag)
        {
            return Find<T>(tag);
        }

        public TT Find<TT>(object tag)
            where TT : T
        {
            // Static object.Equals lets a null tag match a child whose Tag is null. Children not
            // of type TT are skipped, and null comes back when none matches.
            return GetContent().OfType<TT>().FirstOrDefault(c => Equals(c.Tag, tag));
        }

        public bool TryFind(object tag, out T result)
        {
            return TryFind<T>(tag, out result);
        }

        public bool TryFind<TT>(object tag, out TT result)
            where TT : T
        {
            result = Find<TT>(tag);
            return result != null;
        }

        public T ItemFromIndex(int index)
        {
            return GetContent().ElementAt(index);
        }

        public int IndexOf(T item)
        {
            return GetContent().ToList().IndexOf(item);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return GetContent().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        protected override void DoRender(IGphOutput output)
        {
            // Children render from a list copied first, so the content changing during rendering
            // cannot disturb this loop.
            foreach (var child in GetContent().ToList())
                child.Render(output);
        }
    }
}
