/*
 * Declares the discriminator column of a class or interface, created not in the key, not unique
 * and not nullable, with size and precision 0. The name-taking constructor fixes usage to All; the
 * other takes usage as an argument.
 */
using System;

namespace AlveFen.FFrx.Common.Attributes
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface, Inherited = true, AllowMultiple = false)]
    public class DiscriminatorColumnAttribute : BaseColumnAttribute
    {
        public DiscriminatorColumnAttribute(string name, XtDataType dataType = XtDataType.Unknown)
            : base(name, dataType, 0, 0, false, false, false, MetaUsage.All)
        {
        }

        // unnamed, the discriminator column is called "Type", as the named ones are
        public DiscriminatorColumnAttribute(XtDataType dataType, MetaUsage usage)
            : base("Type", dataType, 0, 0, false, false, false, usage)
        {
        }
    }
}
