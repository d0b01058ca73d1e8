using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using AlveFen.FFrx.Common;
using AlveFen.FFrx.MetaData;

namespace AlveFen.FFrx.Persistence.Xml
{
    /// <summary>
    /// All run state lives in instance fields, so one instance serves one serialize or deserialize
    /// run at a time. The depth counters let nested calls share the outermost run's context.
    /// </summary>
    public class XmlProvider
    {
        #region Fields
        /// <summary>
        /// Composite nodes receive xml:id, and cross-reference nodes point to them with xml:idref.
        /// </summary>
        private readonly XName xmlidName = XName.Get("{http://www.w3.org/XML/1998/namespace}id");
        private readonly XName xmlidrefName = XName.Get("{http://www.w3.org/XML/1998/namespace}idref");

        private int serializeDepth;                                                         // Reference-Counter for BeforeSerializeInstance/AfterSerializeInstance 
        private int deserializeDepth;                                                       //Reference-Counter for BeforeDeserializeInstance/AfterDeserializeInstance 
        private Dictionary<string, object> deserializedRefs;                                // All deserialized instances derived by an Reference-Name  
        private Dictionary<object, XElement> serializedComposite;                           // All to be serialized instances derived by the Xml-Node
        private Dictionary<XElement, object> serializedCrossRefs;                          // All to be serialized xref-instances derived by the Xml-Node (Xml-Node have no Composite-Reference to it)
        #endregion

        #region Provider-Callbacks
        /// <summary>
        /// Called before Deserialize() or DeserializeInstance().
        /// May overriden.
        /// Resets the instance for new use.
        /// </summary>
        /// <param name="session">the 'calling' session</param>
        public virtual void BeforeDeserialize(XmlSession session)
        {
            // A fresh map per top-level run, so ids from an earlier document never resolve here.
            deserializedRefs = new Dictionary<string, object>();
        }

        /// <summary>
        /// Called top-Level before every DeserializeInstance().
        /// May overriden.
        /// Call of BeforeDeserialize() if reference-count is null.
        /// </summary>
        /// <param name="session">The 'calling' session</param>
        public virtual void BeforeDeserializeInstance(XmlSession session)
        {
            // Post-increment: only the outermost call, at depth 0, starts a new context.
            if (deserializeDepth++ == 0)
                BeforeDeserialize(session);
        }

        /// <summary>
        /// Called after DeserializeInstance() if the top Level instance has been deserialized.
        /// May overriden.
        /// Resets the instance for after use.
        /// </summary>
        /// <param name="session">The 'calling' session</param>
        public virtual void AfterDeserialize(XmlSession session)
        {
            deserializedRefs = null;
        }

        /// <summary>
        /// Called after any DeserializeInstance(). 
        /// May overriden.
        /// Call of AfterDeserialize() if reference-count is null.
        /// </summary>
        /// <param name="session">The session</param>
        /// <param name="instance">The instance</param>
        public virtual void AfterDeserializeInstance(XmlSession session, object instance)
        {
            // Pre-decrement: only the call that brings the depth back to 0 ends the context.
            if (--deserializeDepth == 0)
                AfterDeserialize(session);
        }

        /// <summary>
        /// Called before Serialize() or SerializeInstance() or SerializeReferencesInstance().
        /// May overriden to initialize a new Serialsation-Context.
        /// </summary>
        /// <param name="session">The session</param>
        public virtual void BeforeSerialize(XmlSession session)
        {
            serializedComposite = new Dictionary<object, XElement>();
            serializedCrossRefs = new Dictionary<XElement, object>();
        }

        /// <summary>
        /// Called at the begin of any SerializeInstance().
        /// May overriden.
        /// Call BeforeSerialize(), if this is the top-level instance to be serailized.
        /// </summary>
        /// <param name="session">The session</param>
        /// <param name="instance">The instance, currently serialized</param>
        public virtual void BeforeSerializeInstance(XmlSession session, object instance)
        {
            // Reachable objects are collected before any node is written, so SerializeNode can
            // skip instances that have no composite path from the root.
            if (serializeDepth++ == 0)
            {
                BeforeSerialize(session);
                CollectSerializableObjects(session, instance);
            }
        }

        /// <summary>
        /// Walks composite references only, storing null until SerializeNode records the node.
        /// Reaching the same instance twice, or through a cycle, makes Dictionary.Add throw.
        /// </summary>
        private void CollectSerializableObjects(XmlSession session, object instance)
        {
            MetaEntity entity = session.MetaSession.GetEntity(instance.GetType(), MetaUsage.Xml);
            serializedComposite.Add(instance, null);
            foreach (var referenceInstance in entity.ReferenceInstances(instance, MetaUsage.Xml, reference => reference.Composite))
                CollectSerializableObjects(session, referenceInstance.Instance);
        }

        /// <summary>
        /// Called after the top-level instance has been serialized.
        /// May overriden.
        /// Links the cross references to their composite nodes by xml:id and resets the Serialsation-Context.
        /// </summary>
        /// <param name="session">The session</param>
        public virtual void AfterSerialize(XmlSession session)
        {
            // Runs only after the whole tree is written, so every composite node exists. Ids count
            // 1, 2, 3… in the order targets are first linked. A target that already has an id
            // reuses it, and a target whose node was never written gets no idref.
            try
            {
                int id = 0;
                foreach (var xref in serializedCrossRefs.Keys)
                {
                    XElement composite = serializedComposite[serializedCrossRefs[xref]];
                    if (composite != null)
                    {
                        XAttribute attribute = composite.Attribute(xmlidName);
                        if (attribute == null)
                        {
                            attribute = new XAttribute(xmlidName, ++id);
                            composite.Add(attribute);
                        }

                        xref.Add(new XAttribute(xmlidrefName, attribute.Value));
                    }
                }

            }
            finally
            {
                // Cleared even after an exception, so the next run starts from BeforeSerialize.
                serializedComposite = null;
                serializedCrossRefs = null;
            }
        }

        /// <summary>
        /// Called after any SerializeInstancee(). 
        /// May overriden.
        /// Call of AfterSerialize() if reference-count is null.
        /// </summary>
        /// <param name="session">The session</param>
        /// <param name="instance">The instance, currently serialized</param>
        public virtual void AfterSerializeInstance(XmlSession session, object instance)
        {
            if (--serializeDepth == 0)
                AfterSerialize(session);
        }
        #endregion

        /// <summary>
        /// Discriminate an Entity for a given Discriminator-Value.
        /// </summary>
        public virtual MetaEntity DiscriminateEntity(XElement node, MetaEntity entity, MetaDiscriminatorColumn discriminatorColumn, object discriminatorValue)
        {
            // When a discriminator column exists, the value read must equal some derived entity's
            // value, otherwise this throws. Without one, the element name selects the type, and
            // SingleOrDefault throws if two derived entities share a name.
            if (discriminatorColumn != null)
            {
                foreach (var derivedEntity in entity.DiscriminatorEntities(MetaUsage.Xml))
                {
                    discriminatorColumn = derivedEntity.DiscriminatorColumn(MetaUsage.Xml);
                    if (Equals(discriminatorColumn.GetValue(null, true, false), discriminatorValue))
                        return derivedEntity;
                }
                throw new InvalidOperationException($"Unknown Discriminator-Value '{discriminatorValue}'!");
            }

            if (node.Name != entity.Name)
            {
                //Ist DICRIMINATOR_NAME in XML gespeichert?
                var derivedEntity = entity.DerivedEntities(MetaUsage.Xml).SingleOrDefault(e => e.Name == node.Name);
                if (derivedEntity == null)
                    throw new InvalidOperationException($"Unknown derived Type '{node.Name}'!");
                entity = derivedEntity;
            }
            return entity;
        }

        public virtual XElement DeserializeNode(XContainer parent, MetaReference reference, MetaEntity entity, object parentInstance)
        {
            return Deserialize(parent, entity.Name, entity, parentInstance);
        }

        public virtual XElement SerializeNode(XContainer parent, MetaReference reference, MetaEntity entity, object instance)
        {
            // Instances not collected from the root get no node, and the caller then skips them.
            // Because of this, every cross-ref queued here has an entry in serializedComposite.
            if (!serializedComposite.ContainsKey(instance))
                return null;

            XElement node = new XElement(entity.Name);
            parent.Add(node);
            // The root and composite nodes become xml:id targets, while non-composite nodes are
            // queued for idref linking in AfterSerialize.
            if (reference == null || reference.Composite)
                serializedComposite[instance] = node;
            if (reference != null && !reference.Composite)
                serializedCrossRefs.Add(node, instance);
            return node;
        }


        public virtual XElement DeserializeReferenceNode(XElement parent, MetaReference reference, object instance)
        {
            return Deserialize(parent, reference.Name, reference, instance);
        }

        public virtual XElement SerializeReferenceNode(XElement parent, MetaReference reference, object instance)
        {
            return Serialize(parent, reference.Name, reference, instance);
        }

        public virtual object DeserializeInstance(XElement node, MetaEntity entity, object parentInstance, out bool isNew)
        {
            isNew = false;
            // xml:id wins over xml:idref. Whichever of the two appears first creates and registers
            // the instance, and later nodes with the same value reuse it, so an idref may come
            // before its id. Nodes with neither attribute always get a new instance.
            var attribute = node.Attribute(xmlidName) ?? node.Attribute(xmlidrefName);
            if (attribute != null && deserializedRefs.TryGetValue(attribute.Value, out object instance))
                return instance;

            instance = entity.CreateInstance(parentInstance, false);
            isNew = true;
            if (attribute != null)
                deserializedRefs.Add(attribute.Value, instance);
            return instance;
        }

        public virtual object DeserializeValue(MetaBaseColumn column, object instance, string value)
        {
            return XtConvert.DeserializeValue(value, column.ValueType, false);
        }

        public virtual string SerializeValue(MetaBaseColumn column, object instance)
        {
            return XtConvert.SerializeValue(column.GetValue(instance, true, false));
        }

        public virtual XAttribute DeserializeAttribute(XElement node, MetaBaseColumn column, object instance)
        {
            return node.Attribute(column.Name);
        }

        public virtual XAttribute SerializeAttribute(XElement node, MetaBaseColumn column, object instance)
        {
            var attribute = node.Attribute(column.Name);
            // The attribute is created empty so the caller can assign the value. It therefore
            // exists even when the value serializes to an empty string.
            if (attribute == null)
            {
                attribute = new XAttribute(column.Name, string.Empty);
                node.Add(attribute);
            }
            return attribute;
        }

        public virtual XElement DeserializeElement(XElement node, MetaBaseColumn column, object instance)
        {
            return Deserialize(node, column.Name, column, instance);
        }

        public virtual XElement SerializeElement(XElement node, MetaBaseColumn column, object instance)
        {
            return Serialize(node, column.Name, column, instance);
        }

        protected virtual XElement Deserialize(XContainer parent, string name, MetaObject metaObject, object instance)
        {
            return parent.Element(name);
        }

        protected virtual XElement Serialize(XContainer parent, string name, MetaObject metaObject, object instance)
        {
            // An existing child of that name is reused, so a second write overwrites the first
            // match instead of adding a sibling.
            XElement node = parent.Element(name);
            if (node == null)
            {
                node = new XElement(name);
                parent.Add(node);
            }
            return node;
        }
    }
}
