/*
 * Holds the MetaSession and an XmlProvider for its serializers, and caches one XmlSerializer per
 * type, created on first request. Deserialize picks the serializer by the requested type T;
 * Serialize picks it by the instance's runtime type.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using AlveFen.FFrx.MetaData;

namespace AlveFen.FFrx.Persistence.Xml {
  /// <summary>
  /// Liest und schreibt Objekt-Graphen der MetaSession als Xml; ein Serializer je Typ
  /// </summary>
  public class XmlSession {
    private readonly Dictionary<Type, XmlSerializer> serializers = new Dictionary<Type, XmlSerializer>();

    public XmlSession(MetaSession metaSession) {
      MetaSession = metaSession;
      XmlProvider = new XmlProvider();
    }

    public MetaSession MetaSession { get; private set; }

    public XmlProvider XmlProvider { get; set; }

    internal XmlSerializer GetXmlSerializer(Type type) {
      if(!serializers.TryGetValue(type, out var result)) {
        result = new XmlSerializer(this, type);
        serializers.Add(type, result);
      }
      return result;
    }

    /// <summary>
    /// The serializer is chosen from typeof(T), not from the document's content; parent is passed
    /// on to it.
    /// </summary>
    public T Deserialize<T>(XDocument document, object parent = null) =>
      (T)GetXmlSerializer(typeof(T)).Deserialize(document, parent);

    public void Serialize(XDocument document, object instance) =>
      GetXmlSerializer(instance.GetType()).Serialize(document, instance);
  }
}
