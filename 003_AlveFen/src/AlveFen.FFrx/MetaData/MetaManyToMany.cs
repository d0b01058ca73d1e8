/*
 * Metadata for a many-to-many reference member, built by passing the ManyToManyAttribute type to
 * the MetaReferenceSet base and keeping the resulting attribute in typed form.
 */
namespace AlveFen.FFrx.MetaData
{
    using Common;
    using Common.Attributes;
    using System.Reflection;

    [Entity("", MetaUsage.All)]
    [DiscriminatorValue("ManyToMany", MetaUsage.All)]
    internal class MetaManyToMany : MetaReferenceSet
    {
        #region public fields

        [OneToOne("Attribute", false, MetaUsage.All)]
        protected readonly ManyToManyAttribute manyToManyAttribute;

        #endregion public fields

        #region constructors

        internal MetaManyToMany(MetaEntity entity, MemberInfo memberInfo, MetaComponent component)
            : base(typeof(ManyToManyAttribute), entity, memberInfo, component)
        {
            // metaAttribute is set by the base constructor from the type passed up, so the cast
            // holds by construction.
            manyToManyAttribute = (ManyToManyAttribute) metaAttribute;
        }

        #endregion constructors
    }
}
