/*
 * Which settings a configuration covers: global, per user, or all.
 */
namespace AlveFen.FFrx.Persistence.Config
{
	public enum ConfigScope
	{
		Global,
		User,
		All
	}
}
