/*
 * Describes one piece of running work. Start and Stop hand it to the shared progress view model,
 * which shows the work while it runs. Cancelling only sets a flag, and reading that flag is left
 * to the work itself.
 */
namespace AlveFen.Common.App
{
    /// <summary>
    /// A running piece of work shown by the progress dialog (<see cref="ProgressViewModel"/>).
    /// </summary>
    public class Progress
    {
        public Progress(string text, double count, bool isIndeterminate, bool canCancel, bool isVisible)
        {
            Text = text;
            Count = count;
            IsIndeterminate = isIndeterminate;
            CanCancel = canCancel;
            IsVisible = isVisible;
        }

        public string Text { get; private set; }

        public double Count { get; private set; }

        public bool IsIndeterminate { get; private set; }

        public bool CanCancel { get; private set; }

        public bool IsVisible { get; private set; }

        public bool IsCanceled { get; private set; }

        public void Start()
        {
            ProgressViewModel.GetInstance().Begin(this);
        }

        public void Stop()
        {
            ProgressViewModel.GetInstance().End(this);
        }

        public void Cancel()
        {
            // When CanCancel is false the call is ignored, and IsCanceled stays false.
            if (CanCancel)
                IsCanceled = true;
        }
    }
}
