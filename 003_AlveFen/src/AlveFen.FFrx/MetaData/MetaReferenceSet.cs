/*
 * Describes a member that holds a set of referenced entities, and reads or edits that set through
 * reflection whatever its runtime form. Each operation fetches the member's current value with
 * GetValue and dispatches on its shape. An IReferenceSetAccess wrapper is tried first, then a
 * generic ICollection<T>, then an IDictionary<K,V> keyed by the reference's KeyColumn value; plain
 * enumerables can only be read. ReferenceType decides which element types count as compatible.
 * Edits check CanAdd/CanRemove first, then throw or return false when the set cannot change.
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
    public abstract class MetaReferenceSet : MetaReference
    {
        /// <summary>
        /// Typed copy of the base's metaAttribute, giving access to KeyColumn.
        /// </summary>
        protected readonly ReferenceSetAttribute referenceSetAttribute;

        protected MetaReferenceSet(Type attributeType, MetaEntity entity, MemberInfo memberInfo, MetaComponent component)
               : base(attributeType, entity, memberInfo, component)
        {
            // Rejects attribute types that are neither ReferenceSetAttribute nor derived from it,
            // before the typed copy is stored.
            if (!typeof(ReferenceSetAttribute).IsAssignableFrom(attributeType))
                throw new NotSupportedException(string.Format("Attribute '{0}' is not supported!", attributeType.Name));
            referenceSetAttribute = (ReferenceSetAttribute)metaAttribute;
        }

        public override Type ReferenceType
        {
            get
            {
                // The dictionary case comes before the IEnumerable<> one because a Dictionary<int,
                // Order> also implements IEnumerable<KeyValuePair<int, Order>>, which would yield
                // the pair type instead of Order. The member type is tested directly because
                // GetInterface only searches the interfaces a type implements, not the type
                // itself.
                var dictInterface = MemberType.IsGenericType && MemberType.GetGenericTypeDefinition() == typeof(IDictionary<,>) ? MemberType : MemberType.GetInterface(typeof(IDictionary<,>).Name);
                if (dictInterface != null)
                    return dictInterface.GetGenericArguments()[1];
                // For example, List<Order> yields IEnumerable<Order> and so Order.
                var enumInterface = MemberType.GetInterface(typeof(IEnumerable<>).Name);
                if (enumInterface != null)
                    return enumInterface.GetGenericArguments()[0];
                var typeArguments = MemberType.GetGenericArguments();
                return MapReferenceType(typeArguments.Length > 0 ? typeArguments.Last() : null);
            }
        }

        /// <summary>
        /// Dictionaries give their Values, so callers see referenced entities rather than key/value
        /// pairs; a null or unrecognised value gives an empty array.
        /// </summary>
        public override IEnumerable GetReferenceInstances(object instance)
        {
            var value = GetValue(instance, true);
            if (value != null && value is IReferenceSetAccess)
                return ((IReferenceSetAccess)value).GetEnumerable();
            if (IsCompatibleDictionary(value))
                return (IEnumerable)MemberType.GetProperty("Values").GetValue(value, null);
            if (IsCompatibleEnumerable(value))
                return (IEnumerable)value;
            return new object[0];
        }

        public object GetReferenceInstanceKey(object refInstance, bool allowNull = false)
        {
            // Without a key column, IReferenceSetAccess paths pass allowNull true and get a null
            // key, while dictionary paths, which need a key, throw.
            if (referenceSetAttribute.KeyColumn == "")
            {
                if (allowNull)
                    return null;
                else
                    throw new InvalidOperationException("KeyColumn required!");
            }
            return ReferenceEntity.ColumnByName(referenceSetAttribute.KeyColumn, MetaUsage.All).GetValue(refInstance, true);
        }

        /// <summary>
        /// Plain enumerables are readable but never count as editable; wrappers count only when
        /// they are not read-only.
        /// </summary>
        public bool CanEditReferenceInstances(object instance)
        {
            var value = GetValue(instance, true);
            return ((value != null && value is IReferenceSetAccess && !((IReferenceSetAccess)value).IsReadOnly) ||
                (IsCompatibleCollection(value)) ||
                (IsCompatibleDictionary(value)));
        }

        public override bool CanAddReferenceInstance(object instance)
        {
            return CanEditReferenceInstances(instance);
        }

        public override void AddReferenceInstance(object instance, object refInstance, int index = -1)
        {
            if (!CanAddReferenceInstance(instance))
                throw new InvalidOperationException("Reference-Set not assigneable!");
            var value = GetValue(instance, true);
            if (value is IReferenceSetAccess)
                ((IReferenceSetAccess)value).Add(GetReferenceInstanceKey(refInstance, true), refInstance, index);
            else
            {
                // An index of 0 or more on a collection inserts by reflection, as with
                // List<T>.Insert. Dictionaries ignore the index and take the Add branch below, and
                // the default of -1 appends.
                if (index >= 0 && IsCompatibleCollection(value))
                {
                    if (IsCompatibleCollection(value))
                        value.GetType().GetMethod("Insert").Invoke(value, new object[] { index, refInstance });
                }
                else
                {
                    if (IsCompatibleCollection(value))
                        value.GetType().GetMethod("Add").Invoke(value, new object[] { refInstance });
                    else if (IsCompatibleDictionary(value))
                        value.GetType().GetMethod("Add").Invoke(value, new object[] { GetReferenceInstanceKey(refInstance, false), refInstance });
                    else
                        throw new InvalidOperationException("Unknown Set-Type!");
                }
            }
        }

        /// <summary>
        /// Dictionaries are checked by key only, so another instance with the same key value counts
        /// as contained.
        /// </summary>
        public override bool ContainsReferenceInstance(object instance, object refInstance)
        {
            var value = GetValue(instance, true);
            if (value != null && value is IReferenceSetAccess)
                return ((IReferenceSetAccess)value).Contains(GetReferenceInstanceKey(refInstance, true), refInstance);
            if (IsCompatibleCollection(value))
                return (bool)value.GetType().GetMethod("Contains").Invoke(value, new object[] { refInstance });
            if (IsCompatibleDictionary(value))
                return (bool)value.GetType().GetMethod("ContainsKey").Invoke(value, new object[] { GetReferenceInstanceKey(refInstance, false) });
            throw new InvalidOperationException("Unknown Set-Type!");
        }

        public override bool CanRemoveReferenceInstance(object instance, object refInstance)
        {
            return CanEditReferenceInstances(instance) && ContainsReferenceInstance(instance, refInstance);
        }

        /// <summary>
        /// Returns false, rather than throwing, when the set is read-only or lacks refInstance.
        /// </summary>
        public override bool RemoveReferenceInstance(object instance, object refInstance)
        {
            if (!CanRemoveReferenceInstance(instance, refInstance))
                return false;
            var value = GetValue(instance, true);
            bool result = false;
            if (value is IReferenceSetAccess)
                result = ((IReferenceSetAccess)value).Remove(GetReferenceInstanceKey(refInstance, true), refInstance);
            else if (IsCompatibleCollection(value))
                result = (bool)value.GetType().GetMethod("Remove").Invoke(value, new object[] { refInstance });
            else if (IsCompatibleDictionary(value))
                result = (bool)value.GetType().GetMethod("Remove", new[] { value.GetType().GetGenericArguments()[0] }).Invoke(value, new object[] { GetReferenceInstanceKey(refInstance, false) });
            else
                throw new InvalidOperationException("Unknown Set-Type!");
            return result;
        }

        /// <summary>
        /// Only IReferenceSetAccess sets can be sorted; any other value throws
        /// NotSupportedException.
        /// </summary>
        public void SortReferenceInstances(object instance, params string[] columns)
        {
            var set = GetValue(instance, true) as IReferenceSetAccess;
            if (set != null)
            {
                var refEntity = ReferenceEntity;
                // Column names are resolved once, outside the comparison, so lookups do not repeat
                // for every pair.
                var refColumns = columns.Select(c => refEntity.ColumnByName(c, MetaUsage.All)).ToArray();
                // Compares column by column and stops at the first difference: with columns
                // "Name", "Id", the pair x (Ann, 2) and y (Ann, 1) ties on Name, then Id gives 1,
                // so x sorts after y. With no columns every pair compares as 0.
                set.Sort((x, y) =>
                {
                    var result = 0;
                    foreach (var column in refColumns)
                    {
                        result = Comparer.Default.Compare(column.GetValue(x, true), column.GetValue(y, true));
                        if (result != 0)
                            break;
                    }
                    return result;
                });
            }
            else
                throw new NotSupportedException("Sorting not suppported");
        }

        /// <summary>
        /// Accepts only single-argument generic ICollection&lt;T&gt; types whose T can hold
        /// ReferenceType. For an Order reference, List&lt;Order&gt; and List&lt;object&gt; pass,
        /// while List&lt;Customer&gt; fails.
        /// </summary>
        private bool IsCompatibleCollection(Type type)
        {
            if (!type.IsGenericType)
                return false;
            var types = type.GetGenericArguments();
            if (types.Length != 1)
                return false;
            return typeof(ICollection<>).MakeGenericType(types).IsAssignableFrom(type) &&
                types[0].IsAssignableFrom(ReferenceType);
        }

        private bool IsCompatibleCollection(object value)
        {
            return value != null && IsCompatibleCollection(value.GetType());
        }

        /// <summary>
        /// Needs exactly two generic arguments; only the value type is checked against
        /// ReferenceType, and the key type is left to GetReferenceInstanceKey.
        /// </summary>
        private bool IsCompatibleDictionary(Type type)
        {
            if (!type.IsGenericType)
                return false;
            var types = type.GetGenericArguments();
            if (types.Length != 2)
                return false;
            return typeof(IDictionary<,>).MakeGenericType(types).IsAssignableFrom(type) && types[1].IsAssignableFrom(ReferenceType);
        }

        private bool IsCompatibleDictionary(object value)
        {
            return value != null && IsCompatibleDictionary(value.GetType());
        }

        private bool IsCompatibleEnumerable(Type type)
        {
            // Non-generic types pass if they implement IEnumerable at all, since their elements
            // cannot be checked against ReferenceType.
            if (!type.IsGenericType)
                return typeof(IEnumerable).IsAssignableFrom(type);
            var types = type.GetGenericArguments();
            if (types.Length != 1)
                return false;
            return typeof(IEnumerable<>).MakeGenericType(types).IsAssignableFrom(type) && types[0].IsAssignableFrom(ReferenceType);
        }

        /// <summary>
        /// The object overloads treat null as incompatible, so callers can pass GetValue's result
        /// directly.
        /// </summary>
        private bool IsCompatibleEnumerable(object value)
        {
            return value != null && IsCompatibleEnumerable(value.GetType());
        }
    }
}
