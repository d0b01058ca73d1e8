/*
 * Marks a field or property as a component. Both constructors give MetaAttribute an empty name and
 * take only Prefix and usage, so Suffix can be set only as a named argument.
 */
using System;

namespace AlveFen.FFrx.Common.Attributes
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
    public class ComponentAttribute : MetaAttribute
    {
        public ComponentAttribute(string prefix = "", MetaUsage usage = MetaUsage.All)
            : base("", usage)
        {
            Prefix = prefix;
        }

        public ComponentAttribute(MetaUsage usage)
            : this("", usage)
        {
        }

        public string Prefix { get; set; }

        public string Suffix { get; set; }
    }
}
