using System;
using AlveFen.FFrx.Common;
using AlveFen.FFrx.Common.Attributes;
using AlveFen.FFrx.Common.Persistence;

namespace AlveFen.Common.Objects
{
    /// <summary>
    /// Componente para histórico. Registra informações de data de criação e modificação do objeto.
    /// </summary>
    public class HistoryComponent : IDbBeforeSerialize, IXmlBeforeSerialize
    {
        #region Serialization
        /// <summary>
        /// Called prior the insertion of the element information in the database.
        /// Only the root elements of a serialized object receives this call.
        /// </summary>
        /// <param name="serializeStatus">Current serializing action.</param>
        void IDbBeforeSerialize.DbBeforeSerialize(SerializeStatus serializeStatus)
        {
            // Database and XML serialization both go through one method, so both stamp the same
            // fields the same way.
            this.BeforeSerialize(serializeStatus);
        }

        /// <summary>
        /// Called when the serialization process has not yet begin.
        /// </summary>
        /// <param name="serializeStatus">The serialization status.</param>
        void IXmlBeforeSerialize.XmlBeforeSerialize(SerializeStatus serializeStatus)
        {
            this.BeforeSerialize(serializeStatus);
        }
        #endregion

        #region Properties
        /// <summary>
        /// Atribui ou recupera data de criação do registro.
        /// </summary>
        /// <value>The created.</value>
        [Column("", XtDataType.DateTime, 0, 0, false, false, true, MetaUsage.Xml | MetaUsage.Internal), XmlAttribute]
        public DateTime Created { get; protected set; }

        /// <summary>
        /// Atribui ou recupera usuário de criação do registro.
        /// </summary>
        /// <value>The created user.</value>
        [Column("", XtDataType.String, 50, 0, false, false, true, MetaUsage.Xml | MetaUsage.Internal), XmlAttribute]
        public string CreatedUser { get; protected set; }

        /// <summary>
        /// Atribui ou recupera data de modificação do registro.
        /// </summary>
        /// <value>The modified.</value>
        [Column("", XtDataType.DateTime, 0, 0, false, false, true, MetaUsage.Xml | MetaUsage.Internal), XmlAttribute]
        public DateTime Modified { get; protected set; }

        /// <summary>
        /// Atribui ou recupera usuário de modificação do registro.
        /// </summary>
        /// <value>The modified user.</value>
        [Column("", XtDataType.String, 50, 0, false, false, true, MetaUsage.Xml | MetaUsage.Internal), XmlAttribute]
        public string ModifiedUser { get; protected set; }
        #endregion

        #region Methods
        /// <summary>
        /// Chamado previamente à serialização.
        /// </summary>
        /// <param name="serializeStatus">The serialize status.</param>
        void BeforeSerialize(SerializeStatus serializeStatus)
        {
            // Only Insert and Update stamp. Any other status leaves all four values unchanged.
            switch (serializeStatus)
            {
                case SerializeStatus.Insert:

                    // Local time from DateTime.Now, not UTC. An insert fills only the creation
                    // pair; Modified and ModifiedUser are not set here, so on a new instance
                    // Modified stays DateTime.MinValue until an update.
                    this.Created = DateTime.Now;
                    this.CreatedUser = "Unknown";
                    break;

                case SerializeStatus.Update:
                    
                    // An update overwrites only the modification pair; Created and CreatedUser are
                    // not touched here.
                    this.Modified = DateTime.Now;
                    this.ModifiedUser = "Unknown";
                    break;
            }
        }
        #endregion
    }
}
