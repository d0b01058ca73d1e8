/*
 * Base of model objects that sit in a parent chain leading to an MvcContext, which supplies the
 * MetaSession, the undo manager and the observers. BeginChange and EndChange bracket changes with
 * a nesting count: the first Begin may record an undo step, and the last End raises Changed,
 * refreshes the observers and clears the accumulated ChangeUsage. Insert, Delete and UnDelete set
 * SerializeStatus, register the opposite action as their undo step and switch IsActive.
 */
using System;
using System.Collections.Generic;
using AlveFen.FFrx.Common.Persistence;
using AlveFen.FFrx.MetaData;
using AlveFen.FFrx.Mvc;

namespace AlveFen.FFrx.Common.Objects
{
    /// <summary>
    /// Basis der Modell-Objekte: Parent im Objekt-Baum, Aktiv-Zustand (Insert/Delete), geklammerte Änderungen
    /// mit Undo-Schritten, Serialisierungs-Status und Benachrichtigung der Observer des MvcContext
    /// </summary>
    public abstract class RichObservableObject : IComposite, IActiveControl, IChangeControl, ISerializeStatusControl, ISerializeChangeLog
    {
        /// <summary>
        /// Values are stored per column name through ISerializeChangeLog; a repeated name
        /// overwrites the earlier value.
        /// </summary>
        private readonly Dictionary<string, object> changeLog = new Dictionary<string, object>();
        private int changeCount;

        public event Action<object, bool> ActiveChanged;

        public event Action<object> Changed;

        public object Parent { get; set; }

        /// <summary>
        /// Der nächste MvcContext in der Kette der Parents (z.B. der Projekt-Kontext)
        /// </summary>
        public MvcContext MvcContext
        {
            get
            {
                // Follows Parent links only while each parent is an IComposite. A parent that is
                // neither an MvcContext nor an IComposite ends the search with null.
                for (var parent = Parent; parent != null; parent = (parent as IComposite)?.Parent)
                    if (parent is MvcContext context)
                        return context;
                return null;
            }
        }

        public MetaSession MetaSession { get { return MvcContext?.MetaSession; } }

        public bool IsActive { get; private set; } = true;

        public bool IsChanging { get { return changeCount > 0; } }

        public MetaUsage ChangeUsage { get; private set; }

        public SerializeStatus SerializeStatus { get; private set; }

        public bool ContainsChangeUsage(MetaUsage usage)
        {
            return (ChangeUsage & usage) != 0;
        }

        public void BeginChange(MetaUsage usage = MetaUsage.Internal)
        {
            ChangeUsage |= usage;
            // An undo step is registered only when the outermost BeginChange asks for Undo; an
            // inner Begin with Undo only adds to ChangeUsage. The callback passes
            // step.RestoreValues to Change with MetaUsage.Undo.
            if (changeCount++ == 0)
            {
                if ((usage & MetaUsage.Undo) != 0)
                    TryAddUndoStep(step => this.Change(step.RestoreValues, MetaUsage.Undo));
                AfterBeginChange();
            }
        }

        public void EndChange()
        {
            // BeforeEndChange runs for the outermost End only, while IsChanging is still true, so
            // overrides still see the change in progress.
            if (changeCount == 1)
                BeforeEndChange();
            if (--changeCount > 0)
                return;
            try
            {
                Changed?.Invoke(this);
                RefreshObserver();
            }
            finally
            {
                // Reset in finally so that a throwing Changed handler or observer cannot leave
                // usage flags behind for the next change.
                ChangeUsage = MetaUsage.None;
            }
        }

        public bool TryAddUndoStep(UndoCallback callback)
        {
            var undoManager = MvcContext?.UndoManager;
            if (undoManager == null)
                return false;
            undoManager.AddUndoStep(this, callback);
            return true;
        }

        public virtual void RefreshObserver(object details = null)
        {
            if (IsActive)
                MvcContext?.UpdateObservers(this, MvcObservableStatus.Refresh, details);
        }

        public virtual void Insert()
        {
            SerializeStatus = SerializeStatus.Insert;
            // Undoing an insert deletes the object. isNew makes SetActive run its notification
            // even if the object was already active.
            TryAddUndoStep(_ => Delete());
            SetActive(true, true);
        }

        public void Delete()
        {
            this.Change(() =>
            {
                SerializeStatus = SerializeStatus.Delete;
                TryAddUndoStep(_ => UnDelete());
                SetActive(false, false);
            }, MetaUsage.Delete);
        }

        public void UnDelete()
        {
            this.Change(() =>
            {
                SerializeStatus = SerializeStatus.Update;
                TryAddUndoStep(_ => Delete());
                SetActive(true, false);
            }, MetaUsage.Undo);
        }

        public void Update()
        {
            // Only an object with no status is marked for update; an Insert, Delete or Merge
            // status is kept, so a later edit cannot turn a pending insert into an update.
            if (SerializeStatus == SerializeStatus.None)
                SerializeStatus = SerializeStatus.Update;
        }

        public void Merge()
        {
            SerializeStatus = SerializeStatus.Merge;
        }

        public void ClearSerializeStatus()
        {
            SerializeStatus = SerializeStatus.None;
        }

        void ISerializeChangeLog.SetChangeLogValue(string columnName, object value)
        {
            changeLog[columnName] = value;
        }

        bool ISerializeChangeLog.TryGetChangeLogValue(string columnName, out object value)
        {
            return changeLog.TryGetValue(columnName, out value);
        }

        /// <summary>
        /// Aufgerufen, nachdem sich IsActive geändert hat; meldet das Objekt und seine Composite-Kinder den Observern an oder ab
        /// </summary>
        protected virtual void DoActiveChanged(bool isNew)
        {
            ActiveChanged?.Invoke(this, IsActive);
            var context = MvcContext;
            // Observers are added or removed only when the context has a MetaSession, while
            // ActiveChanged handlers are told in every case.
            if (context?.MetaSession != null)
                context.ProvideObservers(this, IsActive ? MvcObservableStatus.Add : MvcObservableStatus.Remove, null);
        }

        protected virtual void AfterBeginChange()
        {
        }

        protected virtual void BeforeEndChange()
        {
        }

        private void SetActive(bool isActive, bool isNew)
        {
            // Nothing is raised when the state stays the same, except for a new object, which is
            // always announced.
            if (IsActive == isActive && !isNew)
                return;
            IsActive = isActive;
            DoActiveChanged(isNew);
        }
    }
}
