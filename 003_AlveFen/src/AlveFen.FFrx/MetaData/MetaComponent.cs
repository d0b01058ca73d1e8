/*
 * Describes a member that groups further columns, nested to any depth inside other components. The
 * constructor links each component into its parent's Children and records the full chain of
 * enclosing components in Path, outermost first. FindInstance follows that chain through an object
 * graph to reach the component's own value, and FormatName builds a column name by wrapping it in
 * each level's Prefix and Suffix. EnsureInstanceReference writes a located value back into its
 * parent when the member is a value type.
 */
using AlveFen.FFrx.Common.Attributes;
using System.Reflection;

namespace AlveFen.FFrx.MetaData
{
    public partial class MetaComponent : MetaObject
    {
        public readonly MetaEntity Entity;

        internal MetaComponent(MetaEntity entity, System.Reflection.MemberInfo memberInfo, MetaComponent component)
            : base(typeof(ComponentAttribute), memberInfo.DeclaringType, memberInfo, component)
        {
            Entity = entity;
            componentAttribute = (ComponentAttribute) metaAttribute;

            if (this.component != null)
                this.component.Children.Add(this);

            // The walk starts at the direct parent and inserts at index 0, so the outermost
            // ancestor ends up first: for C inside B inside A, Path is [A, B].
            for (var current = component; current != null; current = current.component)
                Path.Insert(0, current);
        }

        /// <summary>
        /// This is the number of enclosing components, so a top-level component has Depth 0.
        /// </summary>
        public int Depth
        {
            get { return Path.Count; }
        }
        public string Prefix { get { return componentAttribute.Prefix; } }
        public string Suffix { get { return componentAttribute.Suffix; } }

        public object FindInstance(object instance, out object parentInstance)
        {
            parentInstance = null;

            // Each step reads the next component's member from the previous object. A null at any
            // level stops the walk, returns null and leaves parentInstance null.
            if (Path.Count > 0)
            {
                foreach (var componentOnPath in Path)
                {
                    instance = componentOnPath.GetValue(instance, false);
                    if (instance == null)
                        break;
                }

                // After a full walk, instance is the direct parent's object, which becomes
                // parentInstance before this component's own value is read from it.
                if (instance != null)
                {
                    parentInstance = instance;
                    instance = GetValue(instance, false);
                }

                return instance;
            }

            // At top level, the object passed in is itself the parent.
            parentInstance = instance;
            return GetValue(instance, false);
        }

        public object FindInstance(object instance)
        {
            object parentInstance;
            return FindInstance(instance, out parentInstance);
        }

        public bool EnsureInstanceReference(object parentInstance, object instance)
        {
            // Reference-type members need no write-back and yield true. For value types, SetValue
            // stores the instance into parentInstance, and a null parent yields false.
            return !MemberType.IsValueType || 
                (parentInstance != null && SetValue(parentInstance, instance, false));
        }

        public string FormatName(string name)
        {
            var currentName = Prefix + name + Suffix;
            // Wraps outward level by level: with prefix "A" here and prefix "P", suffix "S" on the
            // parent, "Street" becomes "AStreet" and then "PAStreetS".
            return component == null ? currentName : component.FormatName(currentName);
        }
    }

    /// <summary>
    /// Pairs a component's metadata with one object instance of it.
    /// </summary>
    public class MetaComponentInstance
    {
        public readonly MetaComponent MetaComponent;
        public readonly object Instance;

        internal MetaComponentInstance(MetaComponent metaComponent, object instance)
        {
            MetaComponent = metaComponent;
            Instance = instance;
        }
    }
}
