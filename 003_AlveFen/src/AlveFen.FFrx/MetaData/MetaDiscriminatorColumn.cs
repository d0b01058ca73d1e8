/*
 * Describes a column with no backing member that exposes the entity's discriminator value. It
 * reports itself readable but never writable, and it returns that one fixed value for any
 * instance.
 */
using System;
using AlveFen.FFrx.Common;
using AlveFen.FFrx.Common.Attributes;

namespace AlveFen.FFrx.MetaData
{
    public partial class MetaDiscriminatorColumn : MetaBaseColumn
    {
        private readonly object discriminatorValue;

        /// <summary>
        /// The member is passed as null because this column reads nothing from the object.
        /// </summary>
        internal MetaDiscriminatorColumn(MetaEntity entity, Type declaringType, MetaComponent component)
            : base(typeof(DiscriminatorColumnAttribute), entity, declaringType, null, component)
        {
            discriminatorColumnAttribute = (DiscriminatorColumnAttribute) metaAttribute;
            // When the entity has no DiscriminatorValueAttribute, discriminatorValue stays null
            // and GetValue returns null.
            var discriminatorValueAttribute = (DiscriminatorValueAttribute) Entity.FindAttribute(typeof(DiscriminatorValueAttribute));
            if (discriminatorValueAttribute != null)
                discriminatorValue = discriminatorValueAttribute.Value;
        }

        public override Type ValueType
        {
            // With no data type set, the column is typed as string.
            get { return discriminatorColumnAttribute.DataType == XtDataType.Unknown ? typeof(string) : discriminatorColumnAttribute.DataType.GetDefaultType(); }
        }

        internal override int SortOrder
        {
            // Ranks after key columns (1) and before ordinary columns (4 and up).
            get { return 2; }
        }

        public override bool CanRead(object instance, bool findInstance = true)
        {
            return true;
        }

        public override bool CanWrite(object instance, bool findInstance = true)
        {
            return false;
        }
        /// <summary>
        /// Ignores the instance and returns the same value for every object of the entity.
        /// </summary>
        public override object GetValue(object instance, bool findInstance = true, bool onlyActive = false)
        {
            return discriminatorValue;
        }
        public override bool SetValue(object instance, object value, bool findInstance = true)
        {
            return false;
        }
    }
}
