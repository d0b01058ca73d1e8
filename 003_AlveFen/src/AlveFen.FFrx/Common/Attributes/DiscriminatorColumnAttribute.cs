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

        public DiscriminatorColumnAttribute(XtDataType dataType, MetaUsage usage)
            : base("", dataType, 0, 0, false, false, false, usage)
        {
        }
    }
}
