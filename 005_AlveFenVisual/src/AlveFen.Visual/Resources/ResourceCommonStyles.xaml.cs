/*
 * Code-behind for a shared styles dictionary, holding event handlers for data grids, grid cells,
 * list view items, text boxes, other controls and combo boxes. They adjust keyboard and focus
 * behavior: Enter ends a cell edit and sends a Tab, Enter commits a text box binding, Delete nulls
 * a combo box value, and focus inside a list item selects it alone. FindVisualParent is the
 * private tree walk behind the list item handler.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace AlveFen.Wpf.Resources
{
  public partial class ResourceCommonStyles : ResourceDictionary
  {
    public ResourceCommonStyles()
    {
      this.InitializeComponent();
    }

    /// <summary>
    /// Starts at the element's parent, so the element itself never matches; reaching the root gives
    /// false and a null result.
    /// </summary>
    private bool FindVisualParent<T>( FrameworkElement element, out T result ) where T : FrameworkElement
    {
      FrameworkElement parent = (FrameworkElement)VisualTreeHelper.GetParent( element );

      // walk the visual tree toward the root looking for a parent of type T
      while( parent != null && !( parent is T ) )
      {
        parent = (FrameworkElement)VisualTreeHelper.GetParent( parent );
      }

      // if found...
      if( parent != null && parent is T )
      {
        // assign and return
        result = (T)parent;
        return true;
      }

      // otherwise... set and return the default
      result = default;
      return false;
    }

    private void DataGrid_SelectionChanged( object sender, SelectionChangedEventArgs e )
    {
      DataGrid CurrentView = sender as DataGrid;

      // wenn Items gewählt sind, gar kein Focus
      if( CurrentView.SelectedItems.Count > 0 )
        return;

      object Obj = e.OriginalSource;

      FrameworkElement formElement = Obj as FrameworkElement;

      // Climbs from the event's original source until a focused element is met, handing focus to
      // the first RichUserControl passed on the way.
      while( formElement != null && !formElement.IsFocused )
      {
        formElement = AlveFen.Wpf.Common.RichUserControl.FindVisualParent<FrameworkElement>( formElement, false );

        if( formElement is AlveFen.Wpf.Common.RichUserControl )
        {
          (formElement as AlveFen.Wpf.Common.RichUserControl).Focus();
          return;
        }
      }
    }

    private void DataGridCell_PreviewKeyDown( object sender, KeyEventArgs e )
    {
      if( e.Key == Key.Return )
      {
        DataGridCell CurrentView = sender as DataGridCell;

        if( !CurrentView.IsEditing )
          return;

        // Handled stops the grid's own Return handling; a Tab KeyDown is then pushed through the
        // input manager, so the grid moves on as if Tab were pressed.
        e.Handled = true;
        CurrentView.IsEditing = false;

        KeyEventArgs args = new KeyEventArgs( Keyboard.PrimaryDevice, Keyboard.PrimaryDevice.ActiveSource, 0, Key.Tab );
        args.RoutedEvent = DataGridCell.KeyDownEvent;

        InputManager.Current.ProcessInput( args );
      }
    }

    private void ListViewItem_GotFocus( object sender, RoutedEventArgs e )
    {
      // Focus on the item itself needs nothing; only focus landing on a child inside the item
      // selects it.
      if( sender == e.Source )
        return;

      ListViewItem CurrentView = sender as ListViewItem;

      if( !CurrentView.IsSelected )
      {
        ListView View;
        // Clearing first leaves this item as the sole selection even in a multi-select list.
        if( FindVisualParent<ListView>( CurrentView, out View ) )
          View.SelectedItems.Clear();

        CurrentView.IsSelected = true;
      }
    }

    void Control_UpdateOnEnter( object sender, KeyEventArgs e )
    {
      Control CurrentView = sender as Control;

      if( e.Key == Key.Return )
      {
        if( CurrentView is TextBox )
        {
          // return for multiline TextBox, to possible insert new line into TextBox
          if( (CurrentView as TextBox).AcceptsReturn )
            return;

          BindingExpression ExpressionValue = (CurrentView as TextBox).GetBindingExpression( TextBox.TextProperty );
          ExpressionValue?.UpdateSource();
        }
        else
        {
          // Losing and regaining keyboard focus gives non-TextBox controls a lost-focus pass
          // without moving focus elsewhere.
          Keyboard.ClearFocus();
          CurrentView.Focus();
        }
      }
    }
    
    private void ComboBox_KeyDown( object sender, KeyEventArgs e )
    {
      // wenn DELETE an einer Combobox gedrückt wird, setze den Wert auf leer
      if( e.Key != Key.Delete )
        return;

      try
      {
        // With no SelectedValue binding this expression is null and the next line throws, which
        // the empty catch turns into an ignored key.
        BindingExpression BindingExpr = ( sender as ComboBox ).GetBindingExpression( Selector.SelectedValueProperty );

        AlveFen.FFrx.Binding.BindingContext Context = new AlveFen.FFrx.Binding.BindingContext( BindingExpr.DataItem );

        // Null is written to the bound source property by path string, and UpdateTarget then shows
        // the cleared value in the box.
        Context.SetSourceValue( BindingExpr.ParentBinding.Path.Path, null );

        BindingExpr.UpdateTarget();
      }
      catch
      {
      }
    }
  }
}
