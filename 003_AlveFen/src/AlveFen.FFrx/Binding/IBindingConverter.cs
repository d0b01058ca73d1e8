/*
 * Converts a value for a binding destination and converts it back.
 */
namespace AlveFen.FFrx.Binding
{
    public interface IBindingConverter
    {
        object Convert(BindingDestination destination, object value);
        object ConvertBack(BindingDestination destination, object value);
    }
}
