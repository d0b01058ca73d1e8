using System.ComponentModel;
using System.Windows;
using AlveFen.Common.App;
using AlveFen.Product.Covermat.ViewModel;

namespace Covermat
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            DataContext = CMatMainViewModel.GetInstance();
        }

        // Nothing else asks the controller before the program closes: open projects are closed (asking to save) first.
        private void OnClosing(object sender, CancelEventArgs e)
        {
            e.Cancel = !AppController.GetInstance().CanShutdown();
        }
    }
}
