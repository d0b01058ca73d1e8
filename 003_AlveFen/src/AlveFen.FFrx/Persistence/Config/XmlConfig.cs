/*
 * Stores configuration in one XML file. The file has a Configuration element that holds a Global
 * element and a Users element, with one child per formatted user name under Users; sections are
 * nested elements under the chosen scope node. The first root owns the loaded XDocument and its
 * last-write time. Sections, and roots made by ChangeTo, share its lock and pass Invalidate and
 * Save up to it, so they all work on one in-memory document. Each read or write first calls
 * Invalidate, which drops the document when the file changed on disk, and then walks PopulateNode
 * down from the root, creating elements only when forced. An optional Legacy section serves as an
 * older store: values missing here are read from it, copied into the XML when writable, and
 * removed from it once written here.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace AlveFen.FFrx.Persistence.Config
{
    public class XmlConfig : IConfig
    {
        /// <summary>
        /// One lock object is created by the first root and handed to every section and changed
        /// root, so all of them take turns on the same document.
        /// </summary>
        private readonly object syncRoot;
        private XDocument file;
        /// <summary>
        /// The last write time seen at load or save. Invalidate compares it with the file to detect
        /// changes made from outside.
        /// </summary>
        private DateTime fileDate;

        private readonly Dictionary<string, XmlConfig> sections = new Dictionary<string, XmlConfig>();

        public XmlConfig(string fileName, string userName, ConfigScope scope, ConfigPermission permission,
            IConfigSection legacy = null)
        {
            syncRoot = new object();

            IsRoot = true;

            FileName = fileName;
            UserName = userName;

            Scope = scope;
            Permission = permission;

            Legacy = legacy;
        }

        /// <summary>
        /// Used for sections (isRoot false, added to the parent's cache) and for roots from
        /// ChangeTo (isRoot true, with Parent set so they share the file but keep their own scope
        /// node).
        /// </summary>
        private XmlConfig(XmlConfig parent, bool isRoot, string sectionName,
            ConfigScope scope, ConfigPermission permission, IConfigSection legacy)
        {
            syncRoot = parent.syncRoot;
            Parent = parent;

            IsRoot = isRoot;

            FileName = parent.FileName;
            UserName = parent.UserName;

            Scope = scope;
            Permission = permission;
            SectionName = sectionName;

            Legacy = legacy;

            if (!IsRoot)
                parent.sections.Add(SectionName, this);
        }

        public XmlConfig Parent
        {
            get;
        }

        public bool IsRoot
        {
            get;
        }

        public string FileName
        {
            get;
        }

        public string UserName
        {
            get;
        }

        public ConfigScope Scope
        {
            get;
        }

        public ConfigPermission Permission
        {
            get;
        }

        public string SectionName
        {
            get;
        }

        public IEnumerable<string> ValueNames
        {
            get
            {
                // Elements with empty text count as absent, as in ReadValue. Union also removes
                // names found in both the XML and the legacy section.
                return (PopulateNode(false)?.Elements() ?? new XElement[0])
                    .Where(e => !string.IsNullOrEmpty(e.Value))
                    .Select(e => e.Name.LocalName)
                    .Union(Legacy?.ValueNames ?? new string[0]);
            }
        }

        public IConfigSection Legacy
        {
            get;
        }

        public IConfig ChangeTo(ConfigScope newScope, ConfigPermission newPermission)
        {
            if (Scope == newScope && Permission == newPermission)
                return this;

            // a section changes with its root: the same path in the root's document, under the new scope
            if (!IsRoot)
                return (IConfig)Parent.ChangeTo(newScope, newPermission).GetSection(SectionName);

            // The legacy store changes along with the root when it supports ChangeTo. Otherwise
            // the same legacy section is kept.
            return new XmlConfig(this, true, SectionName, newScope, newPermission,
                (Legacy as IConfig)?.ChangeTo(newScope, newPermission) ?? Legacy);
        }

        public IConfigSection GetSection(string sectionName)
        {
            XmlConfig section;

            lock (syncRoot)
            {
                if (sections.TryGetValue(sectionName, out section))
                    return section;

                // The constructor adds the new section to this cache, so the add happens under the
                // lock.
                section = new XmlConfig(this, false, sectionName, Scope, Permission, Legacy?.GetSection(sectionName));
            }

            return section;
        }

        public void DeleteSection(string sectionName)
        {
            var fallbackName = sectionName;
            // The cache and the legacy store use the raw name, and only the XML element uses the
            // formatted one.
            sectionName = FormatXElementName(sectionName);
            lock (syncRoot)
            {
                if (sections.TryGetValue(fallbackName, out XmlConfig _))
                    sections.Remove(fallbackName);

                Invalidate();
                var scopeNode = PopulateNode(false);

                if (scopeNode == null)
                    return;

                XElement node = scopeNode.Element(sectionName);

                if (node != null)
                {
                    node.Remove();
                    Save();
                }

                // A writable legacy store is cleared too, even when the XML held no such section.
                if (Legacy != null && Legacy.Permission == ConfigPermission.ReadWrite)
                    Legacy.DeleteSection(fallbackName);
            }
        }

        public object ReadValue(string name, object fallback = null)
        {
            var fallbackName = name;
            name = FormatXElementName(name);
            lock (syncRoot)
            {
                Invalidate();
                var node = PopulateNode(false)?.Element(name);

                // Legacy is asked only when no element exists. An existing empty element returns
                // the fallback without asking it.
                if (node is null && Legacy != null)
                {
                    var legacyValue = Legacy.ReadValue(fallbackName);

                    // On a writable config a legacy value is copied into the XML. That also
                    // deletes it from a writable legacy store, so the next read finds it here.
                    if (legacyValue != null && Permission == ConfigPermission.ReadWrite)
                        WriteValueInternal(fallbackName, legacyValue);

                    fallback = legacyValue ?? fallback;
                }

                // an empty node holds no value (a null written), as in ValueNames
                return string.IsNullOrEmpty(node?.Value) ? fallback : node.Value;
            }
        }

        public string ReadStringValue(string name, string fallback = null)
        {
            object value = ReadValue(name, fallback);

            // Unlike Convert.ToString, a missing value gives back the given fallback, which may be
            // null.
            if (value == null)
                return fallback;

            return value.ToString();
        }

        public int ReadIntValue(string name, int fallback = 0)
        {
            // Values come back from the XML as text, so an element holding "12" converts to 12.
            // The int fallback is used only when nothing is stored here or in the legacy store.
            return Convert.ToInt32(ReadValue(name, fallback));
        }

        public void WriteValue(string name, object value)
        {
            lock (syncRoot)
            {
                if (Permission != ConfigPermission.ReadWrite)
                    throw new ConfigPermissionException("config is readonly");

                WriteValueInternal(name, value);
            }
        }

        public void DeleteValue(string name)
        {
            // The check comes before any file access, so a read-only config throws even when the
            // value does not exist.
            if (Permission != ConfigPermission.ReadWrite)
                throw new ConfigPermissionException("config is read only");

            var fallbackName = name;
            name = FormatXElementName(name);

            lock (syncRoot)
            {
                Invalidate();
                var scopeNode = PopulateNode(false);

                if (scopeNode == null)
                    return;

                XElement node = scopeNode.Element(name);

                if (node != null)
                {
                    node.Remove();

                    // the empty node goes; the legacy section may still hold values not yet moved here
                    if (!scopeNode.HasElements && !IsRoot)
                        scopeNode.Remove();

                    Save();
                }

                // This runs whether or not the element existed, so a value still held only in the
                // legacy store is removed as well.
                if (Legacy != null && Legacy.Permission == ConfigPermission.ReadWrite)
                    Legacy.DeleteValue(fallbackName);
            }
        }

        /// <summary>
        /// Names that are already valid NCNames pass unchanged. Otherwise a leading non-letter gets
        /// an 'n' prefix, spaces and underscores become '_', and other non-alphanumeric characters
        /// become 'c' followed by their decimal code. So "a:b" becomes "ac58b" and "1 a" becomes
        /// "n1_a". Because "a b" and "a_b" both end as "a_b", they address the same element.
        /// </summary>
        private string FormatXElementName(string name)
        {
            try
            {
                return XmlConvert.VerifyNCName(name);
            }
            catch (XmlException)
            {
                var builder = new StringBuilder();

                if (!char.IsLetter(name[0]))
                {
                    builder.Append('n');
                }

                foreach (var c in name)
                {
                    if (c == ' ' || c == '_')
                        builder.Append('_');
                    else if (!char.IsLetterOrDigit(c))
                    {
                        builder.Append('c');
                        builder.Append((int)c);
                    }
                    else
                        builder.Append(c);
                }

                try
                {
                    return XmlConvert.VerifyNCName(builder.ToString());
                }
                catch (Exception ex)
                {
                    // A name that still fails is reported with its original text.
                    throw new XmlException("Error write or read node '" + name + "' to or from xml config", ex);
                }
            }
        }

        private XElement PopulateConfigurationNode(bool force)
        {
            // A root made by ChangeTo reuses the first root's document instead of loading the file
            // again.
            if (IsRoot && Parent != null)
                return Parent.PopulateConfigurationNode(force);

            bool newFile = false;

            // The document is loaded once and kept until Invalidate sees that the file has
            // changed.
            if (file == null)
            {
                if (File.Exists(FileName))
                {
                    file = XDocument.Load(FileName);
                    fileDate = File.GetLastWriteTime(FileName);
                }
                else
                {
                    // Without force a missing file reads as empty and nothing is created on disk.
                    if (!force)
                        return null;

                    file = new XDocument
                    {
                        Declaration = new XDeclaration("1.0", null, null),
                    };
                    newFile = true;
                }
            }

            XElement configurationNode = file.Element("Configuration");

            if (configurationNode == null)
            {
                if (!force)
                    return null;

                configurationNode = new XElement("Configuration");
                file.Add(configurationNode);
            }

            // A newly created file is written at once, so it exists before its access rules are
            // set.
            if (newFile)
            {
                Save();

                if (OperatingSystem.IsWindows()) // file ACLs exist on Windows only
                {
                    FileSecurity fileSecurity = new FileInfo(FileName).GetAccessControl();
                    // Grants the built-in Users group full control of the file, so processes of
                    // other local users can write to it as well.
                    fileSecurity.AddAccessRule(new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null), FileSystemRights.FullControl, AccessControlType.Allow));
                    new FileInfo(FileName).SetAccessControl(fileSecurity);
                }
            }

            return configurationNode;
        }

        private XElement PopulateScopeNode(bool force)
        {
            var cfgNode = PopulateConfigurationNode(force);

            if (cfgNode is null && !force)
                return null;

            if (cfgNode is null)
                throw new InvalidOperationException("Configuration node not assigned");

            XElement result;

            // Example: global values live under Configuration/Global, and user values under
            // Configuration/Users/ followed by the formatted user name.
            switch (Scope)
            {
                case ConfigScope.Global:
                    result = cfgNode.Element("Global");
                    if (result == null)
                    {
                        if (!force)
                            return null;

                        result = new XElement("Global");
                        cfgNode.Add(result);
                    }
                    break;
                case ConfigScope.User:
                    XElement list = cfgNode.Element("Users");
                    if (list == null)
                    {
                        if (!force)
                            return null;

                        list = new XElement("Users");
                        cfgNode.Add(list);
                    }
                    string userName = FormatXElementName(UserName);
                    result = list.Element(userName);
                    if (result == null)
                    {
                        if (!force)
                            return null;

                        result = new XElement(userName);
                        list.Add(result);
                    }
                    break;
                default:
                    throw new InvalidOperationException("Unknown scope");
            }

            return result;
        }

        private XElement PopulateNode(bool force)
        {
            lock (syncRoot)
            {
                if (IsRoot)
                    return PopulateScopeNode(force);

                // Sections find their element through the parent chain, so a section two levels
                // deep sits two elements below the scope node.
                var pathNode = Parent.PopulateNode(force);
                if (pathNode == null & force)
                    return null;

                string path = FormatXElementName(SectionName);
                var node = pathNode?.Element(path);

                // Missing elements are created only when forced. Reads stop at the first missing
                // level and return null.
                if (node == null)
                {
                    if (!force)
                        return null;

                    node = new XElement(path);
                    pathNode.Add(node);
                }

                return node;
            }
        }

        private void WriteValueInternal(string name, object value)
        {
            var fallbackName = name;
            name = FormatXElementName(name);
            Invalidate();
            var section = PopulateNode(true);

            var node = section.Element(name);

            if (node == null)
            {
                node = new XElement(name);
                section.Add(node);
            }

            // A null value is stored as empty text, which reads back as absent.
            var text = value != null ? value.ToString() : string.Empty;
            // An unchanged value skips the save and leaves the legacy store untouched.
            if (text == node.Value)
                return;

            node.Value = text;
            Save();

            // Once the new value is saved here, the copy in a writable legacy store is removed so
            // reads stop falling back to it.
            if (Legacy != null && Legacy.Permission == ConfigPermission.ReadWrite)
                Legacy.DeleteValue(fallbackName);
        }

        private void Invalidate()
        {
            // Only the topmost instance holds the document, so sections and changed roots pass the
            // call upward.
            if (Parent != null)
            {
                Parent.Invalidate();
                return;
            }

            if (file != null)
            {
                DateTime lastWrite = File.GetLastWriteTime(FileName);

                // Example: another process saves the file, so its time differs from fileDate. The
                // cached document is dropped, and the next PopulateConfigurationNode loads it
                // again.
                if (fileDate != lastWrite)
                {
                    file = null;
                    fileDate = DateTime.MinValue;
                }
            }
        }

        private void Save()
        {
            if (Parent != null)
            {
                Parent.Save();
                return;
            }

            if (file != null)
            {
                file.Save(FileName);
                // Recording the new time after saving keeps this instance's own writes from
                // causing a reload.
                fileDate = File.GetLastWriteTime(FileName);
            }
        }
    }
}
