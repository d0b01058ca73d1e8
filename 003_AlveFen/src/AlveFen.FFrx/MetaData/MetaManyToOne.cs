/*
 * Metadata for a many-to-one reference member, built on MetaReferenceObject with
 * ManyToOneAttribute; MetaJoinColumn accepts this kind when it reads its value through the
 * referenced object.
 */
using AlveFen.FFrx.Common;
using AlveFen.FFrx.Common.Attributes;
using System;
using System.Linq;
using System.Reflection;

namespace AlveFen.FFrx.MetaData
{
    [Entity("", MetaUsage.All)]
    [DiscriminatorValue("ManyToOne", MetaUsage.All)]
    public class MetaManyToOne : MetaReferenceObject
    {
        #region public fields

        [OneToOne("Attribute", false, MetaUsage.All)]
        protected readonly ManyToOneAttribute manyToOneAttribute;

        #endregion public fields

        #region constructors

        internal MetaManyToOne(MetaEntity entity, MemberInfo memberInfo, MetaComponent component)
            : base(typeof(ManyToOneAttribute), entity, memberInfo, component)
        {
            // The base constructor fills metaAttribute from the ManyToOneAttribute type passed up,
            // which is what this cast relies on.
            manyToOneAttribute = (ManyToOneAttribute)metaAttribute;
        }

        #endregion constructors
    }
}
