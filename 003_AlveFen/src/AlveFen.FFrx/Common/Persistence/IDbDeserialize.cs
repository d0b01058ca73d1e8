/*
 * Lets an object fill itself from a database data record.
 */
using System.Data;

namespace AlveFen.FFrx.Common.Persistence
{
    public interface IDbDeserialize
    {
        void DbDeserialize(IDataRecord record);
    }
}
