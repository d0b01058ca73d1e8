/*
 * Gives an object a settable link to its parent.
 */
namespace AlveFen.FFrx.Common
{
    public interface IComposite
    {
        object Parent { get; set; }
    }
}
