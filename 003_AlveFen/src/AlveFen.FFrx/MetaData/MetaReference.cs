/*
 * Base of the meta objects that describe a reference from one entity to another. It keeps the
 * owning MetaEntity, resolves the referenced entity through that entity's session, and turns the
 * member's JoinColumnAttribute entries into MetaJoinColumn children. Subclasses supply the
 * referenced type and the read, add, contains and remove operations. GetReferencesCompareString
 * builds on these to produce a string of hash codes that reveals whether the set of active
 * referenced instances changed. ReflectReference picks the concrete subclass from the member's
 * attributes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using AlveFen.FFrx.Common.Attributes;
using AlveFen.FFrx.Common;
using AlveFen.FFrx.Common.Extension;

namespace AlveFen.FFrx.MetaData
{
    public abstract class MetaReference: MetaObject
    {
        public readonly MetaEntity Entity;

        protected readonly ReferenceAttribute referenceAttribute;

        public abstract Type ReferenceType { get; }

        public abstract IEnumerable GetReferenceInstances(object instance);

        public abstract bool CanAddReferenceInstance(object instance);

        public abstract void AddReferenceInstance(object instance, object refInstance, int index = -1);

        public abstract bool ContainsReferenceInstance(object instance, object refInstance);

        public abstract bool CanRemoveReferenceInstance(object instance, object refInstance);

        public abstract bool RemoveReferenceInstance(object instance, object refInstance);

        /// <summary>
        /// Filled once by ReflectJoinColumns during construction, with entries unique by name
        /// through AttachObject.
        /// </summary>
        protected readonly List<MetaJoinColumn> joinColumns = new List<MetaJoinColumn>();

        protected MetaReference(Type attributeType, MetaEntity entity, MemberInfo memberInfo, MetaComponent component) : base
        (
            attributeType,
            memberInfo.DeclaringType,
            memberInfo,
            component
        )
        {
            Entity = entity;

            // The base constructor has already looked up the attribute; this check ensures the
            // cast below yields a ReferenceAttribute.
            if (!typeof(ReferenceAttribute).IsAssignableFrom(attributeType))
                throw (new NotSupportedException(string.Format("Attribute '{0}' is not supported!", attributeType.Name)));

            referenceAttribute = (ReferenceAttribute)metaAttribute;

            ReflectJoinColumns();
        }

        public bool Composite { get { return referenceAttribute.Composite; } }

        /// <summary>A computed reference (IsReadOnly in its attribute): no change of it is a change of the document.</summary>
        public bool IsReadOnly { get { return referenceAttribute.IsReadOnly; } }

        /// <summary>
        /// Resolved on every access through the entity's session; null when the referenced type is
        /// not registered there.
        /// </summary>
        public MetaEntity ReferenceEntity { get { return (Entity.Session.TryGetEntity(ReferenceType, out var entity, MetaUsage.All) ? entity : null); } }

        /// <summary>
        /// A reference is usable only for purposes that its own attribute, its component and the
        /// referenced entity all allow; an unresolved target entity does not narrow the result.
        /// </summary>
        public override MetaUsage Usage
        {
            get
            {
                var result = base.Usage;

                if (ReferenceEntity != null)
                {
                    result = result & ReferenceEntity.Usage;
                }

                return (result);
            }
        }

        public IEnumerable<MetaJoinColumn> JoinColumns(MetaUsage usage = MetaUsage.All)
        {
            return (from c in joinColumns where c.SupportUsage(usage) select c);
        }

        /// <summary>
        /// Keeps only those referenced instances whose IsActive extension reports true.
        /// </summary>
        public IEnumerable GetActiveReferenceInstances(object instance)
        {
            return (from r in GetReferenceInstances(instance).Cast<object>() where r.IsActive() select r);
        }

        /// <summary>
        /// Concatenates "#" and the hash code of each active reference. With ignoreSorted true, the
        /// codes are sorted first so that order does not matter. For example, codes 42 then 7 give
        /// "#7#42" when sorted and "#42#7" otherwise.
        /// </summary>
        public string GetReferencesCompareString(object instance, bool ignoreSorted)
        {
            var result = new StringBuilder();
            var sortedHashCodes = ignoreSorted?new List<int>():null;

            foreach (var r in GetActiveReferenceInstances(instance))
            {
                if (sortedHashCodes != null)
                {
                    sortedHashCodes.Add(r.GetHashCode());
                }
                else
                {
                    result.Append("#");
                    result.Append(r.GetHashCode());
                }
            }

            if (sortedHashCodes != null)
            {
                sortedHashCodes.Sort();

                foreach (var hashCode in sortedHashCodes)
                {
                    result.Append("#");
                    result.Append(hashCode);
                }
            }

            return (result.ToString());
        }

        public string GetReferencesCompareString(object instance)
        {
            return (GetReferencesCompareString(instance,true));
        }

        /// <summary>
        /// Uses the sorted form, so a reordering of the same references still compares as equal.
        /// </summary>
        public bool CompareReferences(object instance, string compareString)
        {
            return (string.Compare(GetReferencesCompareString(instance), compareString) == 0);
        }

        /// <summary>
        /// The attributes are tested in this order, so a member that carries several of them gets
        /// the first match; a member with none yields null.
        /// </summary>
        internal static MetaReference ReflectReference(MetaEntity entity, MemberInfo memberInfo, MetaComponent component)
        {
            if (memberInfo.IsDefined(typeof(OneToManyAttribute), true))
            {
                return (new MetaOneToMany(entity, memberInfo, component));
            }
            if (memberInfo.IsDefined(typeof(ManyToManyAttribute), true))
            {
                return (new MetaManyToMany(entity, memberInfo, component));
            }
            if (memberInfo.IsDefined(typeof(OneToOneAttribute), true))
            {
                return (new MetaOneToOne(entity, memberInfo, component));
            }
            if (memberInfo.IsDefined(typeof(ManyToOneAttribute), true))
            {
                return (new MetaManyToOne(entity, memberInfo, component));
            }
            else
                return (null);
        }

        /// <summary>
        /// A ReferenceTargetAttribute narrows the reference type to its TargetType. For example, a
        /// member of an interface type with a target of an implementing class becomes that class; a
        /// target that is not assignable to the declared type throws.
        /// </summary>
        protected Type MapReferenceType(Type referenceType)
        {
            var attr = (ReferenceTargetAttribute)FindAttribute(typeof(ReferenceTargetAttribute));

            if (attr != null)
            {
                if (referenceType == null || referenceType.IsAssignableFrom(attr.TargetType))
                {
                    referenceType = attr.TargetType;
                }
                else
                {
                    throw (new InvalidOperationException(string.Format("ReferenceType {0} not assignable from TargetType {1}'!", referenceType.ToString(), attr.TargetType.ToString())));
                }
            }

            return (referenceType);
        }

        /// <summary>
        /// Each JoinColumnAttribute on the member, inherited ones included, becomes a child with
        /// this reference as parent.
        /// </summary>
        private void ReflectJoinColumns()
        {
            foreach (var a in MemberInfo.GetCustomAttributes(typeof(JoinColumnAttribute), true))
            {
                var mjc = new MetaJoinColumn(this, (JoinColumnAttribute)a, MemberInfo, component);

                AttachObject(mjc, this, joinColumns);
            }
        }
    }

    /// <summary>
    /// Pairs a meta reference with the data instance it is applied to.
    /// </summary>
    public class MetaReferenceInstance<MetaReferenceT> where MetaReferenceT: MetaReference
    {
        public readonly MetaReferenceT MetaReference;

        public readonly object Instance;

        internal MetaReferenceInstance(MetaReferenceT metaReference, object instance)
        {
            MetaReference = metaReference;
            Instance = instance;
        }
    }

    public class MetaReferenceInstance: MetaReferenceInstance<MetaReference>
    {
        public MetaReferenceInstance(MetaReference metaReference, object instance) : base(metaReference, instance)
        {
        }
    }
}
