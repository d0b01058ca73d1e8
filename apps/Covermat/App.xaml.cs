using System;
using System.Windows;
using AlveFen.Common.App;
using AlveFen.Product.Covermat.Controller;
using AlveFen.Wpf.Common;

namespace AlveFen.Product.Covermat
{
    /// <summary>
    /// COVERmat's start: RichApplication pumps the dispatchers, starts the controller, holds the start behind the splash
    /// screen (the licence gate) and opens the .cmp files of the command line; the main window opens once the gate is passed.
    /// </summary>
    public partial class App : RichApplication
    {
        [STAThread]
        public static void Main()
        {
            StartSingleInstanceApplication<App>();
        }

        protected override AppController InitAppController()
        {
            var controller = CMatAppController.GetInstance();
            controller.UIMediator = new UIMediator();
            return controller;
        }

        // Raised by base.OnStartup, which RichApplication calls only when the splash screen lets the program go on.
        private void OnPassedGate(object sender, StartupEventArgs e)
        {
            MainWindow = new MainWindow();
            MainWindow.Show();
        }
    }
}
