using System.Windows;

namespace AlveFen.Wpf.Common
{
  public class PushBindingManager
  {
    // the attached property
    public static DependencyProperty PushBindingsProperty
      = DependencyProperty.RegisterAttached( "PushBindingsInternal",
        typeof( PushBindingCollection ), typeof( PushBindingManager ), new UIPropertyMetadata( null ) );

    // getter (retrieves property) ensures the collection is never null
    public static PushBindingCollection GetPushBindings( FrameworkElement obj )
    {
      // The collection is created on first read, so items can be added without declaring it, and
      // it targets obj.
      if( obj.GetValue( PushBindingsProperty ) == null )
        obj.SetValue( PushBindingsProperty, new PushBindingCollection( obj ) );

      return (PushBindingCollection)obj.GetValue( PushBindingsProperty );
    }

    // setter (sets property). Don't think we really need this for collection 
    public static void SetPushBindings( FrameworkElement obj, PushBindingCollection value )
    {
      obj.SetValue( PushBindingsProperty, value );
    }
  }
}
