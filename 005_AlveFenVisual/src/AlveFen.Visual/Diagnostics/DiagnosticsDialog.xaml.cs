/*
 * Lists the child measurements of the root Benchmark and lets the user reload them or reset them.
 */
using AlveFen.FFrx.Diagnostics;
using System.Windows;

namespace AlveFen.Wpf.Diagnostics {
    /// <summary>
    /// Shows the Benchmark measurements of the framework (switched on by "Measure")
    /// </summary>
    public partial class DiagnosticsDialog : Window {
        public DiagnosticsDialog() {
            InitializeComponent();
            OnRefresh(this, null);
        }

        private void OnRefresh(object sender, RoutedEventArgs e) {
            // Clearing ItemsSource first forces the list to rebind, even when Children returns the
            // same collection object.
            benchmarks.ItemsSource = null;
            benchmarks.ItemsSource = Benchmark.GetInstance().Children;
        }

        private void OnReset(object sender, RoutedEventArgs e) {
            Benchmark.GetInstance().Reset();
            OnRefresh(sender, e);
        }
    }
}
