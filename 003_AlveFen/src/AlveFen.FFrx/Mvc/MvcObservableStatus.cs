/*
 * Kinds of change reported to MVC observers.
 */
namespace AlveFen.FFrx.Mvc
{
    public enum MvcObservableStatus
    {
        Add,
        Refresh,
        Remove,
        Select,
        UnSelect
    }
}
