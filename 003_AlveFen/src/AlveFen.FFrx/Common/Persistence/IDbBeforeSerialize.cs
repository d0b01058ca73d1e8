/*
 * Hook taking the serialize status, for work before database serialization.
 */
namespace AlveFen.FFrx.Common.Persistence
{
    public interface IDbBeforeSerialize
    {
        void DbBeforeSerialize(SerializeStatus serializeStatus);
    }
}
