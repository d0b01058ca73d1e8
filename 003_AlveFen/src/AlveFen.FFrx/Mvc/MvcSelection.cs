/*
 * Offers a type-filtered view of a live object collection, such as MvcContext's visible or
 * selected set, with queries that can also require an item's ancestors to be in that collection.
 * Ancestors are found by repeatedly applying AncestorMethod, which by default follows
 * IComposite.Parent, and every ancestor-aware query builds on SelectAncestor.
 */
using AlveFen.FFrx.Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AlveFen.FFrx.Mvc
{
	public class MvcSelection : MvcSelection<object>
	{
		public MvcSelection(IEnumerable<object> source)
			: base(source)
		{
		}
	}

	public class MvcSelection<T> : IEnumerable<T>
	{
		private readonly IEnumerable<object> source;

		public MvcSelection(IEnumerable<object> source)
		{
			this.source = source;
			AncestorMethod = o => (o is IComposite) ? (o as IComposite).Parent : null;
		}

		IEnumerator<T> IEnumerable<T>.GetEnumerator()
		{
			// Filters on each enumeration, so later changes to the source show up.
			return source.Where(o => o is T).Cast<T>().GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return ((IEnumerable<T>)this).GetEnumerator();
		}

		public Func<object, object> AncestorMethod { get; set; }

		public TAncestor SelectAncestor<TAncestor>(T item, Type[] skipAncestors = null)
		{
			return (TAncestor)SelectAncestor(item, typeof(TAncestor), skipAncestors);
		}

		/// <summary>
		/// Walks up from item until an ancestor of ancestorType is reached. Every ancestor on the
		/// way, including the found one, must be in the source, except ancestors matching
		/// skipAncestors, which must not be. With source {Cell, Row, Table}, SelectAncestor(Cell,
		/// typeof(Table)) passes Row and returns Table; without Row in the source it returns null.
		/// </summary>
		public object SelectAncestor(T item, Type ancestorType, Type[] skipAncestors = null)
		{
			if (AncestorMethod == null || ancestorType == null) return null;
			if (!source.Contains(item)) return null;
			var result = (object)item;
			do
			{
				result = AncestorMethod(result);
				if (result == null)
					return null;
				if (source.Contains(result) != (skipAncestors == null || !skipAncestors.Any(skip => skip.IsInstanceOfType(result))))
					return null;
			} while (!ancestorType.IsInstanceOfType(result));
			return result;
		}

		public bool Contains(T item, Type ancestorType = null, Type[] skipAncestors = null)
		{
			return Contains<T>(item, ancestorType, skipAncestors);
		}

		public bool Contains<TTarget>(TTarget item, Type ancestorType = null, Type[] skipAncestors = null) where TTarget : T
		{
			return source.Contains(item) && (ancestorType == null || SelectAncestor(item, ancestorType, skipAncestors) != null);
		}

		public IEnumerable<TTarget> Select<TTarget>(Type ancestorType = null, Type[] skipAncestors = null) where TTarget : T
		{
			return source.Where(o => o is TTarget && (ancestorType == null || SelectAncestor((T)o, ancestorType, skipAncestors) != null)).Cast<TTarget>();
		}

		/// <summary>
		/// Returns default when nothing or more than one item matches; enumeration stops at the
		/// second match.
		/// </summary>
		public TTarget SelectSingle<TTarget>(Type ancestorType = null, Type[] skipAncestors = null) where TTarget : T
		{
			int count = 0;
			TTarget result = default(TTarget);
			foreach (var o in Select<TTarget>(ancestorType, skipAncestors))
			{
				count++;
				if (count > 1) return default(TTarget);
				result = o;
			}
			return result;
		}

		/// <summary>
		/// skipAncestors is not passed here or in IsEmpty, so every ancestor on the way must be in
		/// the source.
		/// </summary>
		public int SelectCount<TTarget>(Type ancestorType = null) where TTarget : T
		{
			return Select<TTarget>(ancestorType).Count();
		}

		public bool IsEmpty<TTarget>(Type ancestorType = null) where TTarget : T
		{
			return !Select<TTarget>(ancestorType).Any();
		}
	}
}
