/*
 * Names the interaction states available while editing a plot, including polygon insertion.
 */
using AlveFen.App.Zonemeter.Model;

namespace AlveFen.App.Zonemeter.Controller
{
    public enum ZmtPlotMode
    {
        None,
        Move,
        InsertPolygon,
    }
}
