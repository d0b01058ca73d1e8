/*
 * Represents one end of a two-way binding: it resolves a member on a data context, reads and
 * writes that member, and applies an optional converter in each direction. The member can be a
 * public property, an indexer written as "[a,b]", or a dynamic member. A source and a target
 * instance are paired through Obverse, and changes move between them through OnChanged and Update.
 * The isUpdating flag stops a value copied into one side from being pushed straight back.
 * Assigning DataContext or Property re-resolves the accessors and immediately triggers a sync
 * through OnChanged.
 */
using AlveFen.FFrx.Common.Objects;
using Microsoft.CSharp.RuntimeBinder;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Dynamic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;

namespace AlveFen.FFrx.Binding
{
    /// <summary>The <b>BindingDestination</b> class represents directional destination object referenced by a XML Binding.</summary>
    public sealed class BindingDestination : DisposableObject
    {
        /// <summary>
        /// Watched for PropertyChanged when it implements INotifyPropertyChanged; the DataContext
        /// setter moves the subscription from the old object to the new one.
        /// </summary>
        private object dataContext;
        private string property;
        private PropertyInfo propertyInfo;
        /// <summary>
        /// Index arguments for the indexer form. It is null for plain and dynamic members, and
        /// RawValue relies on that to tell the indexer case apart.
        /// </summary>
        private object[] propertyParams;
        /// <summary>
        /// These call sites are built only when reflection finds no property and the context
        /// implements IDynamicMetaObjectProvider.
        /// </summary>
        private dynamic propertyDynamicGet;
        private dynamic propertyDynamicSet;
        /// <summary>
        /// Guard that is true while Update copies the obverse value, so the resulting OnChanged
        /// does not start another Update.
        /// </summary>
        private bool isUpdating;
        /// <summary>
        /// The Value setter uses this converter when writing into this destination. The first
        /// NotImplementedException sets it to null, so a converter that supports only one direction
        /// stops being called for the other.
        /// </summary>
        private IBindingConverter convert;
        /// <summary>
        /// The Value getter uses this converter when reading, and it is dropped the same way on
        /// NotImplementedException.
        /// </summary>
        private IBindingConverter convertBack;
        /// <summary>
        /// Last value read or written. It is returned as-is when no readable accessor is resolved.
        /// </summary>
        private object rawValue;



        /// <summary>Initializes a new instance of the <see cref="BindingDestination"/> class.</summary>
        internal BindingDestination(BindingContext context, bool isSource)
        {
            this.Context = context;
            this.IsSource = isSource;
        }



        // *** events

        /// <summary>Gets or sets a event notifier to be invoked when the value of this destination changes.</summary>
        public event EventHandler Changed;



        // *** properties

        /// <summary>Gets the target a part of binding</summary>
        public BindingContext Context { get; private set; }

        /// <summary>Gets target <see cref="BindingDestination"/> which pair with this.</summary>
        public BindingDestination Obverse { get; internal set; }

        /// <summary>Gets a boolean value that indicate whether this source or not.</summary>
        public bool IsSource { get; private set; }

        /// <summary>Gets a boolean value that indicate whether this target or not.</summary>
        public bool IsTarget { get { return !IsSource; } }

        /// <summary>Gets or sets the value converter.</summary>
        public IBindingConverter Converter
        {
            // Returns whichever direction has not been dropped, so it stays non-null until both
            // have thrown NotImplementedException.
            get { return this.convert ?? convertBack; }
            set { this.convert = value; this.convertBack = value; }
        }

        /// <summary>Gets or sets the binding tag.</summary>
        public IBindingTag Tag { get; set; }

        /// <summary>Gets or sets the DataContext whose property is referrenced by this binding.</summary>
        public object DataContext
        {
            get { return dataContext; }
            set
            {
                // Reference equality; assigning the same object again does not resubscribe or
                // re-resolve.
                if (dataContext == value) { return; }

                if (dataContext is INotifyPropertyChanged)
                { ((INotifyPropertyChanged)dataContext).PropertyChanged -= OnPropertyChanged; }
                dataContext = value;
                if (dataContext is INotifyPropertyChanged)
                { ((INotifyPropertyChanged)dataContext).PropertyChanged += OnPropertyChanged; }

                // Runs after the swap so the stored name is resolved against the new object's
                // type; this also fires OnChanged.
                Property = property;
            }
        }

        /// <summary>Gets or sets the name of source or target property.</summary>
        public string Property
        {
            get { return property; }
            set
            {
                property = value;

                if (dataContext != null && !string.IsNullOrEmpty(property))
                {
                    // Indexer form, e.g. "[2,x]" becomes the text "2,x", which splits into two
                    // pieces "2" and "x".
                    if (property.StartsWith("[") && property.EndsWith("]"))
                    {
                        string[] paramExpressions = property.Substring(1, property.Length - 2).Split(',');

                        // *** supports indexer
                        propertyInfo = dataContext.GetType().GetProperties().FirstOrDefault(pinfo =>
                            pinfo.GetIndexParameters().Length == paramExpressions.Length && paramExpressions.Length > 0
                            );
                        if (propertyInfo == null) { throw new InvalidOperationException("No property for indexer found."); }

                        // Each piece is cast to the parameter type at the same position. Pieces
                        // are not trimmed, so "[1, 2]" passes " 2" for the second argument.
                        propertyParams = propertyInfo.GetIndexParameters().Select(p => XtConvert.CastValue(p.ParameterType, paramExpressions[p.Position], true)).ToArray();
                        propertyDynamicGet = null;
                        propertyDynamicSet = null;
                    }
                    else
                    {
                        // Public instance lookup by exact, case-sensitive name.
                        propertyInfo = dataContext.GetType().GetProperty(property);
                        propertyParams = null;
                        propertyDynamicGet = null;
                        propertyDynamicSet = null;

                        // Dynamic fallback, e.g. an ExpandoObject key, read and written through C#
                        // runtime binder call sites.
                        if (propertyInfo == null && dataContext is IDynamicMetaObjectProvider)
                        {
                            CallSiteBinder getMember = Microsoft.CSharp.RuntimeBinder.Binder.GetMember(CSharpBinderFlags.None, property, typeof(object), new List<CSharpArgumentInfo> { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) });
                            propertyDynamicGet = CallSite<Func<CallSite, object, object>>.Create(getMember);

                            CallSiteBinder setMember = Microsoft.CSharp.RuntimeBinder.Binder.SetMember(CSharpBinderFlags.None, property, typeof(object), new List<CSharpArgumentInfo> { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null), CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) });
                            propertyDynamicSet = CallSite<Func<CallSite, object, object, object>>.Create(setMember);
                        }
                    }
                }
                else
                {
                    // A null context or empty name clears every accessor, which leaves IsAssigned
                    // false unless a Tag is set.
                    propertyInfo = null;
                    propertyParams = null;
                    propertyDynamicGet = null;
                    propertyDynamicSet = null;
                }

                // Fires on every assignment, including clearing, so a target re-pulls its source
                // and a source pushes to its obverse.
                OnChanged(false);
            }
        }

        /// <summary>Gets or sets the raw value of property.</summary>
        public object RawValue
        {
            get
            {
                try
                {
                    if (propertyInfo != null && propertyInfo.CanRead)
                    {
                        rawValue = propertyInfo.GetValue(dataContext, propertyParams);
                    }
                    if (propertyDynamicGet != null)
                    {
                        rawValue = propertyDynamicGet.Target(propertyDynamicGet, dataContext);
                    }
                }
                catch (TargetInvocationException ex)
                {
                    // For an indexer, an out-of-range index reads as null, e.g. "[5]" on a
                    // three-item list. Any other failure rethrows the inner exception with its
                    // original stack trace.
                    if (propertyParams != null && (ex.InnerException is IndexOutOfRangeException || ex.InnerException is ArgumentOutOfRangeException)) { rawValue = null; }
                    else { ExceptionDispatchInfo.Capture(ex.InnerException).Throw(); }
                }

                return rawValue;
            }
            set
            {
                try
                {
                    if (propertyInfo != null && propertyInfo.CanWrite)
                    {
                        propertyInfo.SetValue(dataContext, value, propertyParams);
                    }
                    if (propertyDynamicSet != null)
                    {
                        propertyDynamicSet.Target(propertyDynamicSet, dataContext, value);
                    }
                }
                catch (TargetInvocationException ex)
                { ExceptionDispatchInfo.Capture(ex.InnerException).Throw(); }

                // Cached even when no writable accessor took the value, so a later read without a
                // readable accessor returns it.
                rawValue = value;
            }
        }

        /// <summary>Gets or sets the converted value of property.</summary>
        public object Value
        {
            get
            {
                object value = null;

                if (IsAssigned)
                {
                    value = this.RawValue;
                }
                else
                {
                    // An unassigned destination stands for the whole data context object, and
                    // convertBack still applies to it.
                    value = dataContext;
                }

                if (convertBack != null)
                {
                    try
                    {
                        value = convertBack.ConvertBack(this, value);
                    }
                    catch (NotImplementedException) { convertBack = null; }
                }

                return value;
            }
            set
            {
                object convertedValue = value;
                if (convert != null)
                {   // invoke converter
                    try
                    {
                        // The converter runs even when the destination is unassigned; in that case
                        // its result is then discarded.
                        convertedValue = convert.Convert(this, convertedValue);
                    }
                    catch (NotImplementedException) { convert = null; }
                }

                if (IsAssigned == true)
                {
                    // Also applies right after convert was dropped above, so the raw value is
                    // still cast to the property type. The dynamic path receives the value uncast.
                    if (convert == null)
                    {  // cast proper if conveter is not exist
                        if (propertyInfo != null && propertyInfo.CanWrite) { convertedValue = XtConvert.CastValue(propertyInfo.PropertyType, convertedValue, true); }
                    }

                    this.RawValue = convertedValue;
                    // Notifies only when a write happened. During Update this fires Changed and
                    // Tag.Update but does not propagate further.
                    this.OnChanged(false);
                }
            }
        }

        /// <summary>Gets a boolean value that indicate whether is assigned property.</summary>
        public bool IsAssigned
        {
            // A Tag alone marks the destination as assigned, even when no member is resolved.
            get
            { return dataContext != null && (propertyInfo != null || propertyDynamicGet != null || propertyDynamicSet != null || Tag != null); }
        }

        /// <summary>Updates destination value by obverse source</summary>
        public bool Update()
        {
            if (IsDisposingOrDisposed == true) { return false; }
            if (Obverse == null || Obverse.IsDisposingOrDisposed) { return false; }
            // Returns false without copying when already inside an update or when nothing is
            // assigned.
            if (isUpdating == false && IsAssigned == true)
            {
                isUpdating = true;
                // The finally block resets the guard even if a converter or setter throws.
                try { Value = Obverse.Value; }
                finally { isUpdating = false; }
                return true;
            }

            return false;
        }

        /// <summary>Invokes another object's method.</summary>
        public bool InvokeMethod(string name, object[] parameters, out object result)
        {
            result = null;

            object value = Value;
            if (value == null) { return false; }
            // Overloads are tried in reflection order; the first one whose arguments all fit is
            // invoked.
            foreach (MethodInfo method in value.GetType().GetMethods().Where(m => m.Name == name))
            {
                List<object> paramList = new List<object>();
                ParameterInfo[] infos = method.GetParameters();
                // More arguments than parameters can never fit this overload.
                if (parameters.Length > infos.Length) { continue; }
                for (int i = 0; i < infos.Length; i++)
                {
                    if (i < parameters.Length)
                    {
                        // IsInstanceOfType is false for null, so null arguments go through
                        // CastValue.
                        if (infos[i].ParameterType.IsInstanceOfType(parameters[i]))
                        {
                            paramList.Add(parameters[i]);
                        }
                        else
                        {
                            try
                            {
                                paramList.Add(XtConvert.CastValue(infos[i].ParameterType, parameters[i], false));
                            }
                            catch { break; }
                        }
                    }
                    else
                    {
                        // Missing trailing arguments are filled from defaults only when the
                        // parameter is optional.
                        if (infos[i].IsOptional == false) { break; }
                        else { paramList.Add(infos[i].DefaultValue); }
                    }
                }

                // Equal counts mean every parameter received a value.
                if (paramList.Count == infos.Length)
                {
                    // Exceptions thrown by the invoked method are not caught here;
                    // MethodInfo.Invoke wraps them in TargetInvocationException.
                    result = method.Invoke(value, paramList.ToArray());
                    return true;
                }
            }

            return false;
        }



        // *** overrides

        /// <summary>Releases the unmanaged resources used by the <see cref="DisposableObject"/> and optionally releases the managed resources.</summary>
        protected override void Dispose(bool isDisposing)
        {
            if (isDisposing == true)
            {
                // Clearing DataContext also unsubscribes from PropertyChanged and runs the
                // Property setter, which drops the resolved accessors.
                Context = null;
                Changed = null;
                DataContext = null;
                // Only the surviving converter direction is reachable through Converter, so it is
                // the one disposed.
                if (Converter is IDisposable) { ((IDisposable)Converter).Dispose(); }
                if (Tag is IDisposable) { ((IDisposable)Tag).Dispose(); }
            }
        }



        // *** private methods

        private void OnChanged(bool propertyChanged)
        {
            if (IsDisposingOrDisposed == true) { return; }
            if (isUpdating == false)
            {
                // A target re-pulls from its source on any change that did not come from
                // PropertyChanged. A source pushes every change to its obverse. A PropertyChanged
                // raised by a target's own context is pushed nowhere.
                if (IsTarget == true && propertyChanged == false) { Update(); }
                if (IsSource == true && Obverse != null) { Obverse.Update(); }
            }

            // Raised even while updating, so listeners see values copied by Update.
            this.Changed?.Invoke(this, EventArgs.Empty);

            // The tag is refreshed only for changes that did not come from the data context's
            // PropertyChanged.
            if (propertyChanged == false && Tag != null) { Tag.Update(this); }
        }

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Compares against the stored text verbatim, so an indexer string such as "[0]"
            // matches only if the notifier reports that same text.
            if (e.PropertyName == property) { OnChanged(true); }
        }
    }
}
