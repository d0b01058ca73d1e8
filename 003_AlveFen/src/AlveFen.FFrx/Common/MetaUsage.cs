/*
 * Flags for what a change serves. All is the four low bits (0x0F), Persistent is Database|Xml
 * (0x0C), and Delete lies outside All.
 */
using System;

namespace AlveFen.FFrx.Common
{
    [Flags]
    public enum MetaUsage
    {
        None = 0,
        Internal = 0x01,
        Undo = 0x02,
        Database = 0x04,
        Xml = 0x08,
        All = 0x0F,
        Persistent = 0x0C,
        Delete = 0x10
    }
}
