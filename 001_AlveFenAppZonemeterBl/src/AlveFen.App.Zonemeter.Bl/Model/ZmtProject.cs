/*
 * The root of a project's data: its unit settings and its plots, plus the context it lives in,
 * reached through its parent.
 */
using System.Collections.Generic;

using AlveFen.FFrx.Common.Attributes;

using AlveFen.Common.Objects;

using AlveFen.App.Zonemeter.Controller;

namespace AlveFen.App.Zonemeter.Model
{
    [Entity]
    public class ZmtProject : DataObject
    {
        //  UnitSettings

        [Component]
        public ZmtUnitSettings UnitSettings { get; protected set; }

        //  Plots

        [OneToMany("", "", true)]
        public IEnumerable<ZmtPlot> Plots { get; protected set; }

        //  Services

        public ZmtProjectContext ProjectContext => this.Parent as ZmtProjectContext;
    }
}
