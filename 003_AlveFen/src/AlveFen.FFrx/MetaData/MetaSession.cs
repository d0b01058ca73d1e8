/*
 * Keeps a registry of entity metadata keyed by CLR type and uses it to create, link, unlink,
 * replace and change-check object instances. Registration accepts only types that carry
 * MetaAttribute. A lookup on an unregistered subtype that carries the attribute falls back to its
 * base type. The insert, delete and replace operations resolve the owner's entity, choose the
 * matching reference, and wrap single-object references in BeginChange and EndChange on owners
 * that implement IChangeControl. Instances that implement ISerializeStatusControl are marked
 * Insert or Delete rather than only being added or removed.
 */
using AlveFen.FFrx.Common;
using AlveFen.FFrx.Common.Attributes;
using AlveFen.FFrx.Common.Extension;
using AlveFen.FFrx.Common.Persistence;
using AlveFen.FFrx.Common.Persistence.Extension;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace AlveFen.FFrx.MetaData
{
    public class MetaSession
    {
        /// <summary>
        /// One entry per registered type; subtypes without an entry of their own resolve through
        /// TryGetEntity.
        /// </summary>
        private readonly Dictionary<Type, MetaEntity> entities = new Dictionary<Type, MetaEntity>();

        public MetaSession()
        {
        }

        public bool TryRegisterEntity(Type type, MetaUsage usage = MetaUsage.All)
        {
            if (MetaObject.FindAttribute(type, typeof(MetaAttribute), true) != null)
            {
                // A second registration keeps the existing entry and still reports success.
                if (!entities.ContainsKey(type))
                    entities[type] = new MetaEntity(this, type);
                return true;
            }
            return false;
        }

        public void RegisterEntity(Type type, MetaUsage usage = MetaUsage.All)
        {
            if (!TryRegisterEntity(type, usage))
                throw new NotSupportedException(string.Format("Type {0} is not definied as Entity!", type));
        }

        public void RegisterEntities(Assembly assembly, MetaUsage usage = MetaUsage.All)
        {
            // Types without MetaAttribute are skipped without error.
            foreach (var type in assembly.GetTypes())
                TryRegisterEntity(type, usage);
        }

        public bool TryGetEntity(Type type, out MetaEntity result, MetaUsage usage = MetaUsage.All)
        {
            // An exact entry counts only if it supports the requested usage; otherwise the walk
            // continues up the base types.
            if (entities.TryGetValue(type, out result) && result.SupportUsage(usage))
                return true;
            var metaAttribute = MetaObject.FindAttribute(type, typeof(MetaAttribute), false);
            if (metaAttribute != null)
                return TryGetEntity(type.GetBaseType(), out result, usage);
            result = null;
            return false;
        }

        public MetaEntity GetEntity(Type type, MetaUsage usage = MetaUsage.All)
        {
            MetaEntity result;
            if (!TryGetEntity(type, out result, usage))
                throw new NotSupportedException(string.Format("Type {0} cannot be found as Entity!", type));
            return result;
        }

        public IEnumerable<MetaEntity> Entities(MetaUsage usage = MetaUsage.All)
        {
            return entities.Values.Where(o => o.SupportUsage(usage));
        }

        public MetaReference GetReference(object instance, string name, MetaUsage usage = MetaUsage.All)
        {
            var entity = GetEntity(instance.GetType(), usage);
            // Without a name, the reference is chosen by the instance's own type, not by the
            // referenced type.
            return !String.IsNullOrEmpty(name) ?
                entity.ReferenceByName(name, usage) :
                entity.ReferenceByType(instance.GetType(), usage);
        }

        public MetaReferenceSet GetReferenceSet(object instance, string name, MetaUsage usage = MetaUsage.All)
        {
            return (MetaReferenceSet)GetReference(instance, name, usage);
        }

        public object CreateInstance(Type type, object parent = null)
        {
            // Passes true, whereas the insert path passes false and runs InitInstance itself after
            // the instance is in its list.
            return GetEntity(type, MetaUsage.All).CreateInstance(parent, true);
        }

        public T CreateInstance<T>(object parent = null)
        {
            return (T)CreateInstance(typeof(T), parent);
        }

        public void AddReferenceInstance(object instance, object referenceInstance, int index = -1, string name = "", MetaUsage usage = MetaUsage.All)
        {
            var entity = GetEntity(instance.GetType(), usage);
            entity.ReferenceForInstanceType(referenceInstance, name, usage).AddReferenceInstance(instance, referenceInstance, index);
        }

        public void AddReferenceInstanceSet(object instance, IEnumerable set, int index = -1, string name = "", MetaUsage usage = MetaUsage.All)
        {
            var entity = GetEntity(instance.GetType(), usage);
            foreach (var o in set)
                entity.ReferenceForInstanceType(o, name, usage).AddReferenceInstance(instance, o, index < 0 ? index : index++);
        }

        public bool RemoveReferenceInstance(object instance, object referenceInstance, string name = "", MetaUsage usage = MetaUsage.All)
        {
            if (referenceInstance == null)
                return false;
            // Finds the reference that currently holds this instance, not one chosen by name.
            MetaReference reference = GetEntity(instance.GetType(), usage).ReferenceForInstance(referenceInstance, instance);
            if (reference == null)
                throw new NotSupportedException(string.Format("Reference for instance of type {0} cannot be found in instance of type {1}!", referenceInstance?.GetType(), instance?.GetType()));
            return reference.RemoveReferenceInstance(instance, referenceInstance);
        }

        public void InsertReferenceInstance<T>(object instance, T referenceInstance, Action<T> initialize = null, int index = -1, string name = "", MetaUsage usage = MetaUsage.All)
        {
            var instanceEntity = GetEntity(instance.GetType(), usage);
            MetaReference reference = instanceEntity.ReferenceForInstanceType(referenceInstance, name, usage);
            // The parent is set before the add, so the instance already points at its owner when
            // the reference stores it.
            var composite = referenceInstance as IComposite;
            if (composite != null && composite.Parent != instance)
                composite.Parent = instance;
            IChangeControl instanceEnabledChange = null;
            // Change tracking is suspended only for single-object references; set references are
            // added without BeginChange.
            if (reference is MetaReferenceObject)
                instanceEnabledChange = instance as IChangeControl;
            if (instanceEnabledChange != null)
                instanceEnabledChange.BeginChange(MetaUsage.Internal);
            try
            {
                // Order: add, then initialize, then mark as inserted. Initializers can therefore
                // read the instance's position, and the insert mark reflects the initialized
                // state. EndChange runs even if any of these steps throws.
                AddReferenceInstance(instance, referenceInstance, index, name, usage);
                if (initialize != null)
                    initialize(referenceInstance);
                var serializeStatusControl = referenceInstance as ISerializeStatusControl;
                if (serializeStatusControl != null)
                    serializeStatusControl.Insert();
            }
            finally
            {
                if (instanceEnabledChange != null)
                    instanceEnabledChange.EndChange();
            }
        }

        public T InsertReferenceInstance<T>(object instance, Action<T> initialize = null, int index = -1, string name = "", MetaUsage usage = MetaUsage.All)
        {
            // A null initializer stays null rather than becoming a wrapper that casts.
            return (T)InsertReferenceInstance(typeof(T), instance, initialize == null ? null : o => initialize((T)o), index, name, usage);
        }

        /// <summary>The init values are set once the new instance stands in its list (they may read its position there).</summary>
        public object InsertReferenceInstance(Type referenceType, object instance, Action<object> initialize = null, int index = -1, string name = "", MetaUsage usage = MetaUsage.All)
        {
            var entity = GetEntity(referenceType, MetaUsage.All);
            var result = entity.CreateInstance(instance, false);
            // InitInstance runs before the caller's initializer, so values set by the caller win
            // over the entity's init values.
            InsertReferenceInstance(instance, result, o => { entity.InitInstance(o); initialize?.Invoke(o); }, index, name, usage);
            return result;
        }

        /// <summary>
        /// With SetNullOrRemove false, a status-controlled instance is only marked Delete and stays
        /// in place (returns true), and any other instance is left alone (returns false). With
        /// SetNullOrRemove true, the reference must exist or the method throws; after any Delete
        /// mark, the instance is removed and the removal result is returned.
        /// </summary>
        public bool DeleteReferenceInstance(object instance, object referenceInstance, bool SetNullOrRemove = false, string name = "", MetaUsage usage = MetaUsage.All)
        {
            if (referenceInstance == null)
                return false;
            MetaReference reference = GetEntity(instance.GetType(), usage).ReferenceForInstance(referenceInstance, instance);
            if (reference == null && SetNullOrRemove)
                throw new NotSupportedException(string.Format("Reference for instance of type {0} cannot be found in instance of type {1}!", referenceInstance?.GetType(), instance?.GetType()));
            IChangeControl instanceEnabledChange = null;
            if (reference is MetaReferenceObject)
                instanceEnabledChange = instance as IChangeControl;
            if (instanceEnabledChange != null)
                instanceEnabledChange.BeginChange(MetaUsage.Internal);
            try
            {
                var serializeStatusControl = referenceInstance as ISerializeStatusControl;
                if (serializeStatusControl != null)
                    serializeStatusControl.Delete();
                else if (!SetNullOrRemove)
                    return false;
                if (SetNullOrRemove)
                    return reference.RemoveReferenceInstance(instance, referenceInstance);
            }
            finally
            {
                if (instanceEnabledChange != null)
                    instanceEnabledChange.EndChange();
            }
            return true;
        }

        public object ReplaceReferenceInstance(Type referenceType, object instance, object oldReferenceInstance, Action<object> initialize = null, string name = "", MetaUsage usage = MetaUsage.All)
        {
            var entity = GetEntity(instance.GetType(), usage);
            MetaReference reference;
            if (!string.IsNullOrEmpty(name))
                reference = entity.ReferenceByName(name, usage);
            else
                reference = entity.ReferenceByType(referenceType, usage);
            int index = 0, insertIndex = -1;
            // Matches by reference identity; if the old instance is not found, insertIndex stays
            // -1.
            foreach (var obj in reference.GetReferenceInstances(instance))
            {
                if (obj == oldReferenceInstance)
                {
                    insertIndex = index;
                    break;
                }
                index++;
            }
            IChangeControl instanceEnabledChange = null;
            if (reference is MetaReferenceObject)
                instanceEnabledChange = instance as IChangeControl;
            if (instanceEnabledChange != null)
                instanceEnabledChange.BeginChange(MetaUsage.Internal);
            try
            {
                var oldSerializeStatusControl = oldReferenceInstance as ISerializeStatusControl;
                if (oldSerializeStatusControl != null)
                    oldSerializeStatusControl.Delete();
                if (oldReferenceInstance != null)
                {
                    // In a set, a status-controlled old entry is kept but marked deleted. In a
                    // single-object reference, or when there is no status control, the old entry
                    // is removed.
                    if (oldSerializeStatusControl == null || reference is MetaReferenceObject)
                        RemoveReferenceInstance(instance, oldReferenceInstance, name, usage);
                }
                // The new instance goes to the old one's position: for example, old at index 1
                // means the new one is inserted at 1. The nested insert calls BeginChange again,
                // paired with its own EndChange.
                return InsertReferenceInstance(referenceType, instance, initialize, insertIndex, name, usage);
            }
            finally
            {
                if (instanceEnabledChange != null)
                    instanceEnabledChange.EndChange();
            }
        }

        public T ReplaceReferenceInstance<T>(object instance, object oldReferenceInstance, Action<T> initialize = null, string name = "", MetaUsage usage = MetaUsage.All)
        {
            // A null initializer becomes a no-op wrapper, which still lets InitInstance run in the
            // insert path.
            return (T)ReplaceReferenceInstance(typeof(T), instance, oldReferenceInstance, o => initialize?.Invoke((T)o), name, usage);
        }

        public bool HaveChanges(object instance, MetaUsage usage = MetaUsage.Persistent)
        {
            MetaEntity entity;
            if (TryGetEntity(instance.GetType(), out entity, usage))
            {
                // The instance's own columns come first; any status other than None counts as a
                // change.
                if (instance.GetSerializeStatus(null, entity.Columns(usage)) != SerializeStatus.None)
                    return true;
                if (instance.IsActive())
                    foreach (var reference in entity.ReferenceInstances(instance, usage, r => r.Composite))
                        if (HaveChanges(reference.Instance, usage))
                            return true;
                if (instance.IsActive())
                {
                    var changeLog = instance as ISerializeChangeLog;
                    if (changeLog != null)
                        foreach (var reference in entity.References(usage).Where(r => !r.Composite && !r.IsReadOnly && r.CanAddReferenceInstance(instance)))
                        {
                            object o;
                            // A missing change-log entry compares as an empty string, so a
                            // reference that now holds something reports a change.
                            if (!changeLog.TryGetChangeLogValue(reference.Name, out o))
                                o = "";
                            if (!reference.CompareReferences(instance, o.ToString()))
                                return true;
                        }
                }
                return false;
            }
            return false;
        }

        internal void NotifyAfterCreateInstance(MetaEntity entity, object instance)
        {
            // Handlers run before the defaults below are filled in, so they can still see null
            // collections and components.
            if (AfterCreateInstance != null)
                AfterCreateInstance(entity, instance);
            foreach (var reference in entity.References(MetaUsage.All).Where(r => r is MetaReferenceSet).Cast<MetaReferenceSet>())
            {
                if (reference.GetValue(instance, true) == null)
                    if (reference.CanWrite(instance, true))
                    {
                        var types = reference.MemberType.GetGenericArguments();
                        // One generic argument gets a RichSerializeableList and two get a
                        // RichSerializeableDictionary, each only if the member type can hold it. A
                        // member with any other number of arguments is left null.
                        switch (types.Length)
                        {
                            case 1:
                                var colType = typeof(Common.Collections.RichSerializeableList<>).MakeGenericType(types);
                                if (reference.MemberType.IsAssignableFrom(colType))
                                    reference.SetValue(instance, Activator.CreateInstance(colType), true);
                                break;
                            case 2:
                                var dictType = typeof(Common.Collections.RichSerializeableDictionary<,>).MakeGenericType(types);
                                if (reference.MemberType.IsAssignableFrom(dictType))
                                    reference.SetValue(instance, Activator.CreateInstance(dictType), true);
                                break;
                        }
                    }
            }
            foreach (var component in entity.Components(MetaUsage.All))
            {
                // Only null, writable, non-abstract components are filled, through the type's
                // public parameterless constructor; Activator throws if there is none.
                if (component.GetValue(instance, true) == null)
                    if (component.CanWrite(instance, true))
                        if (component.CanWrite(instance, true))
                            if (!component.MemberType.IsAbstract)
                                component.SetValue(instance, Activator.CreateInstance(component.MemberType), true);
            }
        }

        public delegate void InstanceEventHandler(MetaEntity entity, object instance);
        /// <summary>
        /// Raised from NotifyAfterCreateInstance with the entity and the new instance, before
        /// default collections and components are set.
        /// </summary>
        public event InstanceEventHandler AfterCreateInstance;
    }
}
