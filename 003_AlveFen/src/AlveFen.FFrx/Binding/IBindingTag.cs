/*
 * A binding tag, created by name, that updates a binding destination.
 */
namespace AlveFen.FFrx.Binding
{
    public interface IBindingTag
    {
        void Update(BindingDestination destination);
    }
}
