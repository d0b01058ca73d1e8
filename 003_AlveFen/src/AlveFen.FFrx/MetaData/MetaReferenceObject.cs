/*
 * Describes a reference held directly in a single member, as opposed to a collection. The add,
 * contains and remove operations of MetaReference map onto GetValue and SetValue of that member,
 * and ReferenceType comes from the member's type after any ReferenceTargetAttribute mapping.
 */
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Collections.Generic;
using AlveFen.FFrx.Common.Attributes;

namespace AlveFen.FFrx.MetaData
{
    public abstract class MetaReferenceObject: MetaReference
    {
        protected readonly ReferenceObjectAttribute referenceObjectAttribute;

        protected MetaReferenceObject(Type attributeType, MetaEntity entity, MemberInfo memberInfo, MetaComponent component) : base
        (
            attributeType, 
            entity, 
            memberInfo, 
            component
        )
        {
            // Besides the ReferenceAttribute check of the base, the attribute type must be a
            // ReferenceObjectAttribute.
            if (!typeof(ReferenceObjectAttribute).IsAssignableFrom(attributeType))
                throw (new NotSupportedException(string.Format("Attribute '{0}' is not supported!", attributeType.Name)));
            referenceObjectAttribute = (ReferenceObjectAttribute)metaAttribute;
        }

        /// <summary>
        /// Starts from MemberType, which for a value-access wrapper is the wrapped value type.
        /// </summary>
        public override Type ReferenceType { get { return MapReferenceType(MemberType); } }

        public override IEnumerable GetReferenceInstances(object instance) 
        {
            object refInstance = GetValue(instance);

            // Yields an empty sequence when the member is null and one element, the referenced
            // instance, otherwise.
            return Enumerable.Select(new Object[refInstance == null ? 0 : 1], o => refInstance);
        }

        public override bool CanAddReferenceInstance(object instance) { return CanWrite(instance, true); }

        /// <summary>
        /// index is ignored: adding replaces whatever the member currently references.
        /// </summary>
        public override void AddReferenceInstance(object instance, object refInstance, int index = -1)
        {
            if (!CanAddReferenceInstance(instance))
                throw (new InvalidOperationException("Reference-Instance is not assigneable!"));
            SetValue(instance, refInstance);
        }

        public override bool ContainsReferenceInstance(object instance, object refInstance)
        {
            // Compares with ==, which for object operands is reference identity.
            return GetValue(instance) == refInstance;
        }

        public override bool CanRemoveReferenceInstance(object instance, object refInstance)
        {
            return ContainsReferenceInstance(instance, refInstance);
        }

        /// <summary>
        /// Removal writes null to the member; true means the instance was referenced before the
        /// write.
        /// </summary>
        public override bool RemoveReferenceInstance(object instance, object refInstance)
        {
            if (CanRemoveReferenceInstance(instance, refInstance))
            {
                SetValue(instance, null);

                return (true);
            }
            else
            {
                return (false);
            }
        }
    }
}
