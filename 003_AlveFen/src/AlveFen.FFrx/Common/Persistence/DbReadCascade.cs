/*
 * Flag set choosing how related data is read: eager, lazy or default.
 */
using System;

namespace AlveFen.FFrx.Common.Persistence
{
    [Flags]
    public enum DbReadCascade
    {
        None = 0,
        Eager = 1,
        Lazy = 2,
        Default = 4
    }
}
