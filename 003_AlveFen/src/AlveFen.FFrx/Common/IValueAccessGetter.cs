/*
 * Exposes a readable value-access object, with a flag saying whether it can be read.
 */
namespace AlveFen.FFrx.Common
{
    public interface IValueAccessGetter
    {
        bool CanReadValueAccess { get; }

        object ValueAccess { get; }
    }
}
