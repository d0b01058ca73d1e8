/*
 * Converts objects to and from XML trees, driven by the metadata entity that the session holds for
 * a type with XML usage, while the session's XML provider locates or creates nodes and converts
 * values. Reading first asks the provider for a more specific entity through the discriminator
 * column and hands off to that type's serializer when it differs; it then obtains an instance,
 * fills columns, fills references through other serializers, and finally lets the instance and its
 * components read the node themselves. Writing follows the same order: columns, references, then
 * instance and component hooks. Referenced children are written and read as key columns only
 * unless the reference is composite.
 */
using AlveFen.FFrx.Common;
using AlveFen.FFrx.Common.Attributes;
using AlveFen.FFrx.Common.Extension;
using AlveFen.FFrx.Common.Persistence;
using AlveFen.FFrx.Common.Persistence.Extension;
using AlveFen.FFrx.Diagnostics;
using AlveFen.FFrx.MetaData;
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace AlveFen.FFrx.Persistence.Xml {
  sealed class XmlSerializer {
    /// <summary>
    /// Shared session that supplies the metadata, the XML provider and the serializers for other
    /// types.
    /// </summary>
    private XmlSession session;
    private Type type;

    public XmlSerializer(XmlSession session, Type type) {
      this.session = session;
      this.type = type;
      if(!Entity.SupportUsage(MetaUsage.Xml)) throw new ArgumentException("Entity without 'MetaUsage.Xml'");
    }

    /// <summary>
    /// Looked up from the session on every access rather than cached.
    /// </summary>
    public MetaEntity Entity => session.MetaSession.GetEntity(type, MetaUsage.Xml);

    /// <summary>
    /// With discriminated true the subtype check is skipped. With onlyKeyColumns true only key
    /// columns are read and no parent is passed to the provider. afterHaveInstance receives the
    /// instance before any column is set.
    /// </summary>
    public object Deserialize(XElement node, object parent = null,
      bool discriminated = false, bool onlyKeyColumns = false, Action<object> afterHaveInstance = null) {
      using(GetBenchmarkExecution("Deserialize(node, ..)")) {
        object instance = null;

        if(!discriminated) {
          var dc = Entity.DiscriminatorColumn(MetaUsage.Xml);
          // The discriminator value is read with a null instance, since no instance exists yet.
          var de = session.XmlProvider.DiscriminateEntity(node, Entity, dc, dc == null ? null : DeserializeColumnValue(node, null, dc));
          // The chosen subtype's serializer gets discriminated true, so it does not discriminate
          // again.
          if(de != Entity) return session.GetXmlSerializer(de.DeclaringType).Deserialize(node, parent, true, onlyKeyColumns, afterHaveInstance);
        }

        // isNew tells whether the provider created the instance; the parent is withheld for
        // key-only reads.
        instance = session.XmlProvider.DeserializeInstance(node, Entity, onlyKeyColumns ? null : parent, out var isNew);
        if(!Entity.DeclaringType.IsInstanceOfType(instance)) throw new InvalidOperationException(string.Format("Instance of type {0} is not compatible with expected type {1}.",
          instance.GetType().Name, Entity.DeclaringType.Name));
        afterHaveInstance?.Invoke(instance);
        if(onlyKeyColumns) DeserializeKeyColumns(node, instance);
        else {
          var cc = instance as IChangeControl;
          try {
            // BeginChange and the EndChange in the finally block bracket every write below, even
            // if one of them throws.
            cc?.BeginChange(MetaUsage.Xml);
            // Only an instance the provider did not create gets its Parent assigned here.
            if(!isNew && parent != null && instance is IComposite) (instance as IComposite).Parent = parent;
            Entity.InitInstance(instance, MetaUsage.Xml);
            DeserializeColumns(node, instance);
            DeserializeReferences(node, instance);
            (instance as IXmlDeserialize)?.XmlDeserialize(node);
            foreach(var ci in Entity.ComponentInstances(instance, MetaUsage.Xml)) (ci.Instance as IXmlDeserialize)?.XmlDeserialize(node);
          } finally {
            cc?.EndChange();
          }
        }

        return instance;
      }
    }

    /// <summary>
    /// The provider's before and after hooks wrap the whole read; the after hook receives null if
    /// the root produced no node or an exception occurred first.
    /// </summary>
    public object Deserialize(XDocument document, object parent = null, bool discriminated = false) {
      object instance = null;

      using(GetBenchmarkExecution("Deserialize(document, ..")) {
        session.XmlProvider.BeforeDeserializeInstance(session);

        try {
          var node = document.Root;
          if(!discriminated) {
            var dc = Entity.DiscriminatorColumn(MetaUsage.Xml);
            var de = session.XmlProvider.DiscriminateEntity(node, Entity, dc, dc == null ? null : DeserializeColumnValue(node, null, dc));
            if(de != Entity) return session.GetXmlSerializer(de.DeclaringType).Deserialize(document, parent, true);
          }
          node = session.XmlProvider.DeserializeNode(document, null, Entity, parent);
          // Called with discriminated false, so the discriminator is checked again on the node the
          // provider returned.
          if(node != null) instance = Deserialize(node, parent);
        } finally {
          session.XmlProvider.AfterDeserializeInstance(session, instance);
        }
      }

      return instance;
    }

    public object Deserialize(string fileName, object parent = null) {
      using(GetBenchmarkExecution("Deserialize(fileName, ..)")) {
        // XDocument.Load throws on a missing file or malformed XML, so nothing is deserialized in
        // that case.
        var document = XDocument.Load(fileName);
        return Deserialize(document, parent);
      }
    }

    /// <summary>
    /// With onlyKeyColumns true only identity is written, as used for non-composite references.
    /// </summary>
    public void Serialize(XElement node, object instance, bool onlyKeyColumns = false) {
      session.XmlProvider.BeforeSerializeInstance(session, instance);

      try {
        if(onlyKeyColumns) SerializeKeyColumns(node, instance);
        else {
          // Merge is passed as the default status used by GetSerializeStatus.
          var serializeStatus = instance.GetSerializeStatus(Entity.KeyColumn(MetaUsage.Xml), Entity.Columns(MetaUsage.Xml), SerializeStatus.Merge);
          (instance as IXmlBeforeSerialize)?.XmlBeforeSerialize(serializeStatus);
          foreach(var ci in Entity.ComponentInstances(instance, MetaUsage.Xml)) (ci.Instance as IXmlBeforeSerialize)?.XmlBeforeSerialize(serializeStatus);

          SerializeColumns(node, instance);
          SerializeReferences(node, instance);
          (instance as IXmlSerialize)?.XmlSerialize(node, serializeStatus);
          foreach(var ci in Entity.ComponentInstances(instance, MetaUsage.Xml)) (ci.Instance as IXmlSerialize)?.XmlSerialize(node, serializeStatus);
          // The status is cleared only after every hook has seen it.
          if(instance is ISerializeStatusControl scc) scc.ClearSerializeStatus();
        }
      } finally {
        session.XmlProvider.AfterSerializeInstance(session, instance);
      }
    }

    /// <summary>
    /// The provider hooks run here and again inside the element-level Serialize, so each fires
    /// twice per instance.
    /// </summary>
    public void Serialize(XDocument document, object instance) {
      session.XmlProvider.BeforeSerializeInstance(session, instance);

      try {
        // The node is created for the master entity rather than for this serializer's own entity.
        var node = session.XmlProvider.SerializeNode(document, null, Entity.MasterEntity(MetaUsage.Xml), instance);
        if(node != null) Serialize(node, instance);
      } finally {
        session.XmlProvider.AfterSerializeInstance(session, instance);
      }
    }

    /// <summary>
    /// The document is fully built in memory before the file is opened; FileMode.Create then
    /// replaces any existing file.
    /// </summary>
    public void Serialize(string fileName, object instance) {
      var document = new XDocument {
        Declaration = new XDeclaration("1.0", null, null)
      };

      Serialize(document, instance);
      using(var stream = new FileStream(fileName, FileMode.Create)) document.Save(stream);
    }

    private Benchmark GetBenchmark(string method) =>
      Benchmark.GetInstance(this, "(" + type.FullName + ")." + method, true);
    private BenchmarkExecution GetBenchmarkExecution(string method) =>
      new BenchmarkExecution(GetBenchmark(method));

    /// <summary>
    /// Columns marked with XmlAttributeAttribute map to XML attributes; all others map to child
    /// elements.
    /// </summary>
    private bool IsXmlAttribute(MetaBaseColumn column) =>
      column.FindAttribute(typeof(XmlAttributeAttribute)) != null;

    private object DeserializeColumnValue(XElement node, object instance, MetaBaseColumn column) {
      if(IsXmlAttribute(column)) {
        var attr = session.XmlProvider.DeserializeAttribute(node, column, instance);
        if(attr != null) return session.XmlProvider.DeserializeValue(column, instance, attr.Value);
      } else {
        var elem = session.XmlProvider.DeserializeElement(node, column, instance);
        if(elem != null) return session.XmlProvider.DeserializeValue(column, instance, elem.Value);
      }

      // Reached when the provider returns no attribute or element, so a missing value yields the
      // column's init value.
      return column.GetInitValue(null);
    }

    private void DeserializeColumn(XElement node, object instance, MetaBaseColumn column) {
      var value = DeserializeColumnValue(node, instance, column);
      column.SetValue(instance, value, true);
      // The change log records exactly the value that was just read.
      if(instance is ISerializeChangeLog changeLog) changeLog.SetChangeLogValue(column.Name, value);
    }

    private void DeserializeColumns(XElement node, object instance) {
      // Join columns and columns not writable for this instance are left untouched.
      foreach(var column in Entity.Columns(MetaUsage.Xml).Where(c => c.CanWrite(instance, true) && !(c is MetaJoinColumn)))
        DeserializeColumn(node, instance, column);
    }

    /// <summary>
    /// Used for reference targets, where only identity is read from the child node.
    /// </summary>
    private void DeserializeKeyColumns(XElement node, object instance) {
      foreach(var keyColumn in Entity.KeyColumns(MetaUsage.Xml)) {
        DeserializeColumn(node, instance, keyColumn);
      }
    }

    private void DeserializeReference(XElement node, object instance, MetaReference reference) {
      node = session.XmlProvider.DeserializeReferenceNode(node, reference, instance);
      if(node == null) return;
      // Reading into an object that already holds instances of this reference throws rather than
      // appending to them.
      if(!reference.CanAddReferenceInstance(instance)) throw new InvalidOperationException("Cannot assign Reference-Instance!");
      if(reference.GetReferenceInstances(instance).Cast<object>().Any()) throw new InvalidOperationException("Still contains References!");

      var serializer = session.GetXmlSerializer(reference.ReferenceType);
      foreach(var child in node.Elements()) {
        // A composite child is fully deserialized with this instance as parent. A non-composite
        // child only gets its keys, with no parent. The callback attaches each child at index -1
        // as soon as it exists.
        serializer.Deserialize(child, reference.Composite ? instance : null, false, !reference.Composite, o => {
          reference.AddReferenceInstance(instance, o, -1);
        });
      }

      // One compare string for the whole reference is logged after all children are attached.
      if(instance is ISerializeChangeLog changeLog) changeLog.SetChangeLogValue(reference.Name, reference.GetReferencesCompareString(instance));
    }

    private void DeserializeReferences(XElement node, object instance) {
      // References that cannot accept instances are skipped, which also keeps the check at 173
      // from throwing for them.
      foreach(var relation in Entity.References(MetaUsage.Xml).Where(r => r.CanAddReferenceInstance(instance)))
        DeserializeReference(node, instance, relation);
    }

    private void SerializeColumn(XElement node, object instance, MetaBaseColumn column) {
      // The raw value is read only for the change log; the text written to XML comes from the
      // provider's SerializeValue.
      var value = column.GetValue(instance, true, false);
      if(IsXmlAttribute(column)) {
        var attr = session.XmlProvider.SerializeAttribute(node, column, instance);
        if(attr != null) attr.Value = session.XmlProvider.SerializeValue(column, instance);
      } else {
        var elem = session.XmlProvider.SerializeElement(node, column, instance);
        if(elem != null) elem.Value = session.XmlProvider.SerializeValue(column, instance);
      }

      if(instance is ISerializeChangeLog changeLog) changeLog.SetChangeLogValue(column.Name, value);
    }

    private void SerializeColumns(XElement node, object instance) {
      // The column filter mirrors reading, except that it checks readability instead of
      // writability.
      foreach(var column in Entity.Columns(MetaUsage.Xml).Where(c => c.CanRead(instance, true) && !(c is MetaJoinColumn)))
        SerializeColumn(node, instance, column);
    }

    /// <summary>
    /// The discriminator is added when it is not part of the key, so a key-only node still
    /// identifies its subtype on reading.
    /// </summary>
    private void SerializeKeyColumns(XElement node, object instance) {
      foreach(var keyColumn in Entity.KeyColumns(MetaUsage.Xml)) {
        SerializeColumn(node, instance, keyColumn);
      }

      var dc = Entity.DiscriminatorColumn(MetaUsage.Xml);
      if(dc != null && !dc.InKey) SerializeColumn(node, instance, dc);
    }

    private void SerializeReference(XElement node, object instance, MetaReference reference) {
      // A null node from the provider means this reference is not written at all.
      node = session.XmlProvider.SerializeReferenceNode(node, reference, instance);
      if(node == null) return;

      foreach(var reference_instance in reference.GetReferenceInstances(instance)) {
        // Inactive children are not written; only their serialize status is cleared.
        if(reference_instance.IsActive()) {
          // The serializer is chosen by runtime type, so a subclass instance is written with its
          // own entity's columns.
          var serializer = session.GetXmlSerializer(reference_instance.GetType());
          var reference_node = session.XmlProvider.SerializeNode(node, reference, serializer.Entity.MasterEntity(MetaUsage.Xml), reference_instance);
          if(reference_node != null) serializer.Serialize(reference_node, reference_instance, !reference.Composite);

          // Rewritten after each active child with the same whole-reference compare string.
          if(instance is ISerializeChangeLog changeLog) changeLog.SetChangeLogValue(reference.Name, reference.GetReferencesCompareString(instance));
        } else if(reference_instance is ISerializeStatusControl scc) scc.ClearSerializeStatus();
      }
    }

    private void SerializeReferences(XElement node, object instance) {
      foreach(var relation in Entity.References(MetaUsage.Xml))
        SerializeReference(node, instance, relation);
    }
  }
}
