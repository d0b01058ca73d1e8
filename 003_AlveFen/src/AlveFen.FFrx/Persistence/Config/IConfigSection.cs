/*
 * Named node of a configuration tree. It holds named values and subsections, reports its scope and
 * permission, and links to a Legacy section. Read methods take a fallback parameter that defaults
 * to null, or to zero for ints.
 */
using System.Collections.Generic;

namespace AlveFen.FFrx.Persistence.Config
{
    public interface IConfigSection
    {
        ConfigScope Scope { get; }
        ConfigPermission Permission { get; }
        string SectionName { get; }
        IEnumerable<string> ValueNames { get; }

		IConfigSection Legacy { get; }
		IConfigSection GetSection(string sectionName);
        void DeleteSection(string sectionName);
        void WriteValue(string name, object value);
        object ReadValue(string name, object fallback = null);
		string ReadStringValue(string name, string fallback = null);
        int ReadIntValue(string name, int fallback = 0);
        void DeleteValue(string name);
    }
}
