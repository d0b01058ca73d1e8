/*
 * Runs a WPF application as a single instance and saves and restores its main window's bounds.
 * Startup starts the UI and work dispatchers and brings up the app controller. The rest of startup
 * then depends on the splash screen's result. The main window's bounds are loaded from
 * configuration on its first activation, tracked as they change, and written back on exit.
 * Exceptions from the domain and from both dispatchers go through HandleException, which logs them
 * and shows a message box on the UI dispatcher.
 */
using AlveFen.Common.App;
using AlveFen.FFrx.Diagnostics;
using AlveFen.FFrx.Threading;
using Microsoft.Shell;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Threading;

namespace AlveFen.Wpf.Common {
    public abstract class RichApplication : Application, ISingleInstanceApp {
        private Window mainWindow;
        private string mainWindowBounds;
        private ILogger logger;

        public RichApplication() {
            // Subscribed in the constructor so that unhandled exceptions anywhere in the domain
            // reach HandleException from the start.
            AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;
        }

        public static void StartSingleInstanceApplication<T>() where T : RichApplication {
            DebuggerOutput.GetInstance();
            if (SingleInstance<T>.InitializeAsFirstInstance(typeof(T).Assembly.FullName)) {
                var application = (T)Activator.CreateInstance(typeof(T));
                // InitializeComponent is looked up on the concrete type by reflection, because it
                // is not declared on this base class.
                typeof(T).GetMethod("InitializeComponent").Invoke(application, new object[0]);
                application.Run();
                SingleInstance<T>.Cleanup();
            }
        }

        protected bool ExecuteCommandLineArgs(string[] args) {
            return AppController.GetInstance().ExecuteCommandLineArgs(args);
        }

        protected override void OnStartup(StartupEventArgs e) {
            // ContextIdle priority lets each tick run after pending input and rendering work.
            // After each run the interval is reset to the dispatcher's current execution time. The
            // timer stops itself once the UI dispatcher is no longer running.
            var uiTimer = new DispatcherTimer(DispatcherPriority.ContextIdle);
            uiTimer.Interval = UIDispatcher.GetInstance().CurrentExecutionTime;
            uiTimer.Tick += (sender, args) => {
                if (UIDispatcher.GetInstance().IsRunning) {
                    UIDispatcher.GetInstance().Execute(HandleException);
                    uiTimer.Interval = UIDispatcher.GetInstance().CurrentExecutionTime;
                } else {
                    uiTimer.Stop();
                }
            };

            UIDispatcher.GetInstance().StartCurrentTask();
            WorkDispatcher.GetInstance().StartTask(HandleException);
            uiTimer.Start();
            
            InitAppController().Startup();
            AppController.GetInstance().UIMediator.InitCulture();
            logger = AppController.GetInstance().CreateLogger(this);
            // If the splash screen reports no activation, the application shuts down. Command-line
            // handling, AfterStartup and the progress dialog are then skipped.
            if (SplashScreen.Execute()) {
                base.OnStartup(e);
                ExecuteCommandLineArgs(Environment.GetCommandLineArgs());
                AppController.GetInstance().AfterStartup();
                UIDispatcher.GetInstance().Invoke(() => ProgressDialog.InitInstance());
            } else {
                Shutdown();
            }
        }

        protected virtual void OnLoadMainWindow(Window mainWindow) {
            ProgressDialog.InitPosition(MainWindow);
            mainWindow.SizeChanged += OnMainWindowBoundsChanged;
            mainWindow.LocationChanged += OnMainWindowBoundsChanged;
            mainWindow.StateChanged += OnMainWindowBoundsChanged;
            // "Maximized" is passed as the fallback for the stored bounds string. The string is
            // kept in mainWindowBounds so that OnUnLoadMainWindow can write it back unchanged if
            // the window never moves.
            mainWindowBounds = AppController.GetInstance().Configuration.ReadStringValue("Bounds", "Maximized");
            mainWindow.SetBoundsFromString(mainWindowBounds, WindowState.Maximized);
            mainWindow.EnsureVisibility();
        }

        protected virtual void OnUnLoadMainWindow(Window mainWindow) {
            AppController.GetInstance().Configuration.WriteValue("Bounds", mainWindowBounds);
        }

        protected override void OnActivated(EventArgs e) {
            base.OnActivated(e);
            // The splash screen is excluded, and the null check on mainWindow makes
            // OnLoadMainWindow run at most once.
            if (MainWindow != null && !(MainWindow is SplashScreen) && mainWindow == null) {
                mainWindow = MainWindow;
                OnLoadMainWindow(mainWindow);
            }
        }

        protected override void OnExit(ExitEventArgs e) {
            if (mainWindow != null) {
                OnUnLoadMainWindow(mainWindow);
            }
            AppController.GetInstance().Shutdown();
            base.OnExit(e);
        }

        bool ISingleInstanceApp.SignalExternalCommandLineArgs(IList<string> args) {
            return ExecuteCommandLineArgs(args.ToArray());
        }

        protected abstract AppController InitAppController();

        private void HandleException(Exception e) {
            UIDispatcher.GetInstance().Invoke(() => {
                try {
                    // Logging errors are swallowed so that the message box is still shown.
                    if (logger != null) {
                        logger.Error("UnhandledException", e);
                        logger.Flush();
                    }
                } catch {
                }
                // Example: for an exception with message "A" and inner message "B", the text is
                // "A", a blank line, then "B". A null exception gives an empty text.
                var message = e != null ? e.Message + Environment.NewLine + Environment.NewLine + e.InnerException?.Message : "";
                // The full exception text, including the stack, replaces the short message when a
                // debugger is attached or the controller is in debug mode.
                if (e != null && (Debugger.IsAttached || AppController.IsInstanceAssigned() && AppController.GetInstance().DebugMode)) {
                    message = e.ToString();
                }
                if (AppController.IsInstanceAssigned()) {
                    message = string.Format(AppController.GetInstance().UIMediator.GetResourceString("Message_Common_UnhandledException") + ":\r\n{0}", message);
                }
                MessageBox.Show(message, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            });
        }

        private void OnUnhandledException(object sender, UnhandledExceptionEventArgs e) {
            HandleException(e.ExceptionObject as Exception);
        }

        private void OnMainWindowBoundsChanged(object sender, EventArgs e) {
            ProgressDialog.InitPosition(sender as Window);
            // Called on size, location and state changes. It also moves the progress dialog's
            // centre point to follow the window.
            mainWindowBounds = mainWindow.GetBoundsToString();
        }
    }
}
