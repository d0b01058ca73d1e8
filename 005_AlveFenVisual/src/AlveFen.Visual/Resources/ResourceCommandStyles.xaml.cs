using System.Windows;
using System.Windows.Controls.Ribbon;

namespace AlveFen.Wpf.Resources
{
  public partial class ResourceCommandStyles : ResourceDictionary
  {
    public ResourceCommandStyles()
    {
      this.InitializeComponent();
    }

    private void RibbonToggleButton_Click( object sender, RoutedEventArgs e )
    {
      RibbonToggleButton Sender = (RibbonToggleButton)sender;

      Sender.GetBindingExpression( RibbonToggleButton.IsCheckedProperty )?.UpdateTarget();
    }
  }
}
