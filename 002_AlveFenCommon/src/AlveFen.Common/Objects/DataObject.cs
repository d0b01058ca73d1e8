using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AlveFen.FFrx.Common;
using AlveFen.FFrx.Common.Objects;
using AlveFen.FFrx.Diagnostics;
using AlveFen.FFrx.Mvc;
using AlveFen.FFrx.MetaData;

namespace AlveFen.Common.Objects
{
    /// <summary>
    /// The base class of the DataObject.
    /// </summary>
    public abstract class DataObject : RichObservableObject, IDataObject, IChangeControl
    {
        /// <summary>
        /// Used to determine whether the logic of DataObject must not be called.
        /// </summary>
        bool beforeEndChange;
        /// <summary>
        /// Indicates whether the DataObject has been initialized.
        /// </summary>
        private bool initialized;
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="DataObject"/> class.
        /// </summary>
        protected DataObject()
        {
            IsComputing = false;
        }
        #endregion
        #region Properties
        /// <summary>
        /// While true, it indicates that computation operations are being performed. The Compute flag ensures that it cannot be recursive.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is computing; otherwise, <c>false</c>.
        /// </value>
        public bool IsComputing { get; private set; }
        #endregion

        #region Functions
        /// <summary>
        /// Compute the UserInterface of this element.
        /// </summary>
        public void Compute()
        {
            // Guards against re-entry: any call to Compute triggered from inside DoCompute returns
            // here.
            if (IsComputing)
            {
                return;
            }

            // While a change is open, Compute is deferred. BeforeEndChange sets beforeEndChange so
            // that the single pending run happens at the end of the change.
            if (!beforeEndChange && IsChanging)
            {
                return;
            }

            using (new BenchmarkExecution(this, ".Compute()", true))
            {
                IsComputing = true;

                try
                {
                    // initialized is set only after DoInitialize returns, so if it throws, the
                    // next Compute runs DoInitialize again.
                    if (!initialized)
                    {
                        DoInitialize();
                        initialized = true;
                    }

                    DoCompute();

                    // Observers are not refreshed while IsChanging is true, which includes a run
                    // made from BeforeEndChange in that state.
                    if (!IsChanging)
                    {
                        RefreshObserver();
                    }
                }
                finally
                {
                    // Reset in finally so that an exception from DoInitialize or DoCompute does
                    // not block every later Compute.
                    IsComputing = false;
                }
            }
        }

        /// <summary>
        /// Attempts to get search some parent of a specific type.
        /// </summary>
        /// <typeparam name="T">Type of the parent.</typeparam>
        /// <param name="result">Founded parent.</param>
        /// <returns>true if some parent of the specified type was found; otherwise, false.</returns>
        public bool TryFindSomeParent<T>(out T result)
        {
            return DataObject.TryFindSomeParent(this, out result);
        }

        /// <summary>
        /// Attempts to get search some specific parent.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <returns>true if found; otherwise, false.</returns>
        public bool ContainsSomeParent(object parent)
        {
            return DataObject.ContainsSomeParent(this, parent);
        }

        /// <summary>
        /// Attempts to get search some specific parent.
        /// </summary>
        /// <typeparam name="T">Type of the parent.</typeparam>
        /// <returns>true if some parent of the specified type was found; otherwise, false.</returns>
        public T GetSomeParent<T>()
        {
            // Throws InvalidOperationException instead of returning default when no ancestor of
            // type T exists. Use TryFindSomeParent when absence is expected.
            if (TryFindSomeParent(out T result))
            {
                return result;
            }

            throw new InvalidOperationException(string.Format("Parent from Type {0} not found!", typeof(T).Name));
        }

        /// <summary>
        /// Attempts to get a reference within the parent of this object.
        /// </summary>
        /// <param name="reference">The reference.</param>
        /// <returns>true if found; otherwise, false.</returns>
        public bool TryGetSiblingReference(out MetaReference reference)
        {
            reference = null;

            if (Parent == null)
            {
                return false;
            }

            // Looks up the metadata entity of the parent's runtime type, then the reference
            // matching this instance's type. reference is assigned only when the entity was found;
            // otherwise it stays null.
            return MetaSession.TryGetEntity(Parent.GetType(), out MetaEntity parentEntity, MetaUsage.Xml | MetaUsage.Internal) &&
                (reference = parentEntity.ReferenceForInstanceType(this, "", MetaUsage.Xml | MetaUsage.Internal)) != null;
        }

        /// <summary>
        /// Attempts to get a reference within the parent of this object, returning as List.
        /// </summary>
        /// <typeparam name="T">Type of list.</typeparam>
        /// <param name="result">The result.</param>
        /// <returns>true if found; otherwise, false.</returns>
        public bool TryGetSiblingReferenceAsList<T>(out IList<T> result) where T : DataObject
        {
            result = null;

            if (!TryGetSiblingReference(out MetaReference reference))
            {
                return false;
            }

            // IList<T> is invariant, so a List<Sub> is not an IList<DataObject>. T must be the
            // list's own element type, or the result is null.
            result = reference.GetValue(Parent, true) as IList<T>;

            return result != null;
        }

        /// <summary>
        /// Attempts to get a reference within the parent of this object, returning as List.
        /// </summary>
        /// <param name="result">The result.</param>
        /// <returns>true if found; otherwise, false.</returns>
        public bool TryGetSiblingReferenceAsList(out IList result)
        {
            result = null;

            if (!TryGetSiblingReference(out MetaReference reference))
            {
                return false;
            }

            result = reference.GetValue(Parent, true) as IList;

            return result != null;
        }

        /// <summary>
        /// Gets the sibling items, in the same list of this instance, from the current parent.
        /// </summary>
        /// <param name="onlyactive">if set to <c>true</c> returns only the elements currently active.</param>
        /// <returns>List of instances or empty if error.</returns>
        public IEnumerable<DataObject> GetSiblingItems(bool onlyactive = true)
        {
            if (!TryGetSiblingReference(out MetaReference reference))
            {
                // Returns an empty sequence, never null, when this object has no parent or no
                // matching reference.
                return new DataObject[0];
            }

            if (onlyactive)
            {
                // Cast is lazy: a non-DataObject element throws only when the sequence is
                // enumerated.
                return reference.GetActiveReferenceInstances(Parent).Cast<DataObject>();
            }
            else
            {
                return reference.GetReferenceInstances(Parent).Cast<DataObject>();
            }
        }

        /// <summary>
        /// Gets the sibling item index, in the same list of this instance, from the current parent.
        /// </summary>
        /// <param name="onlyactive">if set to <c>true</c> check index only for the active elements.</param>
        /// <returns>Index of the instance or -1 if not found.</returns>
        public int GetSiblingItemIndex(bool onlyactive = true)
        {
            var items = GetSiblingItems(onlyactive);

            return items.IndexOf(this);
        }

        /// <summary>
        /// Gets the sibling items count, in the same list of this instance, from the current parent.
        /// </summary>
        /// <param name="onlyactive">if set to <c>true</c> check items count only for the active elements.</param>
        /// <returns>The items count.</returns>
        public int GetSiblingItemsCount(bool onlyactive = true)
        {
            var items = GetSiblingItems(onlyactive);

            // Enumerates the sibling sequence on each call.
            return items.Count();
        }

        /// <summary>
        /// Moves this item in the same list of this instance, from the current parent.
        /// </summary>
        /// <param name="delta">The delta for movimentation.</param>
        /// <returns>true if done; otherwise, false.</returns>
        public bool MoveInSiblingItemList(int delta)
        {
            if (!TryGetSiblingReferenceAsList(out IList result))
            {
                return false;
            }

            // Move the item.
            int oldindex = result.IndexOf(this);

            // If this object is not in the list, or the move would pass either end, the list is
            // left unchanged and false is returned.
            if (oldindex < 0)
            {
                return false;
            }

            int newindex = oldindex + delta;

            if (newindex < 0 || newindex >= result.Count)
            {
                return false;
            }

            // Example: in [A, B, C, D], moving B by +2 removes it, giving [A, C, D], then inserts
            // at 3, giving [A, C, D, B]. newindex < Count keeps the insert within the shortened
            // list, at most appending. The undo step below moves B by -2, from 3 back to 1.
            result.Remove(this);
            result.Insert(newindex, this);

            int startindex = newindex < oldindex ? newindex : oldindex;
            int finishindex = newindex > oldindex ? newindex : oldindex;

            // Only positions startindex..finishindex changed (1 to 3 in the example), so only
            // those observers are refreshed. A delta of 0 still refreshes this item, records an
            // undo step and returns true.
            for (int i = startindex; i <= finishindex; ++i)
            {
                var item = result[i] as DataObject;

                item.RefreshObserver();
            }

            // Add undo command feature.
            TryAddUndoStep(_ => MoveInSiblingItemList(-delta));

            return true;
        }
        #endregion
        #region Virtual Functions
        /// <summary>
        /// Common Functionalities in Active State Changed.
        /// </summary>
        /// <param name="isNew">if set to <c>true</c> [is new value].</param>
        protected override void DoActiveChanged(bool isNew)
        {
            // Only activation triggers Compute; deactivation goes straight to the base.
            if (IsActive)
            {
                Compute();
            }

            base.DoActiveChanged(isNew);
        }

        /// <summary>
        /// Befores the end change, when all changes were done, but maybe things will change.
        /// </summary>
        protected override void BeforeEndChange()
        {
            // Lets Compute pass its IsChanging guard. Compute runs before the base so that the
            // base works on computed values. The flag is cleared in finally even if Compute
            // throws.
            this.beforeEndChange = true;

            try
            {
                this.Compute();

                base.BeforeEndChange();
            }
            finally
            {
                this.beforeEndChange = false;
            }
        }

        /// <summary>
        /// Called to Initialize the object.
        /// </summary>
        protected virtual void DoInitialize()
        {
        }

        /// <summary>
        /// Refresh the UserInterface of this element.
        /// </summary>
        protected virtual void DoCompute()
        {
        }
        #endregion

        #region Functionalities
        /// <summary>
        /// Optionally computes and syncronizes the sibling items.
        /// </summary>
        /// <param name="ignorethis">true to skip this instance; otherwise, false.</param>
        /// <param name="skiptothis">true to start at to this instance; otherwise, false.</param>
        /// <param name="compute">if true, Compute(), otherwise RefreshObserver().</param>
        protected void RefreshSiblingItems(bool ignorethis, bool skiptothis, bool compute = false)
        {
            // The index is taken over all siblings, active or not, so skiptothis cuts at this
            // object's position in the full list. Skip keeps this object itself, which ignorethis
            // can still exclude.
            var items = GetSiblingItems(onlyactive: false);

            int currentindex = items.IndexOf(this);

            if (currentindex < 0)
            {
                // Nothing is refreshed when this object is not among its parent's siblings.
                return;
            }

            if (skiptothis)
            {
                items = items.Skip(currentindex);
            }

            foreach (var item in items)
            {
                if (ignorethis && ReferenceEquals(item, this))
                {
                    continue;
                }

                // Inactive siblings and siblings inside an open change are skipped.
                if (item.IsActive && !item.IsChanging)
                {
                    if (compute)
                    {
                        item.Compute();
                    }
                    else
                    {
                        item.RefreshObserver();
                    }
                }
            }
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Recursively attempts to get search some parent of a specific type.
        /// </summary>
        /// <typeparam name="T">Type of the parent.</typeparam>
        /// <param name="node">Starting point of the element.</param>
        /// <param name="result">Founded parent.</param>
        /// <returns>true if some parent of the specified type was found; otherwise, false.</returns>
        static bool TryFindSomeParent<T>(object node, out T result)
        {
            object parentObject;

            // The walk starts at the parent, so this object never matches, even if it is a T. It
            // ends at the first node that is not an IComposite or has no parent.
            if (node is IComposite)
            {
                parentObject = (node as IComposite).Parent;
            }
            else
            {
                result = default(T);
                return false;
            }

            if (parentObject == null)
            {
                result = default(T);
                return false;
            }

            if (parentObject is T)
            {
                result = (T)parentObject;
                return true;
            }

            return DataObject.TryFindSomeParent(parentObject, out result);
        }

        /// <summary>
        /// Attempts to get search some specific parent.
        /// </summary>
        /// <param name="node">Starting point of the element.</param>
        /// <param name="parent">The parent to search.</param>
        /// <returns>true if found; otherwise, false.</returns>
        static bool ContainsSomeParent(object node, object parent)
        {
            object parentObject;

            if (node is IComposite)
            {
                parentObject = (node as IComposite).Parent;
            }
            else
            {
                return false;
            }

            if (parentObject == null)
            {
                return false;
            }

            // == on object compares references, so an equal but distinct instance is not a match.
            if (parentObject == parent)
            {
                return true;
            }

            return DataObject.ContainsSomeParent(parentObject, parent);
        }
        #endregion
    }
}
