using System.Windows;
using System.Windows.Data;

namespace AlveFen.Wpf.Common
{
  /// <summary>
  /// Pushes the value of a (read-only) dependency property of its element to a path of the element's DataContext,
  /// e.g. &lt;PushBinding TargetProperty="ActualWidth" Path="ViewWidth" /&gt; in PushBindingManager.PushBindings.
  /// </summary>
  public class PushBinding : Freezable
  {
    public static readonly DependencyProperty TargetPropertyMirrorProperty
      = DependencyProperty.Register( "TargetPropertyMirror", typeof( object ), typeof( PushBinding ) );

    public static readonly DependencyProperty TargetPropertyListenerProperty
      = DependencyProperty.Register( "TargetPropertyListener", typeof( object ), typeof( PushBinding ),
        new UIPropertyMetadata( null, OnTargetPropertyListenerChanged ) );

    // the name of the element's property that is read
    public string TargetProperty { get; set; }

    // the path in the element's DataContext that is written
    public string Path { get; set; }

    /// <summary>
    /// Nothing is bound when the element is null or either name is empty. The listener reads the
    /// element's property, and the mirror writes DataContext.Path one way to the source.
    /// </summary>
    public void SetupTargetBinding( FrameworkElement targetObject )
    {
      if( targetObject == null || string.IsNullOrEmpty( TargetProperty ) || string.IsNullOrEmpty( Path ) )
        return;

      BindingOperations.SetBinding( this, TargetPropertyListenerProperty,
        new Binding( TargetProperty ) { Source = targetObject, Mode = BindingMode.OneWay } );
      BindingOperations.SetBinding( this, TargetPropertyMirrorProperty,
        new Binding( "DataContext." + Path ) { Source = targetObject, Mode = BindingMode.OneWayToSource } );
    }

    /// <summary>
    /// Copying each new value into the mirror is what pushes it through the OneWayToSource binding.
    /// </summary>
    private static void OnTargetPropertyListenerChanged( DependencyObject obj, DependencyPropertyChangedEventArgs e )
    {
      obj.SetValue( TargetPropertyMirrorProperty, e.NewValue );
    }

    protected override Freezable CreateInstanceCore()
    {
      return new PushBinding();
    }
  }
}
