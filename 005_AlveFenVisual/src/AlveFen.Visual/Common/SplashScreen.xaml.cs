/*
 * A modal splash window, bound to the shared activation view model, decides whether startup
 * continues. A 200 ms timer refreshes the view model and closes the window when it asks to exit.
 * After activation, the window closes on the next tick, 4 s later.
 */
using AlveFen.Common.App;
using AlveFen.FFrx.Mvc;
using System;
using System.Windows;
using System.Windows.Threading;

namespace AlveFen.Wpf.Common {
    public partial class SplashScreen : Window {
        private DispatcherTimer closeTimer;
        private readonly int splashTime = 4000;

        public SplashScreen() {
            InitializeComponent();
            closeTimer = new DispatcherTimer();
            closeTimer.Interval = TimeSpan.FromMilliseconds(200);
            closeTimer.Tick += OnCloseTimerTick;

            ViewModel = AppActivationViewModel.GetInstance();
            DataContext = ViewModel;
        }

        public AppActivationViewModel ViewModel { get; private set; }

        public static bool Execute() {
            var shutdownMode = Application.Current.ShutdownMode;
            try {
                // Explicit shutdown mode stops the closing of this window from ending the
                // application. The previous mode is restored in finally, even if showing the
                // window throws.
                Application.Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;
                var splashScreen = new SplashScreen();
                splashScreen.closeTimer.Start();
                splashScreen.ShowDialog();
                splashScreen.closeTimer.Stop();
                dynamic viewModel = splashScreen.ViewModel.AsDynamic;
                return viewModel.IsActivated;
            } finally {
                Application.Current.ShutdownMode = shutdownMode;
            }
        }

        protected override void OnActivated(EventArgs e) {
            base.OnActivated(e);
            ViewModel.ReActivate();
        }

        private void OnCloseTimerTick(object sender, EventArgs e) {
            ViewModel.UpdateFields(false);
            // Example: IsActivated first becomes true at a 200 ms tick, so the window stays open
            // and the interval becomes 4000 ms. The next tick, 4 s later, closes it. Exit closes
            // the window at any tick.
            if (ViewModel.AsDynamic.Exit
                        || ViewModel.AsDynamic.IsActivated && closeTimer.Interval == TimeSpan.FromMilliseconds(splashTime)) {
                closeTimer.Stop();
                Close();
                return;
            }
            if (ViewModel.AsDynamic.IsActivated) {
                closeTimer.Interval = TimeSpan.FromMilliseconds(splashTime);
            }
        }
    }
}
