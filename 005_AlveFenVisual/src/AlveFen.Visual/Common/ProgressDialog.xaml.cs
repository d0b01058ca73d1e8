/*
 * A single progress window that is shown and hidden by the shared progress view model's Start and
 * Stop events, which the private constructor binds to. InitPosition stores the owner's centre, and
 * OnStart centres the dialog on that point each time it appears.
 */
using AlveFen.Common.App;
using System.Windows;

namespace AlveFen.Wpf.Common {
    public partial class ProgressDialog : Window {
        private static ProgressDialog instance;
        /// <summary>
        /// The owner's centre in screen coordinates. It stays at (0,0) until InitPosition is first
        /// called.
        /// </summary>
        private static Point centroid;

        private ProgressDialog() {
            InitializeComponent();
            var viewModel = ProgressViewModel.GetInstance();
            DataContext = viewModel;
            viewModel.Start += OnStart;
            viewModel.Stop += OnStop;
        }

        public static void InitInstance() {
            if (instance != null) return;
            instance = new ProgressDialog();
        }

        public static void InitPosition(Window owner) {
            var bounds = owner.GetBounds();
            centroid.X = bounds.Left + bounds.Width / 2;
            centroid.Y = bounds.Top + bounds.Height / 2;
        }

        private void OnStart() {
            // Example: an owner centre of (500,400) and a 300x100 dialog give Left=350 and
            // Top=350.
            Left = centroid.X - Width / 2;
            Top = centroid.Y - Height / 2;
            Show();
        }

        private void OnStop() {
            Hide();
        }

        private void OnCancel(object sender, RoutedEventArgs e) {
            (ProgressViewModel.GetInstance().Observable as Progress)?.Cancel();
        }
    }
}
