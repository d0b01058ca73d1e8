/*
 * Keeps a static registry from tag names to types and creates tag instances by name. Names are
 * made to end in "Tag" both when registering and when looking up, so "Format" and "FormatTag"
 * resolve to the same entry.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace AlveFen.FFrx.Binding
{
    public static class BindingTagFactory
    {
        private static Dictionary<string, Type> registered = new Dictionary<string, Type>();

        public static void RegisterTag(Type type)
        {
            string tagname = type.Name;
            if (!tagname.EndsWith("Tag"))
                tagname += "Tag";
            // Dictionary.Add throws if the same normalized name is registered twice, for example
            // by scanning one assembly twice.
            registered.Add(tagname, type);
        }

        public static void RegisterTags(Assembly assembly)
        {
            foreach (Type type in assembly.GetTypes())
            {
                if (typeof(IBindingTag).IsAssignableFrom(type))
                    RegisterTag(type);
            }
        }

        public static IBindingTag CreateTag(string name)
        {
            if (!name.EndsWith("Tag"))
                name += "Tag";
            Type type;
            if (!registered.TryGetValue(name, out type))
                throw new InvalidOperationException(string.Format("Binding tag with name {0} is not registered.", name));
            return Activator.CreateInstance(type) as IBindingTag ?? throw new InvalidOperationException(string.Format("Binding tag with name {0} do not implement 'IBindingTag'.", name));
        }
    }
}
