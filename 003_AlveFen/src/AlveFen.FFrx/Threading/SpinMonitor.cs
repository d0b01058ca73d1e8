/*
 * A lock kept in one int flag that compare-exchange switches between 0 and 1. Enter retries with
 * Dispatcher.Sleep(20) between attempts, TryEnter tries once, and Execute runs Exit even if the
 * delegate throws.
 */
using System;
using System.Threading;

namespace AlveFen.FFrx.Threading
{
    public sealed class SpinMonitor
	{
		private int entered = 0;

		public void Enter()
		{
			while(Interlocked.CompareExchange(ref this.entered, 1, 0) != 0)
				Dispatcher.Sleep(20);
		}

		public bool TryEnter()
		{
			return Interlocked.CompareExchange(ref this.entered, 1, 0) == 0;
		}

		public void Exit()
		{
			// Exit throws if the monitor is not held. No owner is recorded, so any thread can
			// release it.
			if(Interlocked.CompareExchange(ref this.entered, 0, 1) != 1)
				throw new InvalidOperationException("Invalid state on exit.");
		}

		public void Execute(Action action)
		{
			this.Enter();
			try
			{
				action();
			}
			finally
			{
				this.Exit();
			}
		}

		public TResult Execute<TResult>(Func<TResult> func)
		{
			this.Enter();
			try
			{
				return func();
			}
			finally
			{
				this.Exit();
			}
		}
	}
}
