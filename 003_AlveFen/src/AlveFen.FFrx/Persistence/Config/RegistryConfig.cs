/*
 * Stores configuration in the Windows registry, with global scope under the local machine hive and
 * user scope under the current user hive. A root instance opens rootPath joined to its section
 * name. Each section from GetSection is cached and opens its own name beneath the key its parent
 * opens, so every read or write walks the chain of parents down from the base key.
 * PopulateRegistryKey is the one place where keys are opened and, when forced, created. It is also
 * where access failures can permanently lower the scope to user, or the permission to read, before
 * it retries. Callers dispose each key it returns.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace AlveFen.FFrx.Persistence.Config
{
    public class RegistryConfig : IConfig
    {
        private readonly string rootPath;

        /// <summary>
        /// When true, an access failure on a read-write key is retried as read-only. Sections copy
        /// this flag and fallbackScope from their parent.
        /// </summary>
        private readonly bool fallbackPermission;
        private readonly bool fallbackScope;
        private readonly RegistryConfig parent;

        private readonly object syncRoot = new object();
        private readonly Dictionary<string, RegistryConfig> sections = new Dictionary<string, RegistryConfig>();

        public RegistryConfig(string rootPath, string sectionName,
            ConfigScope scope, ConfigPermission permission,
            bool fallbackScope = false, bool fallbackPermission = false)
        {
            IsRoot = true;

            this.rootPath = rootPath;
            this.fallbackScope = fallbackScope;
            this.fallbackPermission = fallbackPermission;

            Scope = scope;
            Permission = permission;
            SectionName = sectionName;
        }

        /// <summary>
        /// Sections have no rootPath of their own and take the parent's scope and permission as
        /// they stand at creation.
        /// </summary>
        private RegistryConfig(RegistryConfig parent, string sectionName)
        {
            this.parent = parent;
            this.fallbackScope = parent.fallbackScope;
            this.fallbackPermission = parent.fallbackPermission;

            Scope = parent.Scope;
            Permission = parent.Permission;
            SectionName = sectionName;
        }

        IConfigSection IConfigSection.Legacy
        {
            get;
        }

        public bool IsRoot
        {
            get;
        }

        public ConfigScope Scope
        {
            get;
            private set;
        }

        public ConfigPermission Permission
        {
            get;
            private set;
        }

        public string SectionName
        {
            get;
        }

        public IEnumerable<string> ValueNames
        {
            get
            {
                using RegistryKey pathKey = PopulateRegistryKey(false);
                // A key that does not exist yet gives an empty list instead of null.
                return pathKey?.GetValueNames() ?? new string[0];
            }
        }

        public IConfig ChangeTo(ConfigScope newScope, ConfigPermission newPermission)
        {
            if (Scope == newScope && Permission == newPermission)
                return this;

            // a section has no root path of its own: it changes with its root
            if (!IsRoot)
                return (IConfig)parent.ChangeTo(newScope, newPermission).GetSection(SectionName);

            // Only a root builds a new object, and its new sections are created again through
            // GetSection on demand.
            return new RegistryConfig(rootPath, SectionName, newScope, newPermission, fallbackScope, fallbackPermission);
        }

        public IConfigSection GetSection(string sectionName)
        {
            lock (syncRoot)
            {
                RegistryConfig section;

                if (sections.TryGetValue(sectionName, out section))
                    return section;

                section = new RegistryConfig(this, sectionName);
                sections.Add(sectionName, section);

                return section;
            }
        }

        public void DeleteSection(string sectionName)
        {
            // The cached section object is dropped first, so a later GetSection with this name
            // builds a fresh one.
            if (sections.TryGetValue(sectionName, out RegistryConfig _))
                sections.Remove(sectionName);

            using RegistryKey pathKey = PopulateRegistryKey(false);

            // Only an existing subkey is deleted, together with everything below it. With no key
            // or no such subkey the call does nothing.
            if (pathKey?.OpenSubKey(sectionName) != null)
            {
                pathKey.DeleteSubKeyTree(sectionName);
            }
        }

        public object ReadValue(string name, object fallback = null)
        {
            using RegistryKey pathKey = PopulateRegistryKey(false);

            if (pathKey == null)
                return fallback;

            // GetValue returns the fallback when the key exists but the value does not.
            return pathKey.GetValue(name, fallback);
        }

        public string ReadStringValue(string name, string fallback = null)
        {
            return Convert.ToString(ReadValue(name, fallback));
        }

        public int ReadIntValue(string name, int fallback = 0)
        {
            return Convert.ToInt32(ReadValue(name, fallback));
        }

        public void WriteValue(string name, object value)
        {
            using RegistryKey pathKey = PopulateRegistryKey(true);

            // Passing true creates the key and any missing parent keys, so the first write builds
            // the whole path.
            pathKey.SetValue(name, value);
        }

        public void DeleteValue(string name)
        {
            using RegistryKey pathKey = PopulateRegistryKey(false);

            if (pathKey?.GetValue(name) != null)
            {
                pathKey.DeleteValue(name);

                // Once the last value is gone and no subkeys remain, a section asks its parent to
                // remove its now empty key. The root key is kept.
                if (pathKey.SubKeyCount == 0 && pathKey.ValueCount == 0 && !IsRoot)
                    parent.DeleteSection(SectionName);
            }
        }

        private RegistryKey PopulateRegistryKey(bool force)
        {
            RegistryKey key = null;

            try
            {
                bool write = Permission == ConfigPermission.ReadWrite;
                var registryRoot = Scope == ConfigScope.Global ? RegistryHive.LocalMachine : RegistryHive.CurrentUser;
                // On a 64-bit system the 64-bit view is opened, so 32-bit processes are not
                // redirected to other keys.
                var registryView = Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32;
                string path = SectionName;

                // Example: rootPath A\B and section C give A\B\C. A section D of that root opens D
                // under that key, which means A\B\C\D.
                if (IsRoot)
                    path = rootPath + @"\" + path;

                using RegistryKey root = parent != null ? parent.PopulateRegistryKey(force) :
                    RegistryKey.OpenBaseKey(registryRoot, registryView);

                // A section gets its base key from the parent's recursive call with the same force
                // flag, so missing parent keys are created too.
                key = root?.OpenSubKey(path, write);

                // Without force a missing key gives null, and every reader treats that as empty.
                if (key is null && !force)
                    return null;

                if (key is null)
                    key = root?.CreateSubKey(path);
            }
            catch (Exception ex)
            {
                // Only access-denied errors are retried. The new Scope or Permission stays for
                // later calls on this instance. Each fallback runs at most once, because its
                // condition no longer holds after the change.
                if (ex is System.Security.SecurityException || ex is UnauthorizedAccessException)
                {
                    if (Scope == ConfigScope.Global && fallbackScope)
                    {
                        Scope = ConfigScope.User;

                        return PopulateRegistryKey(force);
                    }
                    else if (Permission == ConfigPermission.ReadWrite && fallbackPermission)
                    {
                        Permission = ConfigPermission.Read;

                        return PopulateRegistryKey(force);
                    }
                }

                // Any other exception, or an access error with no fallback left, is rethrown
                // unchanged.
                throw;
            }

            return key;
        }
    }
}
