/*
 * A database schema, seen as its tables and the references between them.
 */
using System.Collections.Generic;

namespace AlveFen.FFrx.Persistence.Db
{
    public interface IDbSchema
    {
        IEnumerable<IDbSchemaTable> Tables { get; }
        IEnumerable<IDbSchemaReference> References { get; }
    }
}
