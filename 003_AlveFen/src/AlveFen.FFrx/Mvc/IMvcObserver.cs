/*
 * Notified with an observable, a change status and details; contravariant in the observable.
 */
namespace AlveFen.FFrx.Mvc
{
    public interface IMvcObserver<in TObservable>
    {
        void Update(TObservable observable, MvcObservableStatus status, object details);
    }
}
