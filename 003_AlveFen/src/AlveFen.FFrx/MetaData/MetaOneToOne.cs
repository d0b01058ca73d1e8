/*
 * Describes a one-to-one reference member. The base construction fails when the member carries no
 * OneToOneAttribute, and the constructor keeps that attribute typed.
 */
using System;
using System.Linq;
using System.Reflection;
using AlveFen.FFrx.Common.Attributes;
using AlveFen.FFrx.Common;
using System.Linq.Expressions;

namespace AlveFen.FFrx.MetaData
{
    [Entity("", MetaUsage.All)]
    [DiscriminatorValue("OneToOne", MetaUsage.All)]
    public class MetaOneToOne: MetaReferenceObject
    {
        [OneToOne("Attribute", false)]
        protected readonly OneToOneAttribute oneToOneAttribute;

        internal MetaOneToOne(MetaEntity entity, MemberInfo memberInfo, MetaComponent component) : base
        (
            typeof(OneToOneAttribute),
            entity,
            memberInfo,
            component
        )
        {
            // metaAttribute was found for typeof(OneToOneAttribute), so this cast cannot fail.
            oneToOneAttribute = (OneToOneAttribute)metaAttribute;
        }
    }
}
