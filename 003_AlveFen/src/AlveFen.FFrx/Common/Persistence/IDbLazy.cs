/*
 * Accepts a callback to register for lazy database loading.
 */
using System;

namespace AlveFen.FFrx.Common.Persistence
{
    public interface IDbLazy
    {
        void RegisterDbLazy(Action callback);
    }
}
