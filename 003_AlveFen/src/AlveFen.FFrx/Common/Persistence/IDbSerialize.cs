/*
 * Lets an object write itself to the database, given its serialize status.
 */
namespace AlveFen.FFrx.Common.Persistence
{
    public interface IDbSerialize
    {
        void DbSerialize(SerializeStatus serializeStatus);
    }
}
