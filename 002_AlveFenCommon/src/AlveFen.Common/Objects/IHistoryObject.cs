using System;

namespace AlveFen.Common.Objects {
    /// <summary>
    /// IHistoryObject
    /// </summary>
    public interface IHistoryObject {
        #region instance methods

        /// <summary>
        /// Gets the created.
        /// </summary>
        /// <value>The created.</value>
        DateTime Created { get; }

        /// <summary>
        /// Gets the created user.
        /// </summary>
        /// <value>The created user.</value>
        String CreatedUser { get; }

        /// <summary>
        /// Gets the modified.
        /// </summary>
        /// <value>The modified.</value>
        DateTime Modified { get; }

        /// <summary>
        /// Gets the modified user.
        /// </summary>
        /// <value>The modified user.</value>
        String ModifiedUser { get; }

        #endregion
    }
}
