/*
 * A config section whose ChangeTo reopens it under another scope and permission.
 */
namespace AlveFen.FFrx.Persistence.Config
{
    public interface IConfig : IConfigSection
    {
        IConfig ChangeTo(ConfigScope newScope, ConfigPermission newPermission);
    }
}
