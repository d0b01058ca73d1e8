using System;
using AlveFen.App.Zonemeter.Controller;
using AlveFen.Common.App;
using AlveFen.Wpf.Common;

namespace AlveFen.App.Zonemeter
{
    /// <summary>
    /// ZONEmeter's start: RichApplication pumps the dispatchers, starts the controller, holds the start behind
    /// the splash screen (the licence gate) and raises Startup only when the program may go on.
    /// </summary>
    public partial class App : RichApplication
    {
        [STAThread]
        public static void Main()
        {
            StartSingleInstanceApplication<App>();
        }

        public App()
        {
            Startup += (sender, e) =>
            {
                MainWindow = new MainWindow();
                MainWindow.Show();
            };
        }

        protected override AppController InitAppController()
        {
            var controller = ZmtAppController.GetInstance();
            controller.UIMediator = new UIMediator();
            return controller;
        }
    }
}
