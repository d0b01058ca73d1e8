/*
 * Builds column metadata from a reflected member, possibly nested in a component, and sets how the
 * column ranks when columns are sorted.
 */
using AlveFen.FFrx.Common;
using AlveFen.FFrx.Common.Attributes;

namespace AlveFen.FFrx.MetaData
{
    public partial class MetaColumn : MetaBaseColumn
    {
        internal MetaColumn(MetaEntity entity, System.Reflection.MemberInfo memberInfo, MetaComponent component)
            : base(typeof(ColumnAttribute), entity, memberInfo.DeclaringType, memberInfo, component)
        {
            columnAttribute = (ColumnAttribute) metaAttribute;
        }

        internal override int SortOrder
        {
            // Key columns rank 1, and other columns rank 4 plus nesting: a top-level column gets 4
            // and a column in a component of Depth 0 gets 5.
            get { return InKey ? 1 : 4 + (component == null ? 0 : component.Depth + 1); }
        }
    }
}
