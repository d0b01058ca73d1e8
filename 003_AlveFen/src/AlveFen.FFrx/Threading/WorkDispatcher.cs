/*
 * Lazily creates the shared instance and pairs it with the UIDispatcher singleton as its
 * SyncDispatcher.
 */
namespace AlveFen.FFrx.Threading
{
    public sealed class WorkDispatcher : Dispatcher
	{
		private static WorkDispatcher instance;

		public static WorkDispatcher GetInstance()
		{
			if(instance == null)
			{
				// It is assigned before the call below, so UIDispatcher's lookup back to this
				// class finds it rather than recursing.
				instance = new WorkDispatcher();
				instance.SyncDispatcher = UIDispatcher.GetInstance();
			}
			return instance;
		}
	}
}
