/*
 * Handles a call made on a proxy, given the method and its arguments, and returns the result.
 */
using System.Reflection;

namespace AlveFen.FFrx.Proxy
{
    public interface IInvocationHandler
    {
        object Invoke(object proxy, MethodInfo method, params object[] arguments);
    }
}
