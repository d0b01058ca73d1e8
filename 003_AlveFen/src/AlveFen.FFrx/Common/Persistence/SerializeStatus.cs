/*
 * Pending persistence state of an object; None is zero and so the default.
 */
namespace AlveFen.FFrx.Common.Persistence
{
    public enum SerializeStatus
    {
        None = 0,
        Insert = 1,
        Update = 2,
        Merge = 3,
        Delete = 4,
    }
}
