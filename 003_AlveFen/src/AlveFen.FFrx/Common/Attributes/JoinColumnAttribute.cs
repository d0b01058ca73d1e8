/*
 * Marks a field or property with join columns. Several may be stacked; each is created nullable
 * with an unknown data type, and a null reference column name becomes an empty string.
 */
using System;

namespace AlveFen.FFrx.Common.Attributes
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, Inherited = true, AllowMultiple = true)]
    public class JoinColumnAttribute : BaseColumnAttribute
    {
        public JoinColumnAttribute(string name = "", string referenceColumnName = "", MetaUsage usage = MetaUsage.All)
            : base(name, XtDataType.Unknown, 0, 0, false, false, true, usage)
        {
            ReferenceColumnName = referenceColumnName ?? "";
        }

        public string ReferenceColumnName { get; set; }
    }
}
