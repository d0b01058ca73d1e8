/*
 * Bundles an alias, a database connection, a SQL provider and an optional string-expression
 * provider into one read-only context; the four-argument constructor reuses the three-argument
 * one, then adds the expression provider.
 */
using System.Data;
using AlveFen.Common.Parser;
using AlveFen.FFrx.Persistence.Db;

namespace AlveFen.Common.Persistence.Db
{
	public class SqlProxyContext : ISqlProxyContext
	{
		public SqlProxyContext(string alias, IDbConnection connection, SqlProvider sqlProvider)
		{
			Alias = alias;
			Connection = connection;
			SqlProvider = sqlProvider;
		}

		public SqlProxyContext(string alias, IDbConnection connection, SqlProvider sqlProvider, IStringExpressionProvider expressionProvider)
			: this(alias, connection, sqlProvider)
		{
			ExpressionProvider = expressionProvider;
		}

		#region ISqlProxyContext
		public string Alias { get; }
		public IDbConnection Connection { get; }
		public SqlProvider SqlProvider { get; }
		/// <summary>
		/// Stays null when the three-argument constructor is used, since only the constructors
		/// assign it.
		/// </summary>
		public IStringExpressionProvider ExpressionProvider { get; private set; }
		#endregion
	}
}
