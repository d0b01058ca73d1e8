/*
 * Brackets changes with BeginChange and EndChange, with usage defaulting to Internal, and signals
 * Changed.
 */
using System;

namespace AlveFen.FFrx.Common
{
    public interface IChangeControl
    {
        event Action<object> Changed;

        void BeginChange(MetaUsage usage = MetaUsage.Internal);

        void EndChange();
    }
}
