/*
 * Marks a field or property as a column. The shorter constructors fill the parameters they leave
 * out with the full constructor's defaults: empty name, size and precision 0, not in key, not
 * unique, nullable.
 */
using System;

namespace AlveFen.FFrx.Common.Attributes
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
    public class ColumnAttribute : BaseColumnAttribute
    {
        public enum Options
        {
            None,
            Property
        }

        public ColumnAttribute(string name = "", XtDataType dataType = XtDataType.Unknown, int size = 0, byte precision = 0, bool inKey = false,
            bool unique = false, bool nullable = true, MetaUsage usage = MetaUsage.All)
            : base(name, dataType, size, precision, inKey, unique, nullable, usage)
        {
        }

        public ColumnAttribute(XtDataType dataType, MetaUsage usage)
            : this("", dataType, 0, 0, false, false, true, usage)
        {
        }

        public ColumnAttribute(XtDataType dataType, int size, MetaUsage usage)
            : this("", dataType, size, 0, false, false, true, usage)
        {
        }

        public ColumnAttribute(Options option)
            : this()
        {
            // this() leaves every column setting at its default, so an attribute built from
            // Options differs from a default one only by Option, unless named arguments set more.
            Option = option;
        }

        public Options Option { get; private set; }

        public bool IsReadOnly { get; set; }
    }
}
