namespace AlveFen.Common.Persistence.Xml
{
    using AlveFen.FFrx.Common.Persistence;
    using AlveFen.FFrx.Persistence.Xml;
    using AlveFen.FFrx.MetaData;
    using System.Xml.Linq;
    using System;

    /// <summary>
    /// This provider allows to let you specify the contents of XML configuration elements dynamically.
    /// </summary>
    /// <remarks>
    /// Each XML element can be marked as configurable by setting the configuration key that should be used
    /// to store the configuration data. The key <see cref="ConfigIdentifier"/> is reserved, use names with
    /// spaces or any special characters to prevent interfering with the data of the serialized objects.
    /// The serialized objects can specify default values at initial serialization, after overwriting the references
    /// to other objects or can create the objects by themselves at later points.
    /// The serialized objects don't need to store something explicitly.
    /// </remarks>
    public class XmlConfigProvider : XmlProvider
    {
        /// <summary>
        /// The identifying tag for configurable objects.
        /// </summary>
        /// <remarks>
        /// This tags the XML element for the current object as a configurable object, meaning that its properties are
        /// explicitly defined in a separated XML element in the configuration section of the XML document.
        /// </remarks>
        public const string ConfigIdentifier = "Config";

        private XDocument loadConfiguration;
        private XElement loadConfigurationNode;
        private XDocument saveConfiguration;
        private XElement saveConfigurationNode;

        /// <summary>
        /// Contains the outstanding configuration.
        /// </summary>
        /// <remarks>
        /// This contains the loaded configuration or the saved configuration respectively.
        /// You only need to maintain the loaded configuration.
        /// </remarks>
        public XDocument Configuration
        {
            // Once BeforeSerialize has run, the freshly built save document wins over the loaded
            // one, until the setter is used again.
            get { return saveConfiguration ?? loadConfiguration; }
            set
            {
                loadConfiguration = value;
                // Looks only for a child named "Configuration" of the assigned document. Any
                // pending save state is dropped, so the getter returns exactly what was assigned.
                loadConfigurationNode = loadConfiguration?.Element(nameof(Configuration));
                saveConfiguration = null;
                saveConfigurationNode = null;
            }
        }

        /// <summary>
        /// Checks if the given instance is configurable and contains a key.
        /// </summary>
        /// <param name="instance">The instance to check</param>
        /// <param name="objectName">The object/element name as used by the channel</param>
        /// <param name="configKey">Gets the appropriate config key</param>
        /// <returns>True if configurable with <paramref name="configKey"/></returns>
        public static bool IsConfigurable(object instance, string objectName, out string configKey)
        {
            // The change-log key is "Config." plus the element name; for example objectName "Pump"
            // is stored under "Config.Pump".
            if (instance is ISerializeChangeLog changeLog && changeLog.TryGetChangeLogValue("Config." + objectName, out var key))
            {
                configKey = key.ToString();
                return true;
            }

            configKey = string.Empty;
            return false;
        }

        /// <summary>
        /// Allows the given instance to be configurable an stores the given key.
        /// </summary>
        /// <param name="instance">The instance to check</param>
        /// <param name="objectName">The object/element name as used by the channel</param>
        /// <param name="configKey">The config key to set</param>
        public static void MakeConfigurable(object instance, string objectName, string configKey)
        {
            if (!(instance is ISerializeChangeLog changeLog))
            {
                // Only ISerializeChangeLog instances can carry the key. A null instance also ends
                // up here, giving an empty type name in the message.
                throw new InvalidOperationException("Type " + instance?.GetType().Name + " is not configurable");
            }
            changeLog.SetChangeLogValue("Config." + objectName, configKey);
        }

        /// <summary>
        /// Allows the given instance to be configurable an stores the given key.
        /// </summary>
        /// <param name="instance">The instance to check</param>
        /// <param name="objectName">The object/element name as used by the channel</param>
        public static void MakeConfigurable(object instance, string objectName)
        {
            // The config key defaults to the element name itself.
            MakeConfigurable(instance, objectName, objectName);
        }

        /// <see cref="XmlProvider.BeforeDeserialize"/>
        public override void BeforeDeserialize(XmlSession session)
        {
            // Creates an empty Configuration node when the loaded document has none, so the keyed
            // lookups in Deserialize always have a node to search. It is attached only when a
            // loaded document exists.
            if (loadConfigurationNode == null)
            {
                loadConfigurationNode = new XElement(nameof(Configuration));
                loadConfiguration?.Add(loadConfigurationNode);
            }
            base.BeforeDeserialize(session);
        }

        /// <see cref="XmlProvider.BeforeSerialize"/>
        public override void BeforeSerialize(XmlSession session)
        {
            // Every serialization starts a new configuration document, so keys from a previous
            // save never collide with the new ones.
            saveConfiguration = new XDocument();
            saveConfigurationNode = new XElement(nameof(Configuration));
            saveConfiguration.Add(saveConfigurationNode);
            base.BeforeSerialize(session);
        }

        /// <see cref="XmlProvider.Deserialize"/>
        protected override XElement Deserialize(XContainer parent, string name, MetaObject metaObject, object instance)
        {
            var thisElement = base.Deserialize(parent, name, metaObject, instance);
            // Elements that already belong to the configuration document are returned unchanged.
            // Any other element with a Config attribute is replaced by the keyed element under the
            // Configuration node, which is null when the key is absent.
            if (thisElement != null && parent.Document != loadConfiguration)
            {
                var configAttr = thisElement.Attribute(ConfigIdentifier);
                if (configAttr != null)
                {
                    var configKey = configAttr.Value;

                    thisElement = loadConfigurationNode.Element(configKey);
                }
            }
            return thisElement;
        }

        /// <see cref="XmlProvider.Serialize"/>
        protected override XElement Serialize(XContainer parent, string name, MetaObject metaObject, object instance)
        {
            var thisElement = base.Serialize(parent, name, metaObject, instance);
            // Elements written into the configuration document itself are not redirected again, so
            // nested configurable objects do not loop back into it.
            if (parent.Document != saveConfiguration && IsConfigurable(instance, name, out var configKey))
            {
                var currentConfigKey = configKey;
                var configNumber = 1;
                var currentKeyNode = saveConfigurationNode.Element(currentConfigKey);
                // Duplicate keys get numbered suffixes starting at 2: "Pump", then "Pump2",
                // "Pump3"; "Pump1" is never produced.
                while (currentKeyNode != null)
                {
                    configNumber++;
                    currentConfigKey = string.Format("{0}{1}", configKey, configNumber);
                    currentKeyNode = saveConfigurationNode.Element(currentConfigKey);
                }
                var configAttribute = new XAttribute(ConfigIdentifier, currentConfigKey);
                thisElement.Add(configAttribute);

                currentKeyNode = new XElement(currentConfigKey);
                saveConfigurationNode.Add(currentKeyNode);
                // The inline element only keeps the Config attribute; the object's contents are
                // written into the returned configuration node instead.
                return currentKeyNode;
            }
            return thisElement;
        }

    }
}
