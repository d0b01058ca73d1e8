/*
 * Code-behind for a ribbon resource dictionary whose click handler makes a toggle button re-read
 * its bound IsChecked value.
 */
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
      RibbonToggleButton button = (RibbonToggleButton)sender;

      // Buttons without an IsChecked binding are skipped by ?.; otherwise the source value
      // overwrites the locally toggled state.
      button.GetBindingExpression( RibbonToggleButton.IsCheckedProperty )?.UpdateTarget();
    }
  }
}
