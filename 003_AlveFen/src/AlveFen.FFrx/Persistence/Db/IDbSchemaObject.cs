/*
 * Name and description shared by schema tables and references.
 */
namespace AlveFen.FFrx.Persistence.Db
{
	public interface IDbSchemaObject
	{
		string Name { get; }
		string Description { get; }
	}
}
