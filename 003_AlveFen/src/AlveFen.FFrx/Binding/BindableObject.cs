/*
 * Raises PropertyChanged on every notification, but raises Changed only once per outermost change
 * bracket. Inside nested BeginChange/EndChange calls, notifications just mark the object as
 * changed, and the final EndChange fires Changed.
 */
using System;
using System.ComponentModel;
using AlveFen.FFrx.Common;

namespace AlveFen.FFrx.Binding
{
    /// <summary>
    /// Objekt mit Property-Benachrichtigung; Änderungen zwischen BeginChange und EndChange melden Changed einmal am Ende
    /// </summary>
    public abstract class BindableObject : INotifyPropertyChanged, IChangeControl
    {
        /// <summary>
        /// Nesting depth of open BeginChange calls; Changed is held back while it is above zero.
        /// </summary>
        private int changeCount;
        private bool changed;

        public event PropertyChangedEventHandler PropertyChanged;

        public event Action<object> Changed;

        public bool IsChanging { get { return changeCount > 0; } }

        public void BeginChange(MetaUsage usage = MetaUsage.Internal)
        {
            changeCount++;
        }

        public void EndChange()
        {
            // An EndChange without a matching BeginChange is ignored while the count is zero;
            // Changed fires only if a notification arrived during the bracket.
            if (changeCount > 0 && --changeCount == 0 && changed)
            {
                changed = false;
                Changed?.Invoke(this);
            }
        }

        protected void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            changed = true;
            // Outside a bracket the flag set just above is cleared at once and Changed fires
            // immediately.
            if (!IsChanging)
            {
                changed = false;
                Changed?.Invoke(this);
            }
        }
    }
}
