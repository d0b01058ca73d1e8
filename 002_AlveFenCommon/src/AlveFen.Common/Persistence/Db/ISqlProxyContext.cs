using AlveFen.Common.Parser;
using AlveFen.FFrx.Persistence.Db;
using System;
using System.Data;

namespace AlveFen.Common.Persistence.Db {
    /// <summary>
    /// Interface ISqlProxyContext
    /// </summary>
    public interface ISqlProxyContext {
        /// <summary>
        /// Gets the alias.
        /// </summary>
        /// <value>The alias.</value>
        String Alias { get; }

        /// <summary>
        /// Gets the connection.
        /// </summary>
        /// <value>The connection.</value>
        IDbConnection Connection { get; }

        /// <summary>
        /// Gets the SQL provider.
        /// </summary>
        /// <value>The SQL provider.</value>
        SqlProvider SqlProvider { get; }

        /// <summary>
        /// Gets the expression provider.
        /// </summary>
        /// <value>The expression provider.</value>
        IStringExpressionProvider ExpressionProvider { get; }
    }
}
