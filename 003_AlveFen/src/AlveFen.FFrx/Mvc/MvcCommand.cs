/*
 * Defines an abstract command that a command set finds by category and key. Execute checks
 * CanExecute, then on the work dispatcher wraps DoBeforeExecute, DoExecute and DoAfterExecute in
 * one undo process, and afterwards asks the UI dispatcher to refresh every command of the same
 * set. Context, meta session and undo manager are all reached through CommandSet, so they are null
 * until the command belongs to a set that has a context. Subclasses supply DoExecute and may
 * override the other Do hooks and the state properties.
 */
using System;
using AlveFen.FFrx.Binding;
using AlveFen.FFrx.MetaData;
using AlveFen.FFrx.Threading;

namespace AlveFen.FFrx.Mvc
{
    /// <summary>
    /// Ein Befehl einer <see cref="MvcCommandSet"/>: gefunden über Category und Key, ausgeführt im WorkDispatcher als ein Undo-Prozess
    /// </summary>
    public abstract class MvcCommand : BindableObject
    {
        protected MvcCommand(string key, object targetObject = null)
        {
            Key = key;
            TargetObject = targetObject;
        }

        public string Key { get; private set; }

        public object TargetObject { get; set; }

        public MvcCommandSet CommandSet { get; set; }

        /// <summary>
        /// Null when CommandSet is unset or has no context; MetaSession and the default UndoManager
        /// are then null as well.
        /// </summary>
        public MvcContext MvcContext { get { return CommandSet?.Context; } }

        public MetaSession MetaSession { get { return MvcContext?.MetaSession; } }

        public virtual string Category { get { return GetType().Name; } }

        /// <summary>
        /// Computed on every read, so a binding only sees a new value after Refresh raises the
        /// notification.
        /// </summary>
        public bool IsEnabled { get { return CanExecute(); } }

        public virtual bool IsVisible { get { return true; } }

        public virtual bool IsChecked { get { return false; } }

        public virtual UndoManager UndoManager { get { return MvcContext?.UndoManager; } }

        public virtual Dispatcher WorkDispatcher { get { return Threading.WorkDispatcher.GetInstance(); } }

        public virtual bool CanExecute()
        {
            return DoCanExecute();
        }

        public virtual void Execute(bool checkCanExecute = true)
        {
            // Passing false skips DoCanExecute, for callers that have already checked it.
            if (checkCanExecute && !CanExecute())
                return;
            WorkDispatcher.Invoke(() =>
            {
                // Read once, so BeginProcess and EndProcess reach the same undo manager even if
                // the context changes during execution.
                var undoManager = UndoManager;
                undoManager?.BeginProcess();
                try
                {
                    DoBeforeExecute();
                    DoExecute();
                    DoAfterExecute();
                }
                finally
                {
                    // Closes the process even when a hook throws; the exception then propagates
                    // and the refresh below is skipped.
                    undoManager?.EndProcess();
                }
                // Running one command can change the enabled, visible or checked state of its
                // siblings, so the whole set is refreshed on the UI dispatcher.
                DispatchUI(() =>
                {
                    if (CommandSet != null)
                        foreach (var command in CommandSet)
                            command.Refresh();
                });
            }, true);
        }

        /// <summary>Tells the bound views to read IsEnabled, IsVisible and IsChecked anew.</summary>
        public void Refresh()
        {
            if (!NeedsRefresh())
                return;
            // The three notifications are grouped between BeginChange and EndChange, and EndChange
            // sits in finally so the grouping is closed even if a handler throws.
            BeginChange();
            try
            {
                NotifyPropertyChanged(nameof(IsEnabled));
                NotifyPropertyChanged(nameof(IsVisible));
                NotifyPropertyChanged(nameof(IsChecked));
            }
            finally
            {
                EndChange();
            }
        }

        public override string ToString()
        {
            // Category defaults to the type name, so a subclass SaveCommand with key "Save" gives
            // "SaveCommand.Save".
            return Category + "." + Key;
        }

        protected void DispatchUI(Action action)
        {
            UIDispatcher.GetInstance().Invoke(action, true);
        }

        protected virtual bool NeedsRefresh()
        {
            // Without a context, notifications are not raised.
            return MvcContext != null;
        }

        protected virtual bool DoCanExecute()
        {
            return true;
        }

        protected virtual void DoBeforeExecute()
        {
        }

        protected abstract void DoExecute();

        protected virtual void DoAfterExecute()
        {
        }
    }
}
