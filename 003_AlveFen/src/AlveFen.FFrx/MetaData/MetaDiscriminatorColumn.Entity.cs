/*
 * Registers discriminator-column metadata as a persisted entity, linked one-to-one to its
 * attribute.
 */
using System;
using AlveFen.FFrx.Common.Attributes;

namespace AlveFen.FFrx.MetaData
{
    [Entity]
    [DiscriminatorValue("DiscriminatorColumn")]
    public partial class MetaDiscriminatorColumn
    {
        [OneToOne("Attribute")]
        protected DiscriminatorColumnAttribute discriminatorColumnAttribute;
    }
}
