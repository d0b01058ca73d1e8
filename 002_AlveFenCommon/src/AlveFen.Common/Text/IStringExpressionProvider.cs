/*
 * Resolves names used in string expressions, through try-pattern lookups, to plain values or to
 * database connections paired with their SQL providers.
 */
using System.Data;
using AlveFen.FFrx.Persistence.Db;

namespace AlveFen.Common.Text
{
	public interface IStringExpressionProvider
	{
		bool TryGetDbConnection(string name, out IDbConnection dbConnection, out SqlProvider sqlProvider);

		bool TryGetValue(string name, out object value);
	}
}
