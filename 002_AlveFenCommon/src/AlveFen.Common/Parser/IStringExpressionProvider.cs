using AlveFen.Common.Objects;
using AlveFen.Common.Persistence.Db;
using System;

namespace AlveFen.Common.Parser {
    /// <summary>
    /// Interface IStringExpressionProvider
    /// </summary>
    public interface IStringExpressionProvider {
        /// <summary>
        /// Tries to get the value.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="value">The value.</param>
        /// <returns><c>true</c> if the value was found, <c>false</c> otherwise</returns>
        bool TryGetValue(String name, out Object value);

        /// <summary>
        /// Tries the get context.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="context">The context.</param>
        /// <returns><c>true</c> if the context was found, <c>false</c> otherwise</returns>
        bool TryGetSqlContext(string name, out ISqlProxyContext context);
    }
}
