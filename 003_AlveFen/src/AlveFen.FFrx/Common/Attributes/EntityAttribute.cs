/*
 * Marks a class or interface as an entity. Both constructors only forward name and usage, and the
 * second one uses an empty name.
 */
using System;

namespace AlveFen.FFrx.Common.Attributes
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface, Inherited = true, AllowMultiple = false)]
    public class EntityAttribute : MetaAttribute
    {
        public EntityAttribute(string name = "", MetaUsage usage = MetaUsage.All)
            : base(name, usage)
        {
        }

        public EntityAttribute(MetaUsage usage)
            : base("", usage)
        {
        }
    }
}
