/*
 * Extends Collection<T> so that each insert, remove, replace, move and clear made after
 * construction raises Count, Item[] and collection-changed notifications. Suppression works as a
 * nested counter: while it is above zero, changes are only flagged, and the outermost
 * EndSuppressNotifications turns any flagged changes into a single Reset. IsNotifying tells
 * whether a notification is in progress.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace AlveFen.FFrx.Common.Collections
{
    /// <summary>
    /// Collection, die Änderungen meldet; zwischen BeginSuppressNotifications und EndSuppressNotifications
    /// wird nichts gemeldet, am Ende einmal Reset
    /// </summary>
    public class ObservableCollection<T> : Collection<T>, INotifyCollectionChanged, INotifyPropertyChanged
    {
        private int suppressCount;
        private bool suppressedChanges;
        /// <summary>
        /// Counts nested OnCollectionChanged calls, so IsNotifying stays true while a handler
        /// changes the collection again.
        /// </summary>
        private int notifyCount;

        public ObservableCollection()
        {
        }

        public ObservableCollection(IEnumerable<T> items)
        {
            // Adds straight to Items and bypasses InsertItem, so building from a sequence raises
            // no events.
            foreach (var item in items)
                Items.Add(item);
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// True, solange die Änderung gemeldet wird (z.B. während eine View darauf reagiert)
        /// </summary>
        internal bool IsNotifying { get { return notifyCount > 0; } }

        public void BeginSuppressNotifications()
        {
            suppressCount++;
        }

        public void EndSuppressNotifications()
        {
            // An unmatched End at zero is ignored, and nothing is raised while outer suppressions
            // remain or when no change happened. For example, Begin, Begin, Add, End leaves the
            // count at 1 and raises nothing; the second End then raises one Reset.
            if (suppressCount == 0 || --suppressCount > 0 || !suppressedChanges)
                return;
            suppressedChanges = false;
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public void Move(int oldIndex, int newIndex)
        {
            // The same index is a no-op with no event. Otherwise the item is removed first, so
            // newIndex counts positions after the removal: moving index 0 to 2 in [a,b,c] gives
            // [b,c,a].
            if (oldIndex == newIndex)
                return;
            var item = Items[oldIndex];
            Items.RemoveAt(oldIndex);
            Items.Insert(newIndex, item);
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Move, item, newIndex, oldIndex));
        }

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, index));
        }

        protected override void RemoveItem(int index)
        {
            var item = Items[index];
            base.RemoveItem(index);
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item, index));
        }

        protected override void SetItem(int index, T item)
        {
            var oldItem = Items[index];
            base.SetItem(index, item);
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, item, oldItem, index));
        }

        protected override void ClearItems()
        {
            base.ClearItems();
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        protected virtual void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (suppressCount > 0)
            {
                suppressedChanges = true;
                return;
            }
            notifyCount++;
            try
            {
                // Move and Replace leave the count unchanged, so only Item[] is reported for them.
                if (e.Action != NotifyCollectionChangedAction.Move && e.Action != NotifyCollectionChangedAction.Replace)
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Count"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Item[]"));
                CollectionChanged?.Invoke(this, e);
            }
            finally
            {
                notifyCount--;
            }
        }
    }
}
