using System;

namespace AlveFen.FFrx.Common.Persistence
{
    /// <summary>
    /// SaveOrDelete is Save | Delete (3). DirectUpdate and DirectDelete both equal 4, so a flag
    /// test for one also matches the other.
    /// </summary>
    [Flags]
    public enum DbSaveCascade
    {
        None = 0,
        Save = 1,
        Delete = 2,
        /// <summary>
        /// Save or Delete
        /// </summary>
        SaveOrDelete = 1 | 2,
        /// <summary>
        /// Update current without change serializestatus
        /// </summary>
        DirectUpdate = 4,
        /// <summary>
        /// Delete current without change serializestatus
        /// </summary>
        DirectDelete = 4,
        Default = 8
    }
}
