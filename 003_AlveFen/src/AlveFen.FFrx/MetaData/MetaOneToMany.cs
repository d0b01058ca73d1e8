/*
 * Describes a one-to-many reference member and keeps the attribute resolved by the base
 * construction as a typed OneToManyAttribute.
 */
using System;
using System.Linq;
using System.Reflection;
using AlveFen.FFrx.Common.Attributes;
using AlveFen.FFrx.Common;

namespace AlveFen.FFrx.MetaData
{
    [Entity("", MetaUsage.All)]
    [DiscriminatorValue("OneToMany", MetaUsage.All)]
    public class MetaOneToMany: MetaReferenceSet
    {
        [OneToOne("Attribute", false)]
        protected readonly OneToManyAttribute oneToManyAttribute;

        internal MetaOneToMany(MetaEntity entity, MemberInfo memberInfo, MetaComponent component) : base
        (
            typeof(OneToManyAttribute),
            entity,
            memberInfo,
            component
        )
        {
            // The cast relies on the base construction having resolved metaAttribute from
            // typeof(OneToManyAttribute).
            oneToManyAttribute = (OneToManyAttribute)metaAttribute;
        }
    }
}
