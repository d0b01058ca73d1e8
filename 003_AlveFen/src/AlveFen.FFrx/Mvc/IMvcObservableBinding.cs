/*
 * Two parallel interfaces with identical members. They let the observable side and the observer
 * side each track the MVC contexts they belong to, through adding, removing and enumerating them.
 */
using System.Collections.Generic;

namespace AlveFen.FFrx.Mvc
{
    public interface IMvcObservableBinding
    {
        IEnumerable<MvcContext> MvcContexts { get; }

        void AddMvcContext(MvcContext context);

        void RemoveMvcContext(MvcContext context);
    }
	
    public interface IMvcObserverBinding
    {
        IEnumerable<MvcContext> MvcContexts { get; }

        void AddMvcContext(MvcContext context);

        void RemoveMvcContext(MvcContext context);
    }
}
