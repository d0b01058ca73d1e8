/*
 * Exposes an active flag and an event raised with a sender and a flag.
 */
using System;

namespace AlveFen.FFrx.Common
{
    public interface IActiveControl
    {
        event Action<object, bool> ActiveChanged;

        bool IsActive { get; }
    }
}
