/*
 * Sets change-log values by column name and tries to get them back.
 */
namespace AlveFen.FFrx.Common.Persistence
{
    public interface ISerializeChangeLog
    {
        void SetChangeLogValue(string columnName, object value);
        bool TryGetChangeLogValue(string columnName, out object value);
    }
}
