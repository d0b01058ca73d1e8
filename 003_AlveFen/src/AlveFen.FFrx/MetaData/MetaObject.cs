/*
 * Describes one mapped type or member through reflection and reads and writes its value on data
 * instances. The constructor resolves the member's type, compiles a getter and a setter, looks up
 * the describing attribute and takes an initial value from attributes or from a compiled lambda
 * expression. A read or write may first pass the instance through the owning component's
 * FindInstance. It then checks CanRead or CanWrite. If the member currently holds an
 * IValueAccessGetter or IValueAccessSetter, the value goes through that object; otherwise it goes
 * through the compiled delegates. The static helpers search attributes, including those on
 * implemented interfaces, and attach child meta objects to lists by name.
 */
using AlveFen.FFrx.Common;
using AlveFen.FFrx.Common.Attributes;
using System;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Collections.Generic;
using System.Reflection;

namespace AlveFen.FFrx.MetaData
{
    /// <summary>
    /// Base of the meta objects: a subclass passes the attribute type it expects, and AttachObject
    /// sets the Parent link that ties a child, such as a join column, to its owner.
    /// </summary>
    [XmlAttribute]
    [DiscriminatorColumn("Type", XtDataType.String)]
    public abstract class MetaObject: IComposite
    {
        /// <summary>
        /// Deklarierende Klasse des Metadatenobjekts
        /// </summary>
        public readonly Type DeclaringType;

        /// <summary>
        /// MemberInfo des zugehörigen Felds oder Properties
        /// </summary>
        public readonly MemberInfo MemberInfo;

        /// <summary>
        /// Aktueller Typ des Metadatenobjekts
        /// </summary>
        public readonly Type MemberType;

        /// <summary>
        /// Metadatenobjekt-Attribut, dass das Datenbankobjekt beschreibt
        /// </summary>
        protected MetaAttribute metaAttribute;

        /// <summary>
        /// Komponente zu der das Metadatenobjekt gehört
        /// </summary>
        protected MetaComponent component;

        /// <summary>
        /// Compiled read delegate for the member. It stays null when MemberInfo is null or is a
        /// property without a getter; GetValue then yields null and no value-access wrapper can be
        /// found.
        /// </summary>
        private ValueGetter valueGetter;

        /// <summary>
        /// Compiled write delegate. It stays null for readonly fields, for properties without a
        /// setter and when MemberInfo is null, so SetValue then returns false unless a value-access
        /// wrapper takes the value.
        /// </summary>
        private ValueSetter valueSetter;

        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="attributeType">Typ des im Metaweb benutzten Attributs</param>
        /// <param name="declaringType">Deklarierende Klasse des Metadatenobjekts</param>
        /// <param name="memberInfo">Type oder MemberInfo, das der Metaweb-Eintrag beschreibt</param>
        /// <param name="component">Komponente zu der das Metadatenobjekt gehört</param>
        protected MetaObject(Type attributeType, Type declaringType, MemberInfo memberInfo, MetaComponent component)
        {
            DeclaringType = declaringType;
            MemberInfo = memberInfo;

            // A null MemberInfo describes the declaring type itself: MemberType stays null, no
            // accessors are compiled and attributes are searched on DeclaringType.
            if (MemberInfo != null)
            {
                if (MemberInfo is PropertyInfo pi)
                {
                    MemberType = pi.PropertyType;
                }
                else if (MemberInfo is FieldInfo fi)
                {
                    MemberType = fi.FieldType;
                }
                else
                {
                    // Only fields and properties are accepted; any other kind of member stops
                    // construction here.
                    throw (new NotSupportedException(string.Format("Unsupported Membertype '{0}'!", MemberInfo.GetType().ToString())));
                }

                // A reference-type member whose type or interfaces carry ValueAccessTypeAttribute
                // is a wrapper. MemberType is redirected to the wrapped value type, while the
                // compiled getter still returns the wrapper object itself.
                if(!MemberType.IsValueType)
                {
                    var vatAttribute =
                        (ValueAccessTypeAttribute)FindAttribute(MemberType, typeof(ValueAccessTypeAttribute));

                    if (vatAttribute != null)
                    {
                        MemberType = vatAttribute.ValueType;
                    }
                }
            }

            this.component = component;
            // The accessors depend only on MemberInfo, so they are compiled even when
            // attributeType is null.
            ExposeValueAccess();

            // With a null attribute type, neither an attribute nor an init value is resolved. Name
            // and the base Usage dereference metaAttribute, so both need a non-null attribute
            // type.
            if (attributeType == null)
            {
                metaAttribute = null;
            }
            else
            {
                // The type is checked before the lookup, so the cast below always receives a
                // MetaAttribute or null.
                if (!typeof(MetaAttribute).IsAssignableFrom(attributeType))
                    throw (new NotSupportedException(string.Format("Attribute '{0}' is not supported!", attributeType.Name)));

                metaAttribute = (MetaAttribute)FindAttribute(attributeType);

                if (metaAttribute == null)
                {
                    // Only EntityAttribute may be absent: an entity without one gets a default
                    // attribute named after its declaring class. Any other missing attribute
                    // aborts construction.
                    if (attributeType == typeof(EntityAttribute))
                        metaAttribute = new EntityAttribute(declaringType.Name);
                    else
                        throw (new NotSupportedException(string.Format("Attribute '{0}' is not defined!", attributeType.Name)));
                }

                var initValueAttribute = (InitValueAttribute)FindAttribute(typeof(InitValueAttribute));
                var defaultValueAttribute = (DefaultValueAttribute)FindAttribute(typeof(DefaultValueAttribute));

                // InitValueAttribute has priority over DefaultValueAttribute. HasSimpleInitValue
                // records whether either one exists, so an attribute whose value is null still
                // counts as an init value.
                if (initValueAttribute != null)
                {
                    SimpleInitValue = initValueAttribute.Value;
                }
                else if (defaultValueAttribute != null)
                {
                    SimpleInitValue = defaultValueAttribute.Value;
                }
                else
                {
                    SimpleInitValue = null;
                }
                HasSimpleInitValue = initValueAttribute != null || defaultValueAttribute != null;

                // The expression is compiled once here into a delegate whose parameter is typed as
                // the member's declaring type; GetInitValue invokes it per instance.
                var inv = (InitValueExpressionAttribute)FindAttribute(typeof(InitValueExpressionAttribute));

                if (inv != null)
                {
                    InitValueExpression = ParseAndCompileLambda
                    (
                        MemberInfo.DeclaringType,
                        inv.Expression
                    );
                }
            }
        }

        /// <summary>
        /// Set by AttachObject to the meta object that owns this one.
        /// </summary>
        object IComposite.Parent { get; set; }

        /// <summary>
        /// Gibt den Typ des übergeordneten MetaObject zurück
        /// </summary>
        public Type ParentMemberType
        {
            get
            {
                // Null when no parent is set or when the parent is not a MetaObject.
                var par = (this as IComposite).Parent;
                return ((par as MetaObject)?.MemberType);
            }
        }

        /// <summary>
        /// Tabellen- bzw. Spaltenname des Datenbankobjekts
        /// </summary>
        public string Name
        {
            get
            {
                string result;

                // A name given in the attribute wins; otherwise an entity uses its class name and
                // a member uses its member name. The component may then reformat whichever name
                // was chosen.
                if (metaAttribute.Name != "")
                {
                    result = metaAttribute.Name;
                }
                else if (this is MetaEntity)
                {
                    result = DeclaringType.Name;
                }
                else
                {
                    result = MemberInfo.Name;
                }

                if (component != null)
                {
                    result = component.FormatName(result);
                }

                return (result);
            }
        }

        /// <summary>
        /// The attribute's usage flags are intersected with the component's, so a component can
        /// only narrow usage. For example, if the attribute allows two flags and the component
        /// allows one of them, only that one remains.
        /// </summary>
        public virtual MetaUsage Usage
        {
            get
            {
                var result = metaAttribute.Usage;

                if (component != null)
                {
                    result = result & component.Usage;
                }
                return (result);
            }
        }

        public bool HasSimpleInitValue { get; private set; }

        public object SimpleInitValue { get; private set; }

        public Delegate InitValueExpression { get; private set; }

        /// <summary>
        /// True when either a simple value or a compiled expression exists; SetInitValue uses this
        /// to decide whether to write.
        /// </summary>
        public bool HasInitValue { get { return HasSimpleInitValue || InitValueExpression != null; } }

        internal virtual MetaAttribute Attribute { get { return metaAttribute; } }

        /// <summary>
        /// Übersteuert die Basisfunktion
        /// </summary>
        /// <returns>Typ- und Namensbeschreibung</returns>
        public override string ToString()
        {
            // Yields the runtime type name, a colon and Name, such as
            // "AlveFen.FFrx.MetaData.MetaOneToOne:Customer"; like Name, it needs metaAttribute.
            return string.Concat
            (
                GetType().ToString(),
                ":",
                Name
            );
        }

        /// <summary>
        /// SetValue substitutes this value for a null value, and GetInitValue falls back to it, so
        /// an override changes both.
        /// </summary>
        public virtual object GetDefaultValue()
        {
            return null;
        }

        /// <summary>
        /// Prüft ob das MetaObject für den angegebenen Zweck geeignet ist
        /// </summary>
        /// <param name="usage">Abzuprüfender Nutzungs-Zweck</param>
        /// <returns>True, falls nicht False</returns>
        public bool SupportUsage(MetaUsage usage) => (Usage & usage) > 0;

        /// <summary>
        /// Zeigt an, ob der MetaObject-Value gelesen werden kann
        /// </summary>
        /// <param name="instance">Datenobjekt, falls erforderlich</param>
        /// <returns>True falls möglich, ansonsten False</returns>
        public virtual bool CanRead(object instance, bool findInstance = true)
        {
            // With findInstance set, the component may map the passed object to the instance that
            // actually holds the member. Callers that have already mapped it pass false, as
            // GetValue and SetValue do.
            if ((component != null) && (findInstance))
            {
                instance = component.FindInstance(instance);
            }

            if (instance == null)
            {
                return false;
            }
            else if (QueryIValueAccessGetter(instance, out var iValueAccessGetter))
            {
                // Finding the wrapper has just invoked the member's getter; the wrapper's own flag
                // decides whether the value is readable.
                return iValueAccessGetter.CanReadValueAccess;
            }
            else switch (MemberInfo)
            {
                case PropertyInfo pi:
                    // A property is readable only if it has a getter that is not private; a field
                    // is always readable.
                    return (pi.CanRead && !(pi.GetGetMethod(true).IsPrivate));
                case FieldInfo _:
                    return (true);
                default:
                    return (false);
            }
        }

        /// <summary>
        /// Zeigt an, ob der MetaObject-Value geschrieben werden kann
        /// </summary>
        /// <param name="instance">Datenobjekt, falls erforderlich</param>
        /// <returns>True falls möglich, ansonsten False</returns>
        public virtual bool CanWrite(object instance, bool findInstance = true)
        {
            if ((component != null) && (findInstance))
            {
                instance = component.FindInstance(instance);
            }

            if (instance == null)
            {
                return false;
            }

            // a member declared of a value type holds no value access: its getter (perhaps a computed one) is not asked
            // (MemberType is not asked: for a value-access wrapper it is the type of the wrapped value)
            var declaredType = (MemberInfo as PropertyInfo)?.PropertyType ?? (MemberInfo as FieldInfo)?.FieldType;
            if (declaredType?.IsValueType != true && QueryIValueAccessSetter(instance, out var iValueAccessSetter))
            {
                return (iValueAccessSetter.CanWriteValueAccess);
            }
            else switch (MemberInfo)
            {
                case PropertyInfo pi:
                    // A property needs a setter that is not private; a field must not be readonly.
                    return (pi.CanWrite && !(pi.GetSetMethod(true).IsPrivate));
                case FieldInfo fi:
                    return (!fi.IsInitOnly);
                default:
                    return (false);
            }
        }

        /// <summary>
        /// Liefert den Initialwert des MetaObject
        /// </summary>
        /// <param name="instance">Datenobjekt, falls erforderlich</param>
        /// <returns>Initialwert</returns>
        public object GetInitValue(object instance)
        {
            // A simple init value takes precedence. Without an instance the expression cannot run,
            // so SimpleInitValue is returned, which is null when none was declared.
            if (HasSimpleInitValue || instance == null)
            {
                return SimpleInitValue;
            }
            else if(InitValueExpression!=null)
            {
                // DynamicInvoke passes the instance as the single lambda argument, so it must be
                // of the declaring type the expression was compiled for.
                return InitValueExpression.DynamicInvoke(instance);
            }
            else
            {
                // With neither a simple value nor an expression, the member's default value is the
                // init value.
                return GetDefaultValue();
            }
        }

        public bool SetInitValue(object instance, bool onlyIfHasInitValue)
        {
            // With onlyIfHasInitValue false, the member is written even without an init value,
            // then with GetDefaultValue's result. With true and no init value, nothing is written
            // and false is returned.
            if (HasInitValue || onlyIfHasInitValue == false)
            {
                return SetValue(instance, GetInitValue(instance), true);
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Liest den MetaObject-Value entsprechend den im Metaweb angegebenen Daten
        /// </summary>
        /// <param name="instance">Datenobjekt, falls erforderlich</param>
        /// <returns>Gelesenen Wert</returns>
        public virtual object GetValue(object instance, bool findInstance = true, bool onlyActive = false)
        {
            if ((component != null) && (findInstance))
            {
                instance = component.FindInstance(instance);
            }

            object result;

            // The instance is already mapped, so CanRead gets false to avoid a second
            // FindInstance.
            if (!CanRead(instance, false))
            {
                result = null;
            }
            else if (QueryIValueAccessGetter(instance, out var iValueAccessGetter))
            {
                // A wrapper held by the member is unwrapped: the caller receives its ValueAccess,
                // not the wrapper object.
                result = iValueAccessGetter.ValueAccess;
            }
            else if(valueGetter!=null)
            {
                result = valueGetter(instance);
            }
            else
            {
                result = null;
            }

            // With onlyActive, a value that implements IActiveControl and reports IsActive false
            // is returned as null.
            if (onlyActive)
            {
                if (result is IActiveControl iap)
                {
                    if (iap.IsActive == false)
                    {
                        result = null;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Setzt den MetaObject-Value entsprechend den im Metaweb angegebenen Daten
        /// </summary>
        /// <param name="instance">Datenobjekt, falls erforderlich</param>
        /// <param name="value">Neuer Wert</param>
        /// <returns>True, wenn erfolgreich, ansonsten false</returns>
        public virtual bool SetValue(object instance, object value, bool findInstance = true)
        {
            object originInstance = null;

            if ((component != null) && (findInstance))
            {
                // originInstance receives the object the lookup started from. It stays null when
                // no mapping takes place, and after the write it is handed to
                // EnsureInstanceReference.
                instance = component.FindInstance(instance, out originInstance);
            }

            if (!CanWrite(instance, false))
            {
                return false;
            }
            else if (QueryIValueAccessSetter(instance, out var iValueAccessSetter))
            {
                // A wrapper held by the member takes the value; this path returns true without
                // calling EnsureInstanceReference.
                iValueAccessSetter.ValueAccess = value;
                return true;
            }
            else if(valueSetter!=null)
            {
                // instance is passed by ref because the setter of a struct property writes a
                // reboxed copy back into it, and a null value is replaced by GetDefaultValue. The
                // component then receives both the original and the possibly new instance, and its
                // answer becomes the result.
                valueSetter(ref instance, value ?? GetDefaultValue());
                return (component == null) || component.EnsureInstanceReference(originInstance, instance);
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// A member is searched including inherited attributes; without a member, the declaring
        /// type and its interfaces are searched.
        /// </summary>
        public Attribute FindAttribute(Type attributeType)
        {
            return (MemberInfo != null) ? FindAttribute(MemberInfo, attributeType, true) : FindAttribute(DeclaringType, attributeType, true);
        }

        internal static void AttachObject<T>(T metaObject, MetaObject parent, List<T> list) where T : MetaObject
        {
            // Entries are keyed by Name. A new object replaces an entry of the same name only when
            // that entry has a declaring type that is the same as, or a base of, the new one's, so
            // a member redeclared in a derived class replaces the base one. Otherwise the new
            // object is dropped and gets no parent.
            var e = list.FirstOrDefault(o => o.Name == metaObject.Name);

            if (e == null || (e.DeclaringType != null && e.DeclaringType.IsAssignableFrom(metaObject.DeclaringType)))
            {
                if (e != null)
                {
                    list.Remove(e);
                }
                list.Add(metaObject);
                (metaObject as IComposite).Parent = parent;
            }
        }

        internal static Attribute FindAttribute(MemberInfo MemberInfo, Type attributeType, bool inherit = true)
        {
            // Returns the first custom attribute that is an instance of attributeType, so derived
            // attribute classes match as well; interfaces are not searched here.
            foreach (var a in MemberInfo.GetCustomAttributes(inherit))
            {
                if (attributeType.IsInstanceOfType(a))
                {
                    return (a as Attribute);
                }
            }

            return (null);
        }

        internal static Attribute FindAttribute(Type type, Type attributeType, bool inherit = true)
        {
            foreach (var a in type.GetCustomAttributes(inherit))
            {
                if (attributeType.IsInstanceOfType(a))
                {
                    return (a as Attribute);
                }
            }

            // When the type itself has no match, each interface from GetInterfaces is searched
            // recursively in the returned order, and the first match wins.
            foreach (var ti in type.GetInterfaces())
            {
                var a = FindAttribute(ti, attributeType, inherit);
                if (a != null)
                {
                    return (a);
                }
            }

            return (null);
        }

        internal static T FindAttribute<T>(Type type) where T : Attribute
        {
            return (FindAttribute(type, typeof(T)) as T);
        }

        internal static T FindAttribute<T>(MemberInfo MemberInfo) where T : Attribute
        {
            return (FindAttribute(MemberInfo, typeof(T)) as T);
        }

        private void ExposeValueAccess()
        {
            if (MemberInfo is PropertyInfo pi)
            {
                if (pi.CanRead)
                {
                    // Builds instance => (object)((DeclaringType)instance).Property. A static
                    // getter gets a null target, so the instance argument is ignored.
                    var instancePar = Expression.Parameter(typeof(object), "instance");

                    var propGetExpr =
                        Expression.TypeAs
                        (
                            Expression.Property
                            (
                                pi.GetGetMethod(true).IsStatic ? null : Expression.Convert(instancePar, pi.DeclaringType),
                                pi
                            ),
                            typeof(object)
                        );

                    valueGetter =
                        Expression.Lambda<ValueGetter>
                        (
                            propGetExpr,
                            instancePar
                        )
                        .Compile();
                }

                if (pi.CanWrite)
                {
                    var runtimeValueType = pi.PropertyType;

                    var instanceParRef =
                        Expression.Parameter(typeof(object).MakeByRefType(), "instance");
                    var valueParRef =
                        Expression.Parameter(typeof(object), "value");

                    Expression assignExpr;

                    // A static setter ignores the instance, so the plain call is compiled and no
                    // write-back is needed.
                    bool isStatic = pi.GetSetMethod(true).IsStatic;

                    assignExpr = Expression.Call
                    (
                        isStatic ? null : Expression.Convert(instanceParRef, pi.DeclaringType),
                        pi.GetSetMethod(true),
                        Expression.Convert(valueParRef, runtimeValueType)
                    );
                    if (isStatic)
                    {
                        valueSetter =
                            Expression.Lambda<ValueSetter>
                            (
                                assignExpr,
                                instanceParRef,
                                valueParRef
                            ).Compile();
                        return;
                    }

                    Expression blockExpr;

                    // For a struct declaring type, a call on the converted instance would change
                    // only a copy. The block therefore unboxes into a local, calls the setter on
                    // it and writes the reboxed struct back through the ref parameter; reference
                    // types are set in place.
                    if (pi.DeclaringType.IsValueType)
                    {
                        var instanceTyped = Expression.Variable(pi.DeclaringType, "instanceTyped");

                        blockExpr = Expression.Block
                        (
                            new ParameterExpression[] { instanceTyped },
                            Expression.Assign(instanceTyped, Expression.Convert(instanceParRef, pi.DeclaringType)),
                            Expression.Call(instanceTyped, pi.GetSetMethod(true), Expression.Convert(valueParRef, runtimeValueType)),
                            Expression.Assign(instanceParRef, Expression.Convert(instanceTyped, typeof(object)))
                        );
                    }
                    else
                    {
                        blockExpr = assignExpr;
                    }

                    valueSetter =
                        Expression.Lambda<ValueSetter>
                        (
                            blockExpr,
                            instanceParRef,
                            valueParRef
                        ).Compile();
                }
            }
            else if(MemberInfo is FieldInfo fieldInfo)
            {
                // Fields use reflection calls instead of compiled expressions, and a readonly
                // field gets no setter.
                valueGetter = instance => fieldInfo.GetValue(instance);
                if (!fieldInfo.IsInitOnly)
                {
                    valueSetter = (ref object instance, object value) => fieldInfo.SetValue(instance, value);
                }
            }
        }

        /// <summary>
        /// Übersetzt einen Lambda-Ausdruck "p => ..." (Dynamic LINQ) über eine Instanz von itType
        /// </summary>
        private static Delegate ParseAndCompileLambda(Type itType, string expression)
        {
            // Text before "=>" names the parameter, and without an arrow the parameter is "it".
            // For example, "p => p.Count > 0" yields parameter p and body " p.Count > 0", while
            // "Count > 0" yields parameter it and the whole string as body. The result type is
            // left for the parser to infer.
            var arrow = expression.IndexOf("=>", StringComparison.Ordinal);
            var parameter = Expression.Parameter(itType, arrow < 0 ? "it" : expression.Substring(0, arrow).Trim());
            var body = arrow < 0 ? expression : expression.Substring(arrow + 2);
            return System.Linq.Dynamic.Core.DynamicExpressionParser.ParseLambda(new System.Linq.Dynamic.Core.ParsingConfig { AllowEqualsAndToStringMethodsOnObject = true }, new[] { parameter }, (Type)null, body).Compile();
        }

        private delegate object ValueGetter(object instance);

        /// <summary>
        /// The ref parameter lets a setter replace the boxed instance, as the struct case in
        /// ExposeValueAccess does.
        /// </summary>
        private delegate void ValueSetter(ref object instance, object value);

        /// <summary>
        /// Reads the member and reports whether its value is non-null; only the two wrapper probes
        /// below use it.
        /// </summary>
        private bool QueryMemberValue(object instance, out object result)
        {
            result = null;

            if (valueGetter != null)
            {
                result =
                    valueGetter(instance);
            }

            return (result != null);
        }

        /// <summary>
        /// True only when the member's current value implements IValueAccessGetter; a null value or
        /// a missing getter yields false.
        /// </summary>
        private bool QueryIValueAccessGetter(object instance, out IValueAccessGetter result)
        {
            if (QueryMemberValue(instance, out var obj))
            {
                if (obj is IValueAccessGetter valueAccessGetter)
                {
                    result = valueAccessGetter;
                    return (true);
                }
            }
            result = null;
            return (false);
        }

        private bool QueryIValueAccessSetter(object instance, out IValueAccessSetter result)
        {
            if (QueryMemberValue(instance, out var obj))
            {
                if (obj is IValueAccessSetter valueAccessSetter)
                {
                    result = valueAccessSetter;
                    return (true);
                }
            }
            result = null;
            return (false);
        }
    }
}
