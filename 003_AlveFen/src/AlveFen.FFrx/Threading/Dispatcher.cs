/*
 * Runs queued actions on one owning task or thread, polled through Execute like a message loop.
 * Other threads queue work with Invoke or InvokeSilent, or wait for it with Synchronize. Each pass
 * on the owner drains both queues, runs the monitorings and steps CurrentExecutionTime between 10
 * and 50 ms. When passes stay empty, the Idle event is raised once the time is back at 50 ms, and
 * again every 2 seconds. StartTask creates an owner task that runs a pass every 20 ms; after
 * StartCurrentTask the calling thread must call Execute itself.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace AlveFen.FFrx.Threading
{
    public abstract class Dispatcher
	{
		private readonly ConcurrentQueue<Action> workQueue = new ConcurrentQueue<Action>();
		private readonly ConcurrentQueue<Action> silentWorkQueue = new ConcurrentQueue<Action>();
		private readonly List<Action> monitorings = new List<Action>();
		/// <summary>
		/// Starts set; WaitOne resets it and waits for the end of the next pass.
		/// </summary>
		private readonly ManualResetEventSlim waitHandle = new ManualResetEventSlim(true);
		private readonly TimeSpan minExecutionTime = TimeSpan.FromMilliseconds(10);
		private readonly TimeSpan maxExecutionTime = TimeSpan.FromMilliseconds(50);
		// idle handling
		private bool isBusy;
		/// <summary>
		/// Keeps the idle handler from being started again before it finishes.
		/// </summary>
		private bool isInvokingIdle;

		protected Dispatcher()
		{
			CurrentExecutionTime = maxExecutionTime;
			Monitor = new SpinMonitor();
		}

		public event EventHandler Idle;

		public static int CurrentTaskId
		{
			get
			{
				// thread ids negated: task ids and thread ids are separate counters
				return Task.CurrentId ?? -Thread.CurrentThread.ManagedThreadId;
			}
		}

		/// <summary>
		/// Null when stopped; Execute runs only on the task or thread whose id is stored here.
		/// </summary>
		public int? ExecutingTaskId { get; private set; }

		public SpinMonitor Monitor { get; private set; }
		public bool IsRunning { get; private set; }
		public bool IsPending
		{
			get
			{
				return this.workQueue.Count > 0
					|| this.isBusy;
			}
		}

		public TimeSpan CurrentExecutionTime { get; private set; }
		public int IdleCount { get; private set; }
		public DateTime IdleTime { get; private set; }

		public bool InvokeRequired
		{
			get
			{
				// False when stopped, so calls made then run inline.
				return this.IsRunning && this.ExecutingTaskId != CurrentTaskId;
			}
		}

		protected Dispatcher SyncDispatcher { get; set; }

		public static void Sleep(int milliseconds)
		{
			Thread.Sleep(milliseconds);
		}

		public void WaitOne()
		{
			this.waitHandle.Reset();
			this.waitHandle.Wait();
		}

		public void Execute(Action<Exception> onException = null)
		{
			if(IsRunning)
			{
				// Only the owner may run a pass; any other thread gets an exception.
				if(this.ExecutingTaskId != CurrentTaskId)
				{
					throw new InvalidOperationException(string.Format("Invalid Executing Thread in {0}", this.GetType().Name));
				}
				// try enter
				if(!this.Monitor.TryEnter())
				{
					// If the monitor is already held, this pass is skipped.
					return;
				}

				var handledCount = 0;
				try
				{
					this.isBusy = workQueue.Count > 0;
					Action work;
					// Actions queued while the queue drains run in the same pass.
					while(this.workQueue.TryDequeue(out work))
					{
						work();
						handledCount++;
					}
					while(this.silentWorkQueue.TryDequeue(out work))
					{
						work();
					}
					this.isBusy = false;

					// Monitorings run only in slow passes, at 50 ms.
					if(CurrentExecutionTime == maxExecutionTime)
					{
						foreach(var monitoring in this.monitorings)
						{
							monitoring();
						}
					}

					// Work done while an idle handler is queued or running does not count as
					// activity.
					if(handledCount > 0 && !this.isInvokingIdle)
					{
						IdleCount = 0;
						CurrentExecutionTime = minExecutionTime;
					}
					else
					{
						// slow down execution time on inactive
						if(CurrentExecutionTime < maxExecutionTime)
						{
							// Empty passes raise 10 ms back to 50 in four steps: 10, 20, 30, 40,
							// 50.
							this.CurrentExecutionTime += minExecutionTime;
						}
						// invoke idle
						else if(IdleCount == 0 && this.Idle != null)
						{
							// Idle waits until neither this dispatcher nor its SyncDispatcher has
							// work pending.
							if(!this.IsPending && (this.SyncDispatcher == null || !this.SyncDispatcher.IsPending))
							{
								this.InvokeIdle();
							}
						}
						// wake up background-worker
						else if(IdleCount > 0 && this.Idle != null)
						{
							var idling = DateTime.Now - IdleTime;
							// wait 2 seconds
							if(idling.Duration().TotalMilliseconds > 2000)
							{
								this.InvokeIdle();
							}
						}
					}
				}
				catch(Exception ex)
				{
					if(onException != null)
					{
						// The failed action is already dequeued; the rest stay queued for the next
						// pass.
						onException(ex);
					}
					else throw;
				}
				finally
				{
					this.Monitor.Exit();
					this.waitHandle.Set();
				}
			}
		}

		public void StartCurrentTask()
		{
			// Makes the calling thread the owner and runs one pass at once.
			this.ExecutingTaskId = CurrentTaskId;
			this.IsRunning = true;
			this.Execute();
		}

		public void Start(Task task)
		{
			// The id is set before the task starts, so passes run from inside it pass the owner
			// check.
			this.ExecutingTaskId = task.Id;
			this.IsRunning = true;
			if(task.Status != TaskStatus.Running)
				task.Start();
		}

		public void StartTask(Action<Exception> onException = null)
		{
			var task = new Task(() =>
			{
				this.StartCurrentTask();
				while(this.IsRunning)
				{
					this.Execute(onException);
					Sleep(20);
				}
			}, TaskCreationOptions.LongRunning);

			task.Start();
			// Blocks the caller until some pass of the new task has finished.
			WaitOne();
		}

		public void Stop()
		{
			this.IsRunning = false;
			this.ExecutingTaskId = null;

			// Pending Invoke work is dropped; the silent queue is kept.
			while(!workQueue.IsEmpty)
			{
				Action work;
				workQueue.TryDequeue(out work);
			}

			this.monitorings.Clear();
		}

		public void AddMonitoring(Action action)
		{
			// Only allowed while running, since Stop clears the list.
			if(!this.IsRunning)
			{
				throw new InvalidOperationException("Dispatcher is not running.");
			}
			this.monitorings.Add(action);
		}

		public void RemoveMonitoring(Action action)
		{
			this.monitorings.Remove(action);
		}

		public void WakeUp()
		{
			if(!this.IsPending && IdleCount > 0)
			{
				// The empty action makes the next pass count as handled work, which resets
				// IdleCount and drops the time to 10 ms.
				Invoke(delegate { });
			}
		}

		public void Invoke(Action action, bool avoidQueuing = false)
		{
			if(!this.IsRunning)
			{
				throw new InvalidOperationException("Dispatcher is not running.");
			}

			// On the owner with avoidQueuing the action runs at once; otherwise it waits for the
			// next pass.
			if(avoidQueuing && !InvokeRequired)
			{
				action();
				if(!this.isInvokingIdle)
				{
					this.WakeUp();
				}
			}
			else
			{
				this.workQueue.Enqueue(action);
			}
		}

		public void InvokeSafe(Action action)
		{
			this.InvokeSafe(action, true);
		}

		public void InvokeSilent(Action action, bool avoidQueuing = false)
		{
			if(!this.IsRunning)
			{
				throw new InvalidOperationException("Dispatcher is not running.");
			}
			if(avoidQueuing && !InvokeRequired)
			{
				action();
			}
			else
			{
				this.silentWorkQueue.Enqueue(action);
			}
		}

		public void Synchronize(Action action)
		{
			// From another thread this blocks until a pass has run the action. An exception in it
			// goes to that pass's handler, but done is still set.
			if(this.InvokeRequired)
			{
				// a handle of its own: the shared one is set by any pass, perhaps before this action ran
				var done = new ManualResetEventSlim();
				Invoke(
					delegate { try { action(); } finally { done.Set(); } }
					);
				done.Wait();
			}
			else
			{
				action();
			}
		}

		public TResult Synchronize<TResult>(Func<TResult> action)
		{
			if(this.InvokeRequired)
			{
				// The owner writes the result; Wait orders that write before this thread reads it.
				var result = default(TResult);
				var done = new ManualResetEventSlim();
				Invoke(
					delegate { try { result = action(); } finally { done.Set(); } }
					);
				done.Wait();
				return result;
			}

			return action();
		}

		public void InvokeIdle()
		{
			if(this.isInvokingIdle)
				return;

			var idle = this.Idle;
			if(idle == null)
				return;

			IdleCount++;
			IdleTime = DateTime.Now;
			isInvokingIdle = true;

			// On the owner the handler runs inline; from another thread it waits in the silent
			// queue.
			this.InvokeSilent(() =>
			{
				try { idle(this, EventArgs.Empty); }
				finally { isInvokingIdle = false; }
			}
			, avoidQueuing: true
			);
		}

		/// <summary>
		/// Runs the action on the owner while holding SyncDispatcher's monitor, so it cannot
		/// overlap that dispatcher's pass. If the monitor is taken, the action is queued for a
		/// later pass.
		/// </summary>
		private void InvokeSafe(Action action, bool invokeRequired)
		{
			if(invokeRequired)
			{
				Invoke(
					delegate { InvokeSafe(action, false); }
					);
			}
			else
			{
				if(this.SyncDispatcher != null && !this.SyncDispatcher.Monitor.TryEnter())
				{
					Invoke(
						delegate { InvokeSafe(action, false); }
						);
					return;
				}
				try
				{
					action();
				}
				finally
				{
					if(this.SyncDispatcher != null)
						this.SyncDispatcher.Monitor.Exit();
				}
			}
		}
	}
}
