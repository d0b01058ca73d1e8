/*
 * Keeps configuration values and sections in memory to meet the IConfig contract, with no storage
 * behind them. Each instance holds its own value dictionary and a cache of child sections.
 * GetSection creates a child on the first request and returns the same object after that, so
 * values written through a section can still be reached by asking the parent for it again.
 */
using System;
using System.Collections.Generic;
using System.Security;

namespace AlveFen.FFrx.Persistence.Config
{
    public class MockConfig : IConfig
    {
        private readonly object syncRoot = new object();
        private readonly Dictionary<string, MockConfig> sections = new Dictionary<string, MockConfig>();
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public MockConfig(string sectionName, ConfigScope scope, ConfigPermission permission)
        {
            Scope = scope;
            Permission = permission;
            SectionName = sectionName;
        }

        IConfigSection IConfigSection.Legacy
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
                return values.Keys;
            }
        }

        /// <summary>
        /// A new scope or permission gives a new instance with the same section name but with no
        /// values or sections, so nothing written earlier can be seen through it.
        /// </summary>
        public IConfig ChangeTo(ConfigScope newScope, ConfigPermission newPermission)
        {
            if (Scope == newScope && Permission == newPermission)
                return this;

            return new MockConfig(SectionName, newScope, newPermission);
        }

        public IConfigSection GetSection(string sectionName)
        {
            lock (syncRoot)
            {
                // The lock makes the look-up and the add one step, so two callers asking for a new
                // name at once share one section instead of hitting a duplicate-key error.
                if (sections.TryGetValue(sectionName, out MockConfig section))
                    return section;

                section = new MockConfig(sectionName, Scope, Permission);
                sections.Add(sectionName, section);

                return section;
            }
        }

        public void DeleteSection(string sectionName)
        {
            if (sections.TryGetValue(sectionName, out MockConfig _))
                sections.Remove(sectionName);
        }

        public object ReadValue(string name, object fallback = null)
        {
            if (values.ContainsKey(name))
                return values[name];

            return fallback;
        }

        public string ReadStringValue(string name, string fallback = null)
        {
            // Convert.ToString turns a missing value with a null fallback into an empty string,
            // not null.
            return Convert.ToString(ReadValue(name, fallback));
        }

        public int ReadIntValue(string name, int fallback = 0)
        {
            // The fallback is boxed and converted back, and a stored string such as "12" is parsed
            // to 12.
            return Convert.ToInt32(ReadValue(name, fallback));
        }

        public void WriteValue(string name, object value)
        {
            values[name] = value;
        }

        public void DeleteValue(string name)
        {
            values.Remove(name);
        }
    }
}
