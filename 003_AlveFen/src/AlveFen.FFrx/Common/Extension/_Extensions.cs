/*
 * Treats any object as active unless it implements IActiveControl and reports itself inactive.
 */
using System;

namespace AlveFen.FFrx.Common.Extension
{
    internal static class _Extensions
    {
        public static bool IsActive(this Object source)
        {
            var activeControl = source as IActiveControl;
            return (activeControl != null) ? activeControl.IsActive : true;
        }
    }
}
