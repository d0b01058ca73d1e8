/*
 * Callback signature that takes an undo step.
 */
namespace AlveFen.FFrx.Mvc
{
    public delegate void UndoCallback(UndoStep undoStep);
}
