using System;

namespace AlveFen.FFrx.Common.Objects
{
    /// <summary>
    /// Basis für Objekte, die Ressourcen freigeben: Dispose() ruft Dispose(true) genau einmal
    /// </summary>
    public abstract class DisposableObject : IDisposable
    {
        public bool IsDisposingOrDisposed { get; private set; }

        public void Dispose()
        {
            if (IsDisposingOrDisposed)
                return;
            IsDisposingOrDisposed = true;
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool isDisposing)
        {
        }
    }
}
