/*
 * Defines the reference attributes for fields and properties. ReferenceAttribute holds Composite
 * and IsReadOnly, with one branch for single-object references and one for sets, which adds
 * KeyColumn. The four concrete attributes differ only in which constructor parameters they expose;
 * everything else stays settable through named arguments.
 */
using System;

namespace AlveFen.FFrx.Common.Attributes
{
    /// <summary>
    /// Subclasses inherit this AttributeUsage, so every reference attribute targets fields and
    /// properties and may appear once per member.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
    public abstract class ReferenceAttribute : MetaAttribute
    {
        protected ReferenceAttribute(string name, bool composite, MetaUsage usage)
            : base(name, usage)
        {
            Composite = composite;
        }

        /// <summary>
        /// Die referenzierten Objekte gehören zum Objekt (Parent)
        /// </summary>
        public bool Composite { get; set; }

        public bool IsReadOnly { get; set; }
    }

    public abstract class ReferenceObjectAttribute : ReferenceAttribute
    {
        protected ReferenceObjectAttribute(string name, bool composite, MetaUsage usage)
            : base(name, composite, usage)
        {
        }
    }

    public abstract class ReferenceSetAttribute : ReferenceAttribute
    {
        protected ReferenceSetAttribute(string name, string keyColumn, bool composite, MetaUsage usage)
            : base(name, composite, usage)
        {
            // A null key column becomes an empty string, just as MetaAttribute does for names.
            KeyColumn = keyColumn ?? "";
        }

        public string KeyColumn { get; set; }
    }

    public class OneToOneAttribute : ReferenceObjectAttribute
    {
        public OneToOneAttribute(string name = "", bool composite = false, MetaUsage usage = MetaUsage.All)
            : base(name, composite, usage)
        {
        }

        public bool IsFireKeyEnabled { get; set; }
    }

    public class ManyToOneAttribute : ReferenceObjectAttribute
    {
        /// <summary>
        /// There is no name parameter, so a many-to-one reference always starts with an empty name.
        /// </summary>
        public ManyToOneAttribute(bool composite = false, MetaUsage usage = MetaUsage.All)
            : base("", composite, usage)
        {
        }
    }

    public class OneToManyAttribute : ReferenceSetAttribute
    {
        public OneToManyAttribute(string name = "", string keyColumn = "", bool composite = false, MetaUsage usage = MetaUsage.All)
            : base(name, keyColumn, composite, usage)
        {
        }

        /// <summary>
        /// Lets a composite one-to-many be declared by position without a name or key column; both
        /// are left empty.
        /// </summary>
        public OneToManyAttribute(bool composite, MetaUsage usage)
            : base("", "", composite, usage)
        {
        }

        public bool AutoManage { get; set; }
    }

    public class ManyToManyAttribute : ReferenceSetAttribute
    {
        public ManyToManyAttribute(string name = "", string keyColumn = "", bool composite = false, MetaUsage usage = MetaUsage.All)
            : base(name, keyColumn, composite, usage)
        {
        }
    }
}
