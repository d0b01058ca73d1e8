using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using AlveFen.Wpf.Common;
using AlveFen.Common.App;
using AlveFen.Product.Covermat.ViewModel;

namespace AlveFen.Product.Covermat
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            DataContext = CMatMainViewModel.GetInstance();
            // a command with a shortcut is reached by its keys too: the attachment gives a key binding its gesture
            foreach (var command in AppController.GetInstance().Commands)
            {
                if (AppController.GetInstance().UIMediator.GetResourceString("Shortcut_" + command.Key, "") != "")
                {
                    var key = new KeyBinding();
                    MvcCommandAttachement.SetSource(key, command);
                    InputBindings.Add(key);
                }
            }
        }

        // Nothing else asks the controller before the program closes: open projects are closed (asking to save) first.
        private void OnClosing(object sender, CancelEventArgs e)
        {
            e.Cancel = !AppController.GetInstance().CanShutdown();
        }
    }
}
