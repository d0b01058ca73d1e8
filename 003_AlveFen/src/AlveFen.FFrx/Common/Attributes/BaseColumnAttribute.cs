/*
 * Holds the column settings used by the column, join-column and discriminator attributes. The
 * constructor passes name and usage to MetaAttribute and stores the rest in settable properties,
 * so named attribute arguments can still override them.
 */
namespace AlveFen.FFrx.Common.Attributes
{
    public abstract class BaseColumnAttribute : MetaAttribute
    {
        protected BaseColumnAttribute(string name, XtDataType dataType, int size, byte precision, bool inKey, bool unique, bool nullable, MetaUsage usage)
            : base(name, usage)
        {
            DataType = dataType;
            Size = size;
            Precision = precision;
            InKey = inKey;
            Unique = unique;
            Nullable = nullable;
        }

        public XtDataType DataType { get; set; }

        public int Size { get; set; }

        public byte Precision { get; set; }

        public bool InKey { get; set; }

        public bool Unique { get; set; }

        public bool Nullable { get; set; }
    }
}
