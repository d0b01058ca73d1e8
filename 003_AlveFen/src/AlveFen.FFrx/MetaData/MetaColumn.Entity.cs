/*
 * Registers column metadata as a persisted entity with discriminator "Column", linked one-to-one
 * to its column attribute.
 */
using System;

using AlveFen.FFrx.Common.Attributes;

namespace AlveFen.FFrx.MetaData
{
    [Entity]
    [DiscriminatorValue("Column")]
    public partial class MetaColumn
    {
        [OneToOne("Attribute")]
        protected ColumnAttribute columnAttribute;
    }
}
