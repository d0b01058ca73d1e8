/*
 * Wraps an observable object in a dynamic view model. A read by name goes through ReadValue, which
 * checks single children, named child sets, own fields, a wrapped view model and then a public
 * property of the observable via reflection, before applying any registered getter injection. A
 * write passes an optional setter injection and then goes to a settable observable property
 * (inside IChangeControl.Change when the observable supports it) or to the own fields. Every value
 * read or written is remembered in shown, so UpdateField raises PropertyChanged only on a real
 * change. Child view models come from CreateChild with Parent and folder set, are registered as
 * context observers when they implement IMvcObserver<>, and live in named sets kept in order by
 * per-set comparisons; Destroy tears down owned children recursively.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using AlveFen.FFrx.Common;
using AlveFen.FFrx.Common.Collections;
using AlveFen.FFrx.Common.Objects;
using AlveFen.FFrx.MetaData;
using AlveFen.FFrx.Proxy;

namespace AlveFen.FFrx.Mvc
{
    /// <summary>
    /// ViewModel über einem Observable (Modell-Objekt oder anderes Objekt): zeigt dessen Properties und eigene Felder
    /// über AsDynamic und den Indexer, mit Value-Injections, benannten Mengen von Kind-ViewModels und PropertyChanged
    /// mit den Feldnamen
    /// </summary>
    public class MvcViewModel : DynamicProxy, INotifyPropertyChanged
    {
        /// <summary>
        /// Getter oder Setter eines Feldes: p ist das ViewModel (dynamic), v der einfache Wert bzw. der zu setzende Wert;
        /// der Setter gibt den zu speichernden Wert zurück
        /// </summary>
        public delegate object InjectionHandler(dynamic p, object v);

        private sealed class Injection
        {
            public InjectionHandler Getter;
            public InjectionHandler Setter;
        }

        /// <summary>
        /// Values of names that have no writable property on the observable.
        /// </summary>
        private readonly Dictionary<string, object> fields = new Dictionary<string, object>();
        /// <summary>
        /// Last value read or written per name: the basis of change detection in UpdateField and
        /// the list of names UpdateFields and NotifyFields visit.
        /// </summary>
        private readonly Dictionary<string, object> shown = new Dictionary<string, object>();
        /// <summary>
        /// Keyed by field name, or by "set.field" for the children of a set, which FindInjection
        /// looks up on their parent.
        /// </summary>
        private readonly Dictionary<string, Injection> injections = new Dictionary<string, Injection>();
        /// <summary>
        /// Single children by key, as managed by UpdateSingle.
        /// </summary>
        private readonly Dictionary<string, MvcViewModel> singles = new Dictionary<string, MvcViewModel>();
        private readonly Dictionary<string, ObservableCollection<MvcViewModel>> sets = new Dictionary<string, ObservableCollection<MvcViewModel>>();
        /// <summary>
        /// Per set name; used by Insert and Sort, and a set without an entry keeps insertion order
        /// because Insert then appends.
        /// </summary>
        private readonly Dictionary<string, Comparison<dynamic>> comparisons = new Dictionary<string, Comparison<dynamic>>();
        /// <summary>
        /// Rerun by UpdateSet(name, deep) so a mirrored set can be brought up to date on demand.
        /// </summary>
        private readonly Dictionary<string, Action> synchronizedSets = new Dictionary<string, Action>();
        /// <summary>
        /// Nesting counter per set name; a key is present only while the count is above zero.
        /// </summary>
        private readonly Dictionary<string, int> updating = new Dictionary<string, int>();
        /// <summary>
        /// Unsubscribe actions run once by Destroy.
        /// </summary>
        private readonly List<Action> detachActions = new List<Action>();
        private object observable;
        private MvcContext mvcContext;
        /// <summary>
        /// The context this instance was added to as observer, kept so Destroy removes it from that
        /// same context even if MvcContext later resolves differently.
        /// </summary>
        private MvcContext observedContext;
        private MetaSession metaSession;
        /// <summary>
        /// The set name or single key under which CreateChild created this instance; used for the
        /// "folder.field" injection lookup.
        /// </summary>
        private string folder;
        /// <summary>
        /// Makes Destroy run only once.
        /// </summary>
        private bool destroyed;

        public MvcViewModel()
            : this(null)
        {
        }

        public MvcViewModel(string key)
        {
            // A null key is replaced by the folder name when CreateChild makes this a child.
            Key = key;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string Key { get; private set; }

        public MvcViewModel Parent { get; private set; }

        public object Observable
        {
            get { return observable; }
            set
            {
                observable = value;
                // Every known field name is notified so bindings re-read against the new object;
                // shown is not updated here.
                NotifyFields();
            }
        }

        /// <summary>
        /// Gesetzter Kontext, sonst der des Observables, sonst der des Parents
        /// </summary>
        public MvcContext MvcContext
        {
            // Order: the explicitly set context, the observable's context when it is a
            // RichObservableObject, the observable itself when it is a context, then the parent's;
            // a child over a plain object thus inherits its parent's context.
            get { return mvcContext ?? (observable as RichObservableObject)?.MvcContext ?? observable as MvcContext ?? Parent?.MvcContext; }
            set { mvcContext = value; }
        }

        public MetaSession MetaSession
        {
            get { return metaSession ?? MvcContext?.MetaSession ?? Parent?.MetaSession; }
            set { metaSession = value; }
        }

        /// <summary>
        /// Das ViewModel als dynamic: Felder, Properties des Observables, Mengen und Einzel-Kinder
        /// </summary>
        public dynamic AsDynamic
        {
            get { return this; }
        }

        public object this[string field]
        {
            // Reads through GetValue, so the value is also recorded in shown.
            get { return GetValue(field); }
            set { SetValue(field, value); }
        }

        public void RegisterValueInjection(string field, InjectionHandler getter, InjectionHandler setter = null)
        {
            // Registering again replaces the earlier pair; without a setter a written value is
            // stored unchanged.
            injections[field] = new Injection { Getter = getter, Setter = setter };
        }

        /// <summary>
        /// Das Feld zeigt das Kind-ViewModel der Menge set, dessen Observable der Feldwert ist; gesetzt wird dessen Observable
        /// </summary>
        public void RegisterReferenceInjection(string field, string set, bool writable)
        {
            // Example: the field Owner holds object o and the set Persons holds child c with
            // Observable o; reading Owner gives c, and writing c (when writable) stores o. Null
            // and view model values pass through the getter unchanged.
            RegisterValueInjection(field, (p, v) => FindReference(set, v), writable ? (p, v) => (v as MvcViewModel)?.Observable ?? v : null);
        }

        /// <summary>
        /// Das Feld single zeigt das einzige ViewModel der Auswahl-Menge multi (sonst null); Setzen wählt es aus
        /// </summary>
        public void RegisterSingleSelectInjection(string single, string multi)
        {
            // Creates the selection set if it does not exist yet.
            var selection = GetChildren(multi);
            // Any change to the selection re-reads the single field and notifies only if the
            // result differs.
            selection.CollectionChanged += (s, e) => UpdateField(single, false);
            // The getter ignores the stored value and derives the result from the selection alone.
            RegisterValueInjection(single, (p, v) => selection.Count == 1 ? selection[0] : null, (p, v) =>
            {
                // The setter returns the view model itself, which SetValue then stores.
                SelectSingle(selection, v as MvcViewModel);
                return v;
            });
        }

        /// <summary>
        /// Die Menge name spiegelt die Observables der ViewModels von source und folgt deren Änderungen
        /// </summary>
        public void RegisterSynchronizedSet<T>(IEnumerable<T> source, string name) where T : MvcViewModel
        {
            // Each run replaces the whole set from the current Observables of source, in source
            // order.
            Action synchronize = () => ReplaceSet(name, source.Select(s => s.Observable).ToArray());
            synchronizedSets[name] = synchronize;
            // Fills the set once right away; later runs come from collection changes or UpdateSet.
            synchronize();
            if (source is INotifyCollectionChanged notifying)
            {
                NotifyCollectionChangedEventHandler handler = (s, e) => synchronize();
                notifying.CollectionChanged += handler;
                // Kept so Destroy unsubscribes from source.
                detachActions.Add(() => notifying.CollectionChanged -= handler);
            }
        }

        public ObservableCollection<MvcViewModel> GetChildren(string name)
        {
            // Sets are created lazily; the first request notifies the name so bindings pick up the
            // new collection.
            if (!sets.TryGetValue(name, out var set))
            {
                set = new ObservableCollection<MvcViewModel>();
                sets.Add(name, set);
                NotifyField(name);
            }
            return set;
        }

        /// <summary>
        /// Alle Einzel-Kinder und die ViewModels aller Mengen
        /// </summary>
        public IEnumerable<MvcViewModel> GetAllChildren()
        {
            // Distinct drops a view model that sits in several sets, for example also in a
            // selection; the array is a snapshot, so callers may change sets while iterating it.
            return singles.Values.Concat(sets.Values.SelectMany(s => s)).Distinct().ToArray();
        }

        public T GetSomeParent<T>() where T : MvcViewModel
        {
            // Starts at Parent, not at this instance, and throws when no ancestor is of type T.
            for (var parent = Parent; parent != null; parent = parent.Parent)
                if (parent is T result)
                    return result;
            throw new InvalidOperationException(string.Format("Parent from Type {0} not found!", typeof(T).Name));
        }

        /// <summary>
        /// True, solange die Menge name geändert wird
        /// </summary>
        public bool IsUpdating(string name)
        {
            // True while an Update, UpdateSet or ReplaceSet on the name is running, or while the
            // set itself reports IsNotifying.
            return updating.ContainsKey(name) || sets.TryGetValue(name, out var set) && set.IsNotifying;
        }

        /// <summary>
        /// Hält die Menge folder mit dem Observable im Schritt: Add legt ein TVM an, Refresh aktualisiert und sortiert es,
        /// Remove entfernt es; gibt das Kind-ViewModel zurück
        /// </summary>
        public TVM Update<TVM>(string folder, object observable, MvcObservableStatus status, object details, Comparison<dynamic> comparison = null) where TVM : MvcViewModel
        {
            var set = GetChildren(folder);
            // A given comparison stays stored for the folder and governs later inserts and sorts;
            // null keeps an earlier one.
            if (comparison != null)
                comparisons[folder] = comparison;
            // Children are matched by Equals on their Observable; the first match wins.
            var child = set.FirstOrDefault(c => Equals(c.Observable, observable));
            // The counter makes IsUpdating true for handlers fired by this change; finally keeps
            // it balanced on exceptions.
            BeginUpdating(folder);
            try
            {
                // Statuses other than Add, Refresh and Remove, such as Select, only look up the
                // existing child.
                switch (status)
                {
                    case MvcObservableStatus.Add:
                        // Add for an object already present changes nothing and returns the
                        // existing child.
                        if (child == null)
                        {
                            child = CreateChild(typeof(TVM), folder, observable);
                            Insert(set, child, folder);
                        }
                        break;
                    case MvcObservableStatus.Refresh:
                        if (child != null)
                        {
                            child.UpdateFields();
                            // Re-sorting follows the field refresh because the updated values may
                            // change the sort order.
                            Sort(set, folder);
                        }
                        break;
                    case MvcObservableStatus.Remove:
                        if (child != null)
                        {
                            // The removed child is destroyed but still returned.
                            set.Remove(child);
                            child.Destroy();
                        }
                        break;
                }
            }
            finally
            {
                EndUpdating(folder);
            }
            // A found child of another type than TVM yields null.
            return child as TVM;
        }

        public MvcViewModel Update(string folder, object observable, MvcObservableStatus status, object details, Comparison<dynamic> comparison = null)
        {
            return Update<MvcViewModel>(folder, observable, status, details, comparison);
        }

        /// <summary>
        /// Wie Update, dazu führt Select/UnSelect das Kind-ViewModel in der Auswahl-Menge selectionFolder
        /// </summary>
        public TVM UpdateWithSelection<TVM>(string folder, string selectionFolder, object observable, MvcObservableStatus status, object details, Comparison<dynamic> comparison = null) where TVM : MvcViewModel
        {
            var selection = GetChildren(selectionFolder);
            // Removing from the selection first keeps it from holding the child that Update is
            // about to destroy.
            if (status == MvcObservableStatus.Remove)
                foreach (var selected in selection.Where(c => Equals(c.Observable, observable)).ToArray())
                    selection.Remove(selected);
            var child = Update<TVM>(folder, observable, status, details, comparison);
            // Update does not create children for Select, so selecting an object missing from
            // folder returns null and selects nothing.
            if (child != null && status == MvcObservableStatus.Select && !selection.Contains(child))
                selection.Add(child);
            if (child != null && status == MvcObservableStatus.UnSelect)
                selection.Remove(child);
            return child;
        }

        public MvcViewModel UpdateWithSelection(string folder, string selectionFolder, object observable, MvcObservableStatus status, object details, Comparison<dynamic> comparison = null)
        {
            return UpdateWithSelection<MvcViewModel>(folder, selectionFolder, observable, status, details, comparison);
        }

        /// <summary>
        /// Das Einzel-Kind key: Add legt es an (oder ersetzt es bei anderem Observable), Refresh aktualisiert, Remove entfernt es
        /// </summary>
        public TVM UpdateSingle<TVM>(string key, object observable = null, MvcObservableStatus status = MvcObservableStatus.Add, object details = null) where TVM : MvcViewModel
        {
            // child stays null when no single exists under the key.
            singles.TryGetValue(key, out var child);
            switch (status)
            {
                case MvcObservableStatus.Add:
                    // A different observable replaces the old child: it is destroyed before the
                    // new one is created.
                    if (child != null && !Equals(child.Observable, observable))
                    {
                        singles.Remove(key);
                        child.Destroy();
                        child = null;
                    }
                    if (child == null)
                    {
                        child = CreateChild(typeof(TVM), key, observable);
                        singles.Add(key, child);
                        NotifyField(key);
                    }
                    break;
                case MvcObservableStatus.Refresh:
                    // Refresh only updates the child's fields; the key itself is not notified.
                    child?.UpdateFields();
                    break;
                case MvcObservableStatus.Remove:
                    // The destroyed child is still returned.
                    if (child != null)
                    {
                        singles.Remove(key);
                        child.Destroy();
                        NotifyField(key);
                    }
                    break;
            }
            return child as TVM;
        }

        /// <summary>
        /// Fügt der Menge name ein ViewModel für jedes noch fehlende Objekt hinzu
        /// </summary>
        public void UpdateSet(string name, IEnumerable observables)
        {
            // Only adds: existing children are never removed or reordered, and new ones are always
            // plain MvcViewModel instances inserted by the set's comparison.
            var set = GetChildren(name);
            BeginUpdating(name);
            try
            {
                foreach (var item in observables)
                    if (!set.Any(c => Equals(c.Observable, item)))
                        Insert(set, CreateChild(typeof(MvcViewModel), name, item), name);
            }
            finally
            {
                EndUpdating(name);
            }
        }

        /// <summary>
        /// Aktualisiert die Menge name: gleicht eine synchronisierte Menge ab, sortiert und aktualisiert die Felder ihrer ViewModels
        /// (deep: auch deren Kinder)
        /// </summary>
        public void UpdateSet(string name, bool deep)
        {
            // Synchronizing first means newly mirrored children are sorted and refreshed too.
            if (synchronizedSets.TryGetValue(name, out var synchronize))
                synchronize();
            // A set that was never created is left alone.
            if (!sets.TryGetValue(name, out var set))
                return;
            Sort(set, name);
            // Iterates a snapshot because refreshing children can change the set.
            foreach (var child in set.ToArray())
                child.UpdateFields(deep);
        }

        /// <summary>
        /// Die Menge name enthält danach genau die ViewModels der Objekte, in deren Reihenfolge
        /// </summary>
        public void ReplaceSet(string name, IEnumerable observables)
        {
            var set = GetChildren(name);
            // Materialized so the sequence is read once and membership can be checked repeatedly.
            var items = observables.Cast<object>().ToList();
            BeginUpdating(name);
            try
            {
                foreach (var child in set.Where(c => !items.Contains(c.Observable)).ToArray())
                {
                    set.Remove(child);
                    // Children owned by another view model are only removed, not destroyed.
                    if (child.Parent == this)
                        child.Destroy();
                }
                // Walks target positions after the removals: example [A,B,C] with items [C,A]
                // becomes [A,C], then C moves from 1 to 0 giving [C,A]. Order follows the input,
                // not the set's comparison.
                for (var i = 0; i < items.Count; i++)
                {
                    var index = IndexOf(set, items[i]);
                    if (index < 0)
                        set.Insert(i, CreateChild(typeof(MvcViewModel), name, items[i]));
                    else if (index != i)
                        set.Move(index, i);
                }
            }
            finally
            {
                EndUpdating(name);
            }
        }

        public void UpdateAllSets(bool deep)
        {
            // A key snapshot, because updating may change the dictionary.
            foreach (var name in sets.Keys.ToArray())
                UpdateSet(name, deep);
        }

        /// <summary>
        /// Liest das Feld neu und meldet es, wenn sich der Wert geändert hat (deep: ein eigenes Kind-ViewModel als Wert
        /// aktualisiert auch seine Felder)
        /// </summary>
        public void UpdateField(string name, bool deep)
        {
            object value;
            try
            {
                // A failing read drops the remembered value and notifies, so bindings re-read and
                // see the failure themselves.
                value = ReadValue(name);
            }
            catch (Exception)
            {
                shown.Remove(name);
                NotifyField(name);
                return;
            }
            // The first read of a name always counts as a change.
            var changed = !shown.TryGetValue(name, out var old) || !Equals(old, value);
            shown[name] = value;
            if (changed)
                NotifyField(name);
            // Deep updates reach only children owned by this instance, not view models borrowed
            // from other parents.
            if (deep && value is MvcViewModel child && child.Parent == this)
                child.UpdateFields(true);
        }

        /// <summary>
        /// Aktualisiert alle gezeigten und eigenen Felder (deep: auch die der Kind-ViewModels)
        /// </summary>
        public void UpdateFields(bool deep = false)
        {
            // Visits names that were read or set here; observable properties never read are not
            // visited.
            foreach (var name in shown.Keys.Union(fields.Keys).ToArray())
                UpdateField(name, false);
            // Children are updated deeply by this loop, so the field pass above stays shallow.
            if (deep)
                foreach (var child in GetAllChildren().Where(c => c.Parent == this))
                    child.UpdateFields(true);
        }

        public void NotifyField(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        public void NotifyFields()
        {
            foreach (var name in shown.Keys.Union(fields.Keys).ToArray())
                NotifyField(name);
        }

        protected virtual void OnCreate()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        protected override void Dispose(bool isDisposing)
        {
            // Only an explicit dispose destroys; the finalizer path does nothing.
            if (isDisposing)
                Destroy();
        }

        protected override object GetValue(string name)
        {
            // Recording the value lets a later UpdateField compare against what the binding last
            // saw.
            var value = ReadValue(name);
            shown[name] = value;
            return value;
        }

        protected override object SetValue(string name, object value)
        {
            var injection = FindInjection(name);
            if (injection?.Setter != null)
                value = injection.Setter(this, value);
            // With a wrapped view model as observable, writes are never forwarded to it but stored
            // in own fields; GetSetMethod(true) also accepts a non-public setter.
            var property = observable is MvcViewModel ? null : FindProperty(observable, name);
            if (property != null && property.GetSetMethod(true) != null)
            {
                // in einer Änderung des Observables: Undo-Schritt und Meldung an die Observer
                Action write = () => property.SetValue(observable, property.PropertyType.CastValue(value, property.PropertyType.IsNullable()));
                if (observable is IChangeControl changeControl)
                    changeControl.Change(write, MetaUsage.All);
                else
                    write();
            }
            else
                fields[name] = value;
            // Re-read so shown holds what the getter now reports after injection and conversion;
            // the name is then notified even if the value did not change.
            shown[name] = ReadValue(name);
            NotifyField(name);
            // Returns the value after the setter injection, not the re-read one.
            return value;
        }

        private object ReadValue(string name)
        {
            // The name Observable is reserved: it returns the wrapped object and bypasses
            // injections.
            if (name == nameof(Observable))
                return observable;
            var value = ReadPlainValue(name);
            var injection = FindInjection(name);
            // The getter receives the plain value as v.
            return injection?.Getter != null ? injection.Getter(this, value) : value;
        }

        private object ReadPlainValue(string name)
        {
            // Precedence is singles, sets, fields, wrapped view model, property, so a field named
            // like a set is hidden by the set.
            if (singles.TryGetValue(name, out var single))
                return single;
            if (sets.TryGetValue(name, out var set))
                return set;
            if (fields.TryGetValue(name, out var value))
                return value;
            // Delegates to the wrapped view model's ReadValue, including its injections.
            if (observable is MvcViewModel viewModel)
                return viewModel.ReadValue(name);
            // A null observable or a missing property yields null rather than an exception.
            return FindProperty(observable, name)?.GetValue(observable);
        }

        /// <summary>
        /// Eigene Injection des Feldes, sonst die des Parents für "Menge.Feld"
        /// </summary>
        private Injection FindInjection(string name)
        {
            if (injections.TryGetValue(name, out var injection))
                return injection;
            // Example: a child in set Orders reading Total without its own injection uses the
            // parent's "Orders.Total"; only the direct parent is checked.
            if (Parent != null && folder != null && Parent.injections.TryGetValue(folder + "." + name, out injection))
                return injection;
            return null;
        }

        private static PropertyInfo FindProperty(object instance, string name)
        {
            // Searching each level with DeclaredOnly finds a property redeclared in a derived type
            // at the most derived level first.
            for (var type = instance?.GetType(); type != null; type = type.BaseType)
            {
                var property = type.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                // Indexers are skipped so only plain named properties match.
                if (property != null && property.GetIndexParameters().Length == 0)
                    return property;
            }
            return null;
        }

        private object FindReference(string set, object value)
        {
            // Null and view models pass through unchanged, which lets the field also be assigned a
            // view model directly.
            if (value == null || value is MvcViewModel)
                return value;
            // The set name is read through ReadValue, so any enumerable value works; only its view
            // models are compared, and no match gives null.
            var items = ReadValue(set) as IEnumerable;
            return items?.OfType<MvcViewModel>().FirstOrDefault(c => Equals(c.Observable, value));
        }

        private void SelectSingle(ObservableCollection<MvcViewModel> selection, MvcViewModel item)
        {
            var context = MvcContext;
            // With a context, and an item that has an observable or no item at all, the selection
            // is expressed through the context's Select and UnSelect; the selection set is not
            // touched here.
            if (context != null && (item == null || item.Observable != null))
            {
                if (item != null)
                    context.Select(item.Observable, true);
                else
                    foreach (var selected in selection.Where(s => s.Observable != null).ToArray())
                        context.UnSelect(selected.Observable);
                return;
            }
            // Otherwise the selection set is edited directly to contain only item.
            foreach (var selected in selection.Where(s => s != item).ToArray())
                selection.Remove(selected);
            if (item != null && !selection.Contains(item))
                selection.Add(item);
        }

        private MvcViewModel CreateChild(Type type, string folder, object observable)
        {
            // The true argument allows a non-public parameterless constructor, so TVM must have
            // one.
            var child = (MvcViewModel)Activator.CreateInstance(type, true);
            // Fields are set directly rather than through Observable, so no notifications fire
            // before the child is set up.
            child.Parent = this;
            child.folder = folder;
            child.observable = observable;
            if (child.Key == null)
                child.Key = folder;
            // OnCreate runs after Parent, folder and observable are set, so overrides can already
            // reach context and injections.
            child.OnCreate();
            var context = child.MvcContext;
            // observedContext is remembered only when AddObserver reports success.
            if (context != null && IsObserver(child) && context.AddObserver(child))
                child.observedContext = context;
            return child;
        }

        private static bool IsObserver(object instance)
        {
            // True for any constructed IMvcObserver<T> the type implements.
            return instance.GetType().GetInterfaces().Any(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IMvcObserver<>));
        }

        private void Destroy()
        {
            if (destroyed)
                return;
            destroyed = true;
            // Children are destroyed first; Destroy does not remove this instance from its
            // parent's sets, the callers do that.
            foreach (var child in GetAllChildren().Where(c => c.Parent == this))
                child.Destroy();
            OnDestroy();
            foreach (var detach in detachActions)
                detach();
            detachActions.Clear();
            observedContext?.RemoveObserver(this);
            observedContext = null;
        }

        private void Insert(ObservableCollection<MvcViewModel> set, MvcViewModel child, string name)
        {
            // Without a comparison the child is appended; with one it goes before the first
            // element that sorts after it, e.g. Bert into [Anna, Carl] at index 1, and after any
            // equal elements.
            var index = set.Count;
            if (comparisons.TryGetValue(name, out var comparison))
                for (var i = 0; i < set.Count; i++)
                    if (comparison(child, set[i]) < 0)
                    {
                        index = i;
                        break;
                    }
            set.Insert(index, child);
        }

        private void Sort(ObservableCollection<MvcViewModel> set, string name)
        {
            if (!comparisons.TryGetValue(name, out var comparison))
                return;
            // OrderBy is a stable sort; elements are then moved into place one by one, and only
            // where the index differs, which limits notifications.
            var sorted = set.OrderBy(c => c, Comparer<MvcViewModel>.Create((x, y) => comparison(x, y))).ToArray();
            for (var i = 0; i < sorted.Length; i++)
            {
                var index = set.IndexOf(sorted[i]);
                if (index != i)
                    set.Move(index, i);
            }
        }

        private static int IndexOf(ObservableCollection<MvcViewModel> set, object observable)
        {
            for (var i = 0; i < set.Count; i++)
                if (Equals(set[i].Observable, observable))
                    return i;
            return -1;
        }

        private void BeginUpdating(string name)
        {
            // A missing key yields 0, so the first call stores 1.
            updating.TryGetValue(name, out var count);
            updating[name] = count + 1;
        }

        private void EndUpdating(string name)
        {
            // Must pair with BeginUpdating; the key is removed at zero so IsUpdating can test for
            // presence alone.
            if (--updating[name] == 0)
                updating.Remove(name);
        }
    }
}
