/*
 * Tracks the visible progresses that are running, in start order, and points the dialog at the
 * newest one. Begin and End change the list under a lock and then pass the change to the UI
 * dispatcher. Start fires when the first progress arrives, and Stop fires when the last one
 * leaves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AlveFen.Common.Mvc;
using AlveFen.FFrx.Threading;

namespace AlveFen.Common.App
{
    /// <summary>
    /// The progress dialog's view model: its observable is the innermost running visible progress;
    /// Start and Stop (on the UI dispatcher) show and hide the dialog.
    /// </summary>
    public class ProgressViewModel : RichViewModel
    {
        private static ProgressViewModel instance;
        private readonly List<Progress> running = new List<Progress>();

        private ProgressViewModel()
            : base("Progress")
        {
            OnCreate();
        }

        public event Action Start;

        public event Action Stop;

        public static ProgressViewModel GetInstance()
        {
            return instance ?? (instance = new ProgressViewModel());
        }

        internal void Begin(Progress progress)
        {
            // Invisible progresses never enter the list, so End later finds nothing to remove for
            // them.
            if (!progress.IsVisible)
                return;
            int count;
            lock (running)
            {
                running.Add(progress);
                count = running.Count;
            }
            UIDispatcher.GetInstance().Invoke(() =>
            {
                Observable = progress;
                UpdateFields();
                if (count == 1)
                    Start?.Invoke();
            }, true);
        }

        internal void End(Progress progress)
        {
            Progress last;
            int count;
            lock (running)
            {
                // A progress that was never added, or that is stopped twice, leaves the dialog
                // untouched.
                if (!running.Remove(progress))
                    return;
                // For example, with A and then B running, ending B shows A again, while ending A
                // keeps showing B.
                last = running.LastOrDefault();
                count = running.Count;
            }
            UIDispatcher.GetInstance().Invoke(() =>
            {
                Observable = last;
                UpdateFields();
                if (count == 0)
                    Stop?.Invoke();
            }, true);
        }
    }
}
