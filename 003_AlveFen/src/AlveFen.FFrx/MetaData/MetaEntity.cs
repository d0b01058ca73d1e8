/*
 * Builds a reflected metadata model of one .NET type and answers queries against it. The
 * constructor walks the type's interfaces, fields and properties, including those of nested
 * components, and attaches column, reference, component and discriminator-column objects to one
 * ordered list. Query methods filter that list by kind and usage, and name lookups go through a
 * cache. The polymorphic methods use the discriminator column and the session's entity registry to
 * find a master entity and merge columns and references across every entity that shares it.
 * CreateInstance builds an object of the type, runs its create hooks, notifies the session and
 * applies initial values.
 */
using AlveFen.FFrx.Common;
using AlveFen.FFrx.Common.Attributes;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace AlveFen.FFrx.MetaData
{
    [Entity("", MetaUsage.All)]
    [DiscriminatorValue("Entity", MetaUsage.All)]
    public class MetaEntity : MetaObject
    {
        #region private fields

        /// <summary>
        /// Holds attached objects in attach order, which follows the reflection order in
        /// ReflectDetails; every kind-specific query filters this list, and "first" lookups depend
        /// on this order.
        /// </summary>
        [OneToMany("", "", false, MetaUsage.All)]
        private readonly List<MetaObject> objects = new List<MetaObject>();
        /// <summary>
        /// Caches the first object found per name, whatever its kind or usage, and also stores null
        /// for names that were not found; entries are never removed.
        /// </summary>
        private readonly Dictionary<string, MetaObject> objectsByName = new Dictionary<string, MetaObject>();
        /// <summary>
        /// Filled by ReflectInterface of other entities: each concrete, non-abstract entity
        /// implementing this entity's interface type adds itself here, so CreateInstance on an
        /// interface entity can delegate to it.
        /// </summary>
        private readonly List<MetaEntity> implementingEntities = new List<MetaEntity>();

        #endregion private fields

        #region public fields

        public readonly MetaSession Session;

        [OneToOne("Attribute", false, MetaUsage.All)]
        protected readonly EntityAttribute entityAttribute;

        #endregion public fields

        #region constructors

        /// <summary>
        /// Session is assigned before ReflectDetails because reflecting interfaces registers and
        /// looks up entities through it; metaAttribute is set by the base constructor from the
        /// EntityAttribute type passed up.
        /// </summary>
        internal MetaEntity(MetaSession session, Type declaringType)
            : base(typeof(EntityAttribute), declaringType, null, null)
        {
            Session = session;

            entityAttribute = (EntityAttribute)metaAttribute;

            ReflectDetails();
        }

        #endregion constructors

        #region public properties

        [XmlAttribute]
        [Column("", XtDataType.String, 0, 0, false, false, true, MetaUsage.All)]
        public string MemberName => DeclaringType.FullName;

        #endregion public properties

        #region public methods

        /// <summary>
        /// Returns a deferred query, so objects attached later still appear when the result is
        /// enumerated again.
        /// </summary>
        public IEnumerable<T> Objects<T>(MetaUsage usage = MetaUsage.All) where T : MetaObject
        {
            return from o in objects where o is T && o.SupportUsage(usage) select (T)o;
        }

        public IEnumerable<MetaObject> Objects(MetaUsage usage = MetaUsage.All)
        {
            return Objects<MetaObject>(usage);
        }

        public T ObjectByName<T>(string name, MetaUsage usage = MetaUsage.All) where T : MetaObject
        {
            if (TryGetObjectByName<T>(name, out var result, usage))
            {
                return result;
            }

            throw new InvalidOperationException($"Object with Name {name} not found!");
        }

        public MetaObject ObjectByName(string name, MetaUsage usage = MetaUsage.All)
        {
            return ObjectByName<MetaObject>(name, usage);
        }

        /// <summary>
        /// The cache key is the name alone: the first attached object with that name is cached, and
        /// only then are usage and T checked. If a reference named "Owner" was attached before a
        /// column "Owner", a column lookup for "Owner" returns false. A null name makes the
        /// dictionary throw ArgumentNullException.
        /// </summary>
        public bool TryGetObjectByName<T>(string name, out T result, MetaUsage usage = MetaUsage.All)
            where T : MetaObject
        {
            result = default;
            if (!objectsByName.TryGetValue(name, out var r))
            {
                r = Objects(MetaUsage.All).FirstOrDefault(o => o.Name == name);
                objectsByName.Add(name, r);
            }

            if (r != null && r.SupportUsage(usage))
            {
                result = r as T;
            }

            return result != null;
        }

        public bool TryGetObjectByName(string name, out MetaObject result, MetaUsage usage = MetaUsage.All)
        {
            return TryGetObjectByName<MetaObject>(name, out result, usage);
        }

        /// <summary>
        /// Returns this when there is no discriminator column; otherwise it prefers the first
        /// interface that carries DiscriminatorColumnAttribute and is known to the session, then
        /// falls back to the base-class chain. For C : B : A, where A and B carry the attribute and
        /// both are registered, the loop ends at A and returns A's entity.
        /// </summary>
        public MetaEntity MasterEntity(MetaUsage usage = MetaUsage.All)
        {
            if (DiscriminatorColumn(usage) == null)
            {
                // This is no polymorphic entity
                return this;
            }

            // Look for polymorphic interface
            foreach (var type in DeclaringType.GetInterfaces())
            {
                if (FindAttribute(type, typeof(DiscriminatorColumnAttribute), true) != null &&
                    Session.TryGetEntity(type, out var res, usage))
                {
                    return res;
                }
            }

            // Look for polymorphic base class
            var lastFound = this;
            var t = DeclaringType.GetBaseType();
            // The walk stops at the first base type without the attribute, so polymorphic
            // ancestors above a gap are not reached.
            while (t != null && FindAttribute(t, typeof(DiscriminatorColumnAttribute), true) != null)
            {
                if (Session.TryGetEntity(t, out var res, usage))
                {
                    lastFound = res;
                }

                t = t.GetBaseType();
            }

            return lastFound;
        }

        /// <summary>
        /// For a polymorphic entity, each column name is taken once, from the first entity in
        /// DiscriminatorEntities that has it, and the merged set is sorted by SortOrder; otherwise
        /// the entity's own Columns are returned.
        /// </summary>
        public IEnumerable<MetaBaseColumn> MasterColumns(MetaUsage usage = MetaUsage.All)
        {
            if (DiscriminatorColumn(usage) != null)
            {
                // This is a polymorphic entity: let's get all columns
                var res = new Dictionary<string, MetaBaseColumn>();
                foreach (var e in DiscriminatorEntities(usage))
                {
                    foreach (var c in e.Columns(usage))
                    {
                        if (!res.ContainsKey(c.Name))
                        {
                            res.Add(c.Name, c);
                        }
                    }
                }

                return res.Values.OrderBy(c => c.SortOrder);
            }

            return Columns(usage);
        }

        /// <summary>
        /// Same merge as MasterColumns, keyed by reference name, but the result is left in
        /// dictionary order with no sorting.
        /// </summary>
        public IEnumerable<MetaReference> MasterReferences(MetaUsage usage = MetaUsage.All)
        {
            if (DiscriminatorColumn(usage) != null)
            {
                // This is a polymorphic entity: let's get all references
                var res = new Dictionary<string, MetaReference>();
                foreach (var e in DiscriminatorEntities(usage))
                {
                    foreach (var c in e.References(usage))
                    {
                        if (!res.ContainsKey(c.Name))
                        {
                            res.Add(c.Name, c);
                        }
                    }
                }

                return res.Values;
            }

            return References(usage);
        }

        /// <summary>
        /// Selects every session entity whose MasterEntity is the entity that owns this
        /// discriminator column, so all members of one polymorphic family share the same result; a
        /// non-polymorphic entity gets an empty array.
        /// </summary>
        public IEnumerable<MetaEntity> DiscriminatorEntities(MetaUsage usage = MetaUsage.All)
        {
            var dc = DiscriminatorColumn(usage);
            if (dc != null)
            {
                return Session.Entities(usage).Where(e => e.MasterEntity(usage) == dc.Entity);
            }

            return new MetaEntity[] { };
        }

        public MetaDiscriminatorColumn DiscriminatorColumn(MetaUsage usage = MetaUsage.All)
        {
            return Objects<MetaDiscriminatorColumn>(usage).FirstOrDefault();
        }

        /// <summary>
        /// Because IsAssignableFrom is used, this also includes entities whose types implement this
        /// entity's interface type, not only subclasses.
        /// </summary>
        public IEnumerable<MetaEntity> DerivedEntities(MetaUsage usage = MetaUsage.All)
        {
            // Look if there are entities derivd from this
            return Session.Entities(usage).Where(e => e != this && DeclaringType.IsAssignableFrom(e.DeclaringType));
        }

        /// <summary>
        /// Combines the entity's own columns with the join columns of its references, skipping any
        /// join column whose name matches an own column. Union also drops duplicate objects, and
        /// the result is sorted by ascending SortOrder; MetaJoinColumn reports 3.
        /// </summary>
        public IEnumerable<MetaBaseColumn> Columns(MetaUsage usage = MetaUsage.All)
        {
            return Objects<MetaBaseColumn>(usage)
                .Union(References(usage).SelectMany(o =>
                    o.JoinColumns(usage).Cast<MetaBaseColumn>().Where(c =>
                        Objects<MetaBaseColumn>(usage).FirstOrDefault(cfind => cfind.Name == c.Name) == null)))
                .OrderBy(c => c.SortOrder);
        }

        public MetaBaseColumn ColumnByName(string name, MetaUsage usage = MetaUsage.All)
        {
            if (TryGetColumnByName(name, out var result, usage))
            {
                return result;
            }

            throw new InvalidOperationException($"Column with Name {name} not found!");
        }

        /// <summary>
        /// Goes through the name cache over the attached objects only, unlike Columns, which also
        /// adds reference join columns; a name held first by a non-column object yields false.
        /// </summary>
        public bool TryGetColumnByName(string name, out MetaBaseColumn result, MetaUsage usage = MetaUsage.All)
        {
            return TryGetObjectByName(name, out result, usage);
        }

        /// <summary>
        /// A linear scan over Columns, so join columns contributed by references can match as well.
        /// </summary>
        public bool TryGetColumnByMemberInfo(MemberInfo memberInfo, out MetaBaseColumn result,
            MetaUsage usage = MetaUsage.All)
        {
            result = Columns(usage).FirstOrDefault(c => c.MemberInfo == memberInfo);
            return result != null;
        }

        public bool ColumnExists(string name, MetaUsage usage = MetaUsage.All)
        {
            return TryGetColumnByName(name, out _, usage);
        }

        public IEnumerable<MetaBaseColumn> KeyColumns(MetaUsage usage = MetaUsage.All)
        {
            return Columns(usage).Where(o => o.InKey);
        }

        /// <summary>
        /// Returns null both when there are no key columns and when the key has several columns; a
        /// key of Id alone returns Id.
        /// </summary>
        public MetaBaseColumn KeyColumn(MetaUsage usage = MetaUsage.All)
        {
            if (KeyColumns(usage).Count() == 1)
            {
                return KeyColumns(usage).Single();
            }

            return null;
        }

        public IEnumerable<MetaReference> References(MetaUsage usage = MetaUsage.All)
        {
            return Objects<MetaReference>(usage);
        }

        /// <summary>
        /// Flattens each reference's instances for the given object into reference/item pairs; a
        /// null refWhere keeps every reference.
        /// </summary>
        public IEnumerable<MetaReferenceInstance> ReferenceInstances(object instance,
            MetaUsage usage = MetaUsage.All, Func<MetaReference, bool> refWhere = null)
        {
            return from o in References(usage).Where(o => refWhere == null || refWhere(o))
                   from item in o.GetReferenceInstances(instance).Cast<object>()
                   select new MetaReferenceInstance(o, item);
        }

        public IEnumerable<MetaReferenceInstance> ActiveReferenceInstances(object instance,
            MetaUsage usage = MetaUsage.All, Func<MetaReference, bool> refWhere = null)
        {
            return from o in References(usage).Where(o => refWhere == null || refWhere(o))
                   from item in o.GetActiveReferenceInstances(instance).Cast<object>()
                   select new MetaReferenceInstance(o, item);
        }

        public MetaReference ReferenceByName(string name, MetaUsage usage = MetaUsage.All)
        {
            if (TryGetReferenceByName(name, out var result, usage))
            {
                return result;
            }

            throw new InvalidOperationException($"Reference with Name {name} not found!");
        }

        public bool TryGetReferenceByName(string name, out MetaReference result, MetaUsage usage = MetaUsage.All)
        {
            return TryGetObjectByName(name, out result, usage);
        }

        public MetaReference ReferenceByType(Type type, MetaUsage usage = MetaUsage.All)
        {
            if (TryGetReferenceByType(type, out var result, usage))
            {
                return result;
            }

            throw new InvalidOperationException($"Reference with Type {type.Name} not found!");
        }

        /// <summary>
        /// Composite references sort first, since true orders above false in descending order, so a
        /// composite reference wins when several references accept the type.
        /// </summary>
        public bool TryGetReferenceByType(Type type, out MetaReference reference, MetaUsage usage = MetaUsage.All)
        {
            reference = (from r in References(usage).OrderByDescending(r => r.Composite) where r.ReferenceType.IsAssignableFrom(type) select r).FirstOrDefault();
            return reference != null;
        }

        /// <summary>
        /// A non-empty referenceName takes precedence and throws if no such reference exists;
        /// otherwise the lookup is by the instance's runtime type.
        /// </summary>
        public MetaReference ReferenceForInstanceType(object instance, string referenceName = "",
            MetaUsage usage = MetaUsage.All)
        {
            if (!string.IsNullOrEmpty(referenceName))
            {
                return ReferenceByName(referenceName, usage);
            }

            return ReferenceByType(instance.GetType(), usage);
        }

        /// <summary>
        /// A reference matches only if its type accepts the instance and the parent actually holds
        /// that instance among the reference's values; composite references are tried first, and
        /// the result is null when nothing matches.
        /// </summary>
        public MetaReference ReferenceForInstance(object instance, object parent)
        {
            return (from r in
                    References().OrderByDescending(r => r.Composite)
                        .Where(r => r.ReferenceType.IsInstanceOfType(instance))
                    where r.GetReferenceInstances(parent).Cast<object>().Contains(instance)
                    select r)
                .FirstOrDefault();
        }

        public MetaReference ReferenceForInstance(object instance)
        {
            // Only IComposite instances know their parent; any other object yields null.
            if (instance is IComposite comp)
            {
                return ReferenceForInstance(instance, comp.Parent);
            }

            return null;
        }

        public IEnumerable<MetaComponent> Components(MetaUsage usage = MetaUsage.All)
        {
            return Objects<MetaComponent>(usage);
        }

        public IEnumerable<MetaComponentInstance> ComponentInstances(object instance,
            MetaUsage usage = MetaUsage.All, Func<MetaComponent, bool> componentWhere = null)
        {
            // Pairs each component with the instance FindInstance locates in the given object and
            // drops pairs whose instance is null.
            return from o in Components(usage).Where(o => componentWhere == null || componentWhere(o)).Select(o =>
                       new MetaComponentInstance(o, o.FindInstance(instance)))
                   where o.Instance != null
                   select o;
        }

        public object CreateInstance(object parent = null, bool initInstance = true)
        {
            // For an interface entity, exactly one implementing entity must have been registered;
            // Single throws when there are none or several.
            if (DeclaringType.IsInterface)
            {
                return implementingEntities.Single().CreateInstance(parent, initInstance);
            }

            // Activator.CreateInstance requires a parameterless constructor.
            var instance = Activator.CreateInstance(DeclaringType);

            // The order matters: Create(this) runs before Parent is set and before the session
            // hook, initial values come next, and AfterCreate runs last on the fully set-up
            // object.
            var controlledInstance = instance as ICreateControl;
            if (instance is ICreateControl ctrlInstance)
            {
                ctrlInstance.Create(this);
            }

            if (parent != null && instance is IComposite compInstance)
            {
                compInstance.Parent = parent;
            }

            Session.NotifyAfterCreateInstance(this, instance);

            if (initInstance)
            {
                InitInstance(instance);
            }

            controlledInstance?.AfterCreate();

            return instance;
        }

        /// <summary>
        /// Passing MetaUsage.All initializes nothing; otherwise each attached object for which
        /// SupportUsage(excludeUsage) is false gets SetInitValue(instance, true).
        /// </summary>
        public void InitInstance(object instance, MetaUsage excludeUsage = MetaUsage.None)
        {
            if (excludeUsage != MetaUsage.All)
            {
                foreach (var m in Objects().Where(o => !o.SupportUsage(excludeUsage)))
                {
                    m.SetInitValue(instance, true);
                }
            }
        }

        #endregion public methods

        #region internal methods

        internal void AttachObject(MetaObject metaObject)
        {
            AttachObject(metaObject, this, objects);
        }

        #endregion internal methods

        #region private methods

        /// <summary>
        /// One field can yield a column, a reference and a component at once. A component is
        /// attached only at top level, but its members are still reflected into this entity with
        /// the component passed down, so nested members can find their instance.
        /// </summary>
        private void ReflectField(FieldInfo fieldInfo, MetaComponent component)
        {
            if (fieldInfo.IsDefined(typeof(ColumnAttribute), true))
            {
                AttachObject(new MetaColumn(this, fieldInfo, component));
            }

            var metaRef = MetaReference.ReflectReference(this, fieldInfo, component);
            if (metaRef != null)
            {
                AttachObject(metaRef);
            }

            if (fieldInfo.IsDefined(typeof(ComponentAttribute), true))
            {
                var newComponent = new MetaComponent(this, fieldInfo, component);
                if (component == null)
                {
                    AttachObject(newComponent);
                }

                ReflectDetails(newComponent);
            }
        }

        /// <summary>
        /// Mirrors ReflectField for properties, with the same attach rules for columns, references
        /// and nested components.
        /// </summary>
        private void ReflectProperty(PropertyInfo propertyInfo, MetaComponent component)
        {
            if (propertyInfo.IsDefined(typeof(ColumnAttribute), true))
            {
                AttachObject(new MetaColumn(this, propertyInfo, component));
            }

            var metaRef = MetaReference.ReflectReference(this, propertyInfo, component);
            if (metaRef != null)
            {
                AttachObject(metaRef);
            }

            if (propertyInfo.IsDefined(typeof(ComponentAttribute), true))
            {
                var newComponent = new MetaComponent(this, propertyInfo, component);
                if (component == null)
                {
                    AttachObject(newComponent);
                }

                ReflectDetails(newComponent);
            }
        }

        /// <summary>
        /// Acts only when the session's TryRegisterEntity returns true for the interface. Then it
        /// may add a discriminator column for this entity, reflects the interface's properties and
        /// base interfaces into this entity, and records this entity as an implementer when its
        /// type is concrete.
        /// </summary>
        private void ReflectInterface(Type type, MetaComponent component)
        {
            if (Session.TryRegisterEntity(type, MetaUsage.All))
            {
                var implEntity = Session.GetEntity(type, MetaUsage.All);

                if (component == null && implEntity.DeclaringType.IsDefined(typeof(DiscriminatorColumnAttribute), true))
                {
                    AttachObject(new MetaDiscriminatorColumn(this, DeclaringType, component));
                }

                foreach (var p in type.GetProperties().OrderBy(p => p.MetadataToken))
                {
                    ReflectProperty(p, component);
                }

                foreach (var t in type.GetInterfaces().OrderBy(p => p.MetadataToken))
                {
                    ReflectInterface(t, component);
                }

                if (!DeclaringType.IsInterface && !DeclaringType.IsAbstract)
                {
                    implEntity.implementingEntities.Add(this);
                }
            }
        }

        /// <summary>
        /// Top-level reflection uses the declared type and may add its discriminator column first;
        /// component reflection uses the component's member type instead. Interfaces, then fields,
        /// then properties are processed, static and non-public included, each sorted by
        /// MetadataToken so that the attach order stays stable.
        /// </summary>
        private void ReflectDetails(MetaComponent component = null)
        {
            Type t;
            if (component == null)
            {
                t = DeclaringType;
                if (DeclaringType.IsDefined(typeof(DiscriminatorColumnAttribute), true))
                {
                    AttachObject(new MetaDiscriminatorColumn(this, DeclaringType, component));
                }
            }
            else
            {
                t = component.MemberType;
            }

            foreach (var i in t.GetInterfaces().OrderBy(p => p.MetadataToken))
            {
                ReflectInterface(i, component);
            }

            foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).OrderBy(p => p.MetadataToken))
            {
                ReflectField(f, component);
            }

            foreach (var p in t.GetProperties(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).OrderBy(p => p.MetadataToken))
            {
                ReflectProperty(p, component);
            }
        }

        #endregion private methods
    }
}
