using System;

namespace AlveFen.FFrx.Common.Attributes
{
    /// <summary>
    /// Basis aller Metadaten-Attribute: Name und Nutzungs-Zweck des Metadatenobjekts
    /// </summary>
    [AttributeUsage(AttributeTargets.All, Inherited = true, AllowMultiple = false)]
    public abstract class MetaAttribute : Attribute
    {
        protected MetaAttribute(string name = "", MetaUsage usage = MetaUsage.All)
        {
            Name = name ?? "";
            Usage = usage;
        }

        public string Name { get; set; }

        public MetaUsage Usage { get; set; }

        /// <summary>
        /// Benannter Parameter für <see cref="Usage"/>: [Entity(MetaUsage = MetaUsage.Internal)]
        /// </summary>
        public MetaUsage MetaUsage
        {
            get { return Usage; }
            set { Usage = value; }
        }
    }
}
