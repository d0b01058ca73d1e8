/*
 * Receives properties parsed from binding markup, supplies child targets for nested markup, and
 * names positional arguments by index.
 */
using AlveFen.Xpressr.Expressions;

namespace AlveFen.FFrx.Binding
{
    internal interface IBindingExpressionTarget
    {
        void AssignProperty(string key, IExpression expression);

        IBindingExpressionTarget CreateChildTarget(string name);

        bool GetDefaultProperty(int index, out string name);
    }
}
