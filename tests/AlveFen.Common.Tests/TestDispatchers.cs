using System;
using System.Diagnostics;
using AlveFen.FFrx.Threading;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace AlveFen.Common.Tests
{
    /// <summary>
    /// Starts and pumps the dispatchers as the WPF start (RichApplication.OnStartup) does:
    /// the UI dispatcher on the calling thread, the work dispatcher on its own task.
    /// </summary>
    public static class TestDispatchers
    {
        public static void Start()
        {
            // The UI dispatcher runs on the calling thread; only PumpUntil executes its queue.
            UIDispatcher.GetInstance().StartCurrentTask();
            // Checked so that repeated starts create no second work task.
            if (!WorkDispatcher.GetInstance().IsRunning)
                WorkDispatcher.GetInstance().StartTask();
        }

        /// <summary>Pumps the UI dispatcher until the condition holds; false after five seconds.</summary>
        public static bool PumpUntil(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > 5000)
                    return false;
                UIDispatcher.GetInstance().Execute();
                // The 5 ms pause between rounds keeps the loop from spinning.
                Dispatcher.Sleep(5);
            }
            return true;
        }
    }
}
