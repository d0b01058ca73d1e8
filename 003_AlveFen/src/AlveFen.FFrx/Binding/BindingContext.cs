using AlveFen.FFrx.Common.Objects;

namespace AlveFen.FFrx.Binding
{
    /// <summary>
    /// Ein Binding-Paar: die Quelle auf dem Datenobjekt und ihr Gegenüber, das Ziel
    /// </summary>
    public sealed class BindingContext : DisposableObject
    {
        public BindingContext(object dataItem)
        {
            // Source and Target reference each other through Obverse, which is how a change on one
            // side drives Update on the other.
            Source = new BindingDestination(this, true) { DataContext = dataItem };
            Target = new BindingDestination(this, false) { Obverse = Source };
            Source.Obverse = Target;
        }

        public BindingDestination Source { get; private set; }

        public BindingDestination Target { get; private set; }

        /// <summary>
        /// Setzt den Wert der Property (Pfad oder Indexer "[a,b]") des Datenobjekts
        /// </summary>
        public void SetSourceValue(string property, object value)
        {
            // Property must be set before Value, so the write goes through the newly resolved
            // property. Setting Property already triggers an update by itself.
            Source.Property = property;
            Source.Value = value;
        }

        protected override void Dispose(bool isDisposing)
        {
            if (isDisposing)
            {
                Source.Dispose();
                Target.Dispose();
            }
        }
    }
}
