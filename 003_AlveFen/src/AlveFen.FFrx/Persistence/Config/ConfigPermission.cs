/*
 * Whether a configuration is opened read-only or for reading and writing.
 */
namespace AlveFen.FFrx.Persistence.Config
{
    public enum ConfigPermission
    {
        Read,
        ReadWrite
    }
}
