/*
 * Link between a column of a master table and a column of a detail table.
 */
namespace AlveFen.FFrx.Persistence.Db
{
	public interface IDbSchemaReference : IDbSchemaObject
	{
		IDbSchemaTable MasterTable { get; }
		IDbSchemaColumn MasterColumn { get; }

		IDbSchemaTable DetailTable { get; }
		IDbSchemaColumn DetailColumn { get; }
	}
}
