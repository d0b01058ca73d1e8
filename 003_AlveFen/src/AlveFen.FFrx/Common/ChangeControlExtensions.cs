/*
 * Wraps a change in a BeginChange/EndChange pair, so EndChange runs even when the action throws.
 */
using System;

namespace AlveFen.FFrx.Common
{
    public static class ChangeControlExtensions
    {
        public static void Change(this IChangeControl source, Action change = null, MetaUsage usage = MetaUsage.Internal)
        {
            source.BeginChange(usage);
            try
            {
                if (change != null)
                    change();
            }
            finally
            {
                // Runs even when change is null, so every BeginChange gets its matching EndChange.
                source.EndChange();
            }
        }
    }
}
