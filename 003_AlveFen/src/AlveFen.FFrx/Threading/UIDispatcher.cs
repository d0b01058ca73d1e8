/*
 * Lazily creates the shared instance and pairs it with the WorkDispatcher singleton as its
 * SyncDispatcher.
 */
namespace AlveFen.FFrx.Threading
{
    public sealed class UIDispatcher : Dispatcher
	{
		private static UIDispatcher instance;

		public static UIDispatcher GetInstance()
		{
			if(instance == null)
			{
				// It is assigned before the call below, so WorkDispatcher's lookup back to this
				// class finds it rather than recursing.
				instance = new UIDispatcher();
				instance.SyncDispatcher = WorkDispatcher.GetInstance();
			}
			return instance;
		}
	}
}
