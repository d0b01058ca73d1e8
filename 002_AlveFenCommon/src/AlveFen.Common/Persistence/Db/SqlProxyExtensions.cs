/*
 * Fills a DataTable by running the command through a SqlProxyDataAdapter, which is disposed right
 * after the fill.
 */
using System.Data;

namespace AlveFen.Common.Persistence.Db
{
	public static class SqlProxyExtensions
	{
		public static void Fill(this IDbCommand command, DataTable dataTable)
		{
			using (var adapter = new SqlProxyDataAdapter() { SelectCommand = command })
			{
				adapter.Fill(dataTable);
			}
		}
	}
}
