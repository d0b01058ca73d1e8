/*
 * Ties a freezable collection of PushBinding items to one framework element: each item added later
 * is given that element through SetupTargetBinding.
 */
using System.Collections.Specialized;
using System.Windows;

namespace AlveFen.Wpf.Common
{
  public class PushBindingCollection : FreezableCollection<PushBinding>
  {
    // the object that holds this collection
    public FrameworkElement TargetObject { get; private set; }

    public PushBindingCollection( FrameworkElement targetObject )
    {
      TargetObject = targetObject;

      ( (INotifyCollectionChanged)this ).CollectionChanged += new NotifyCollectionChangedEventHandler( CollectionChanged );
    }

    // when an item is added, hook up the binding
    private void CollectionChanged( object sender, NotifyCollectionChangedEventArgs e )
    {
      // Only Add is handled, so items brought in by Replace or removed ones get no further setup
      // call.
      if( e.Action == NotifyCollectionChangedAction.Add )
      {
        foreach( PushBinding item in e.NewItems )
          item.SetupTargetBinding( TargetObject );
      }
    }
  }
}
