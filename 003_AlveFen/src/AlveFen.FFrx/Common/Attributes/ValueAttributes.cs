using System;

namespace AlveFen.FFrx.Common.Attributes
{
    /// <summary>
    /// Wert der Diskriminator-Spalte einer Entity; gilt nicht für abgeleitete Entities
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface, Inherited = false, AllowMultiple = false)]
    public class DiscriminatorValueAttribute : Attribute
    {
        public DiscriminatorValueAttribute(object value, MetaUsage usage = MetaUsage.All)
        {
            Value = value;
            MetaUsage = usage;
        }

        public object Value { get; private set; }

        public MetaUsage MetaUsage { get; set; }
    }

    /// <summary>
    /// Initialwert eines Members beim Erzeugen der Instanz
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
    public class InitValueAttribute : Attribute
    {
        public InitValueAttribute(object value)
        {
            Value = value;
        }

        public object Value { get; private set; }
    }

    /// <summary>
    /// Initialwert als Lambda-Ausdruck über die Instanz, z.B. "p => p.Caption + \" \" + p.Position.ToString()"
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
    public class InitValueExpressionAttribute : Attribute
    {
        public InitValueExpressionAttribute(string expression)
        {
            Expression = expression;
        }

        public string Expression { get; private set; }
    }

    /// <summary>
    /// Typ der referenzierten Objekte, falls er vom Member-Typ abweicht
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
    public class ReferenceTargetAttribute : Attribute
    {
        public ReferenceTargetAttribute(Type targetType)
        {
            TargetType = targetType;
        }

        public Type TargetType { get; private set; }
    }

    /// <summary>
    /// Die Spalte (an einer Klasse: die Diskriminator-Spalte) wird als Xml-Attribut geschrieben
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Field | AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
    public class XmlAttributeAttribute : Attribute
    {
    }
}
