/*
 * Declares the persisted state of component metadata: its attribute, the components nested
 * directly inside it, and its chain of enclosing components from the outermost inward.
 */
using System.Collections.Generic;

using AlveFen.FFrx.Common.Attributes;

namespace AlveFen.FFrx.MetaData
{
    [Entity]
    [DiscriminatorValue("Component")]
    public partial class MetaComponent
    {
        [Component]
        protected readonly ComponentAttribute componentAttribute;
        protected List<MetaComponent> Children = new List<MetaComponent>();
        protected List<MetaComponent> Path = new List<MetaComponent>();
    }
}
