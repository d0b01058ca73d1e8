/*
 * Accepts a value-access object, with a flag saying whether it can be written.
 */
namespace AlveFen.FFrx.Common
{
    public interface IValueAccessSetter
    {
        bool CanWriteValueAccess { get; }

        object ValueAccess { set; }
    }
}
