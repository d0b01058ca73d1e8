/*
 * Describes a column contributed by a reference that stores no value of its own and forwards every
 * read and write to a context column. The context column is either another column of the same name
 * on the owning entity or the referenced column on the target entity; the second case is allowed
 * only for one-to-one and many-to-one references. ReferenceColumnName comes from the attribute or
 * falls back to the target's single key column. GetContextInstance chooses the object to forward
 * to, either the instance itself or the referenced object.
 */
namespace AlveFen.FFrx.MetaData
{
    using Common;
    using Common.Attributes;
    using System;
    using System.Reflection;

    [Entity("", MetaUsage.All)]
    public class MetaJoinColumn : MetaBaseColumn
    {
        #region public fields

        public readonly MetaReference Reference;

        [OneToOne("Attribute", false, MetaUsage.All)]
        protected JoinColumnAttribute joinColumnAttribute;

        #endregion public fields

        #region constructors

        /// <summary>
        /// The base receives no attribute type; the given JoinColumnAttribute is then stored
        /// directly in all three attribute fields.
        /// </summary>
        internal MetaJoinColumn(MetaReference reference, JoinColumnAttribute attribute, MemberInfo memberInfo,
            MetaComponent component)
            : base(null, reference.Entity, memberInfo.DeclaringType, memberInfo, component)
        {
            Reference = reference;

            joinColumnAttribute = attribute;
            metaAttribute = joinColumnAttribute;
            baseColumnAttribute = joinColumnAttribute;
        }

        #endregion constructors

        #region public properties

        public MetaEntity ReferenceEntity => Reference.ReferenceEntity;

        /// <summary>
        /// With an empty ReferenceColumnName in the attribute and a target keyed only by "Id", this
        /// returns "Id"; if the target key has several columns or none, it returns "".
        /// </summary>
        public string ReferenceColumnName
        {
            get
            {
                if (joinColumnAttribute.ReferenceColumnName != "")
                {
                    return joinColumnAttribute.ReferenceColumnName;
                }

                if (ReferenceEntity.KeyColumn(Usage) != null)
                {
                    return ReferenceEntity.KeyColumn(Usage).Name;
                }

                return "";
            }
        }

        public MetaBaseColumn ReferenceColumn
        {
            get
            {
                if (!ReferenceEntity.TryGetColumnByName(ReferenceColumnName, out var refMetaCol))
                {
                    throw new InvalidOperationException($"Unknown ReferenceColumn '{ReferenceColumnName}'!");
                }

                return refMetaCol;
            }
        }

        /// <summary>
        /// Recomputed on every access. A different column with the same name on the owning entity
        /// wins; otherwise the target's ReferenceColumnName column is used, which throws unless the
        /// reference is one-to-one or many-to-one, and it throws again if neither column exists.
        /// </summary>
        public MetaBaseColumn ContextColumn
        {
            get
            {
                if (Entity.TryGetColumnByName(Name, out var res) && res != this)
                {
                    return res;
                }

                if (Reference.ReferenceEntity.TryGetColumnByName(ReferenceColumnName, out res))
                {
                    if (!(Reference is MetaOneToOne) && !(Reference is MetaManyToOne))
                    {
                        throw new InvalidOperationException(
                            $"Cannot use ContextColumn from '{Reference.ReferenceType}'!");
                    }

                    return res;
                }

                throw new InvalidOperationException("ContextColumn not found!");
            }
        }

        /// <summary>
        /// True only when the first ContextColumn branch applied, meaning a same-named column on
        /// this entity.
        /// </summary>
        public bool AssignThis => ContextColumn.Name == Name && ContextColumn.Entity == Entity;

        public bool AssignReference => ContextColumn.Entity == ReferenceEntity;

        public override Type ValueType => ContextColumn.ValueType;

        #endregion public properties

        #region internal properties

        internal override int SortOrder => 3;

        /// <summary>
        /// When the value comes from a same-named non-join column of this entity, that column's
        /// attribute describes it; otherwise this column's own attribute is used.
        /// </summary>
        internal override BaseColumnAttribute ContextColumnAttribute
        {
            get
            {
                if (AssignThis)
                {
                    if (!(ContextColumn is MetaJoinColumn))
                    {
                        return ContextColumn.ContextColumnAttribute;
                    }
                }

                return joinColumnAttribute;
            }
        }

        #endregion internal properties

        #region public methods

        /// <summary>
        /// When the context column lives on the target entity, the referenced object is returned,
        /// read via Reference.GetValue. When it lives on this entity, the instance itself is
        /// returned; for example, an Order with a Customer reference yields the Customer object in
        /// the first case.
        /// </summary>
        public object GetContextInstance(object instance)
        {
            var col = ContextColumn;
            if (col.Entity == ReferenceEntity)
            {
                if (Reference is MetaOneToOne || Reference is MetaManyToOne)
                {
                    return Reference.GetValue(instance, true, false);
                }

                throw new InvalidOperationException($"Cannot get Instance from '{Reference.ReferenceType}'!");
            }

            if (col.Entity == Entity)
            {
                // Assign instance to this property
                return instance;
            }

            throw new NotSupportedException("ColumnContext not supported!");
        }

        /// <summary>
        /// The findInstance argument is ignored, and the context column is always asked with true.
        /// </summary>
        public override bool CanRead(object instance, bool findInstance = true)
        {
            return ContextColumn.CanRead(GetContextInstance(instance), true);
        }

        public override bool CanWrite(object instance, bool findInstance = true)
        {
            return false;
        }

        /// <summary>
        /// A null context instance, such as an unset reference, yields the column's default value
        /// instead of being forwarded.
        /// </summary>
        public override object GetValue(object instance, bool findInstance = true, bool onlyActive = false)
        {
            instance = GetContextInstance(instance);
            if (instance == null)
            {
                return GetDefaultValue();
            }

            return ContextColumn.GetValue(instance, findInstance, onlyActive);
        }

        /// <summary>
        /// Forwards to the context column even though CanWrite reports false.
        /// </summary>
        public override bool SetValue(object instance, object value, bool findInstance = true)
        {
            instance = GetContextInstance(instance);
            return ContextColumn.SetValue(instance, value, findInstance);
        }

        #endregion public methods
    }
}
