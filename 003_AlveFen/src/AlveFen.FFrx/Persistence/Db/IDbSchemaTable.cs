/*
 * Table within a schema, listing all its columns, its key columns, and the references that lead
 * from it and to it.
 */
using System.Collections.Generic;

namespace AlveFen.FFrx.Persistence.Db
{
	public interface IDbSchemaTable : IDbSchemaObject
	{
		IDbSchema Schema { get; }
		IEnumerable<IDbSchemaColumn> Columns { get; }
		IEnumerable<IDbSchemaColumn> KeyColumns { get; }

		IEnumerable<IDbSchemaReference> ReferencesFrom { get; }
		IEnumerable<IDbSchemaReference> ReferencesTo { get; }
	}
}
