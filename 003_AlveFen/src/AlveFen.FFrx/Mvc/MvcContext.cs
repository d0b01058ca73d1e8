/*
 * Tracks a list of observers plus the observables they can see and have selected, and pushes add,
 * refresh, remove, select and unselect notifications to them. UpdateObservers first changes the
 * visible and selected sets, returning false without notifying anyone when the change has no
 * effect, then calls the observers through UIDispatcher. Observers are called through delegates
 * compiled once per observer type from their IMvcObserver<> interfaces and cached for all
 * contexts. With a MetaSession, ProvideObservers and ProvideObserver walk an observable's
 * composite references so a whole object tree is announced, and ProvideObserver replays current
 * state to one observer. The binding flags decide whether observers and observables are told which
 * contexts hold them.
 */
using AlveFen.FFrx.Common;
using AlveFen.FFrx.Common.Objects;
using AlveFen.FFrx.Diagnostics;
using AlveFen.FFrx.MetaData;
using AlveFen.FFrx.Threading;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text;

namespace AlveFen.FFrx.Mvc
{
	public class MvcContext : DisposableObject, IMvcObserverBinding
	{
		public readonly MetaSession MetaSession;

		/// <summary>
		/// Depth of nested ProvideObserver runs; providingObservers exists only while this is above
		/// zero.
		/// </summary>
		private int providingObserversNestedCount;

		/// <summary>
		/// While set, replays in ProvideObserver go only to these observers, and AddObserver and
		/// RemoveObserver keep it in step with the observer list.
		/// </summary>
		private List<object> providingObservers;

		public MvcContext(bool bindObservers, bool bindObservables)
			: this(null, bindObservers, bindObservables)
		{
		}

		private readonly List<object> observers = new List<object>();

		/// <summary>
		/// Contexts that have added this context as an observer, filled through
		/// IMvcObserverBinding; Dispose uses it to detach from them.
		/// </summary>
		private readonly List<MvcContext> inContexts = new List<MvcContext>();

		/// <summary>
		/// Observables currently shown; Refresh, Remove and Select only act on members.
		/// </summary>
		private readonly HashSet<object> visible = new HashSet<object>();

		/// <summary>
		/// Selected observables; stays a subset of visible, since Select requires visibility,
		/// Remove unselects first and Dispose clears both.
		/// </summary>
		private readonly HashSet<object> selected = new HashSet<object>();

		public MvcContext(MetaSession metaSession, bool bindObservers, bool bindObservables)
		{
			MetaSession = metaSession;
			BindObservers = bindObservers;
			BindObservables = bindObservables;
			// Both selections wrap the live sets, so they reflect later changes without being
			// rebuilt.
			Visible = new MvcSelection(visible);
			Selected = new MvcSelection(selected);
			UpdateObserverTicks = 0;
		}

		public MvcContext(MetaSession metaSession)
			: this(metaSession, true, true)
		{ }

		IEnumerable<MvcContext> IMvcObserverBinding.MvcContexts
		{
			get { return inContexts; }
		}

		void IMvcObserverBinding.AddMvcContext(MvcContext context)
		{
			inContexts.Add(context);
		}

		void IMvcObserverBinding.RemoveMvcContext(MvcContext context)
		{
			inContexts.Remove(context);
		}

		public bool BindObservers { get; private set; }

		public bool BindObservables { get; private set; }

		public IEnumerable<object> Observers { get { return observers; } }

		public MvcSelection Visible { get; private set; }

		public MvcSelection Selected { get; private set; }

		public ulong UpdateObserverTicks { get; private set; }

		public UndoManager UndoManager { get; set; }

		private delegate void Update(object observer, object observable, MvcObservableStatus status, object details);

		/// <summary>
		/// Keyed by observer type, then by observable type; static, so each observer type is
		/// reflected and compiled once for all contexts.
		/// </summary>
		private static readonly Dictionary<Type, Dictionary<Type, Update>> observerMap = new Dictionary<Type, Dictionary<Type, Update>>();

		/// <summary>
		/// Returns false for an observer already present. With BindObservers the observer is told
		/// about this context, and during a ProvideObserver run it also joins the replay targets.
		/// </summary>
		public bool AddObserver(object observer)
		{
			if (!ContainsObserver(observer))
			{
				observers.Add(observer);
				if (BindObservers && observer is IMvcObserverBinding)
				{
					var observerBinding = (IMvcObserverBinding)observer;
					if (!observerBinding.MvcContexts.Contains(this))
						observerBinding.AddMvcContext(this);
				}
				if (providingObservers != null)
					if (!providingObservers.Contains(observer))
						providingObservers.Add(observer);
				return true;
			}
			return false;
		}

		public bool RemoveObserver(object observer)
		{
			if (ContainsObserver(observer))
			{
				observers.Remove(observer);
				if (BindObservers && observer is IMvcObserverBinding)
				{
					var observerBinding = (IMvcObserverBinding)observer;
					if (observerBinding.MvcContexts.Contains(this))
						observerBinding.RemoveMvcContext(this);
				}
				if (providingObservers != null)
					if (providingObservers.Contains(observer))
						providingObservers.Remove(observer);
				return true;
			}
			return false;
		}

		public bool ContainsObserver(object observer)
		{
			return observers.Contains(observer);
		}

		/// <summary>
		/// With single, other selected objects of the observable's runtime type or a subtype are
		/// unselected first, so selecting one Order clears other selected Orders but leaves
		/// selected items of other types.
		/// </summary>
		public void Select(object observable, bool single = true, object details = null)
		{
			UIDispatcher.GetInstance().Invoke(() =>
			{
				if (single)
					UnSelectAll(observable.GetType(), observable, details);
				UpdateObservers(observable, MvcObservableStatus.Select, details);
			}, true);
		}

		public void UnSelect(object observable, object details = null)
		{
			UIDispatcher.GetInstance().Invoke(() =>
			{
				UpdateObservers(observable, MvcObservableStatus.UnSelect, details);
			}, true);
		}

		public void UpdateSelection(object observable, bool selected, bool single = true, object details = null)
		{
			if (selected)
				Select(observable, single, details);
			else
				UnSelect(observable, details);
		}

		public void UnSelectAll(Type type, object excepted = null, object details = null)
		{
			UIDispatcher.GetInstance().Invoke(() =>
			{
				// ToArray is needed because each UnSelect removes from selected while the loop
				// runs.
				foreach (var @object in selected.Where(s => s != excepted && type.IsInstanceOfType(s)).ToArray())
					UpdateObservers(@object, MvcObservableStatus.UnSelect, details);
			}, true);
		}

		/// <summary>
		/// True when the observer's type implements a usable IMvcObserver&lt;&gt; interface,
		/// whether or not it has been added here.
		/// </summary>
		public bool IsObserver(object observer)
		{
			return MapObserver(observer).Count > 0;
		}

		/// <summary>
		/// Returns false and notifies nobody when nothing changes: Add of an already visible
		/// object, Select of a hidden or already selected one, UnSelect of an unselected one, or
		/// Refresh and Remove of an invisible one.
		/// </summary>
		public bool UpdateObservers(object observable, MvcObservableStatus status, object details = null)
		{
			IMvcObservableBinding observableBinding = null;
			if (BindObservables && observable is IMvcObservableBinding)
				observableBinding = (IMvcObservableBinding)observable;
			switch (status)
			{
				case MvcObservableStatus.Add:
					if (visible.Contains(observable))
						return false;
					visible.Add(observable);
					if (observableBinding != null && !observableBinding.MvcContexts.Contains(this))
						observableBinding.AddMvcContext(this);
					break;
				case MvcObservableStatus.Refresh:
					if (!visible.Contains(observable))
						return false;
					break;
				case MvcObservableStatus.Remove:
					if (!visible.Contains(observable))
						return false;
					// Unselecting first makes observers see UnSelect before Remove and keeps
					// selected a subset of visible.
					if (selected.Contains(observable))
						UpdateObservers(observable, MvcObservableStatus.UnSelect, details);
					visible.Remove(observable);
					if (observableBinding != null && observableBinding.MvcContexts.Contains(this))
						observableBinding.RemoveMvcContext(this);
					break;
				case MvcObservableStatus.Select:
					if (!visible.Contains(observable) || selected.Contains(observable))
						return false;
					selected.Add(observable);
					break;
				case MvcObservableStatus.UnSelect:
					if (!selected.Contains(observable))
						return false;
					selected.Remove(observable);
					break;
			}
			Action update = () =>
			{
				// The snapshot lets observers add or remove observers from inside their Update.
				foreach (var observer in observers.ToArray())
					UpdateObserver(observer, observable, status, details);
			};
			UIDispatcher.GetInstance().Invoke(update, true);
			return true;
		}

		/// <summary>
		/// Counts observables that actually changed; Add on three objects where one is already
		/// visible returns 2.
		/// </summary>
		public int UpdateObservers(IEnumerable<object> observables, MvcObservableStatus status, object details = null)
		{
			int result = 0;
			foreach (var observable in observables)
				if (UpdateObservers(observable, status, details))
					result++;
			return result;
		}

		/// <summary>
		/// Applies the status to the observable and every object reachable through composite
		/// references. For Remove the tree is first unselected parent-first, then removed
		/// children-first: parent P with child C gives UnSelect P, UnSelect C, Remove C, Remove P.
		/// done is cleared between the passes so the second pass visits every node again.
		/// </summary>
		public void ProvideObservers(object observable, MvcObservableStatus status, object details = null)
		{
			if (MetaSession == null)
				throw new InvalidOperationException("To ProvideObservers there must be set a MetaSession!");
			Action provide = () =>
			{
				var done = new HashSet<object>();
				if (status == MvcObservableStatus.Remove)
				{
					Provide(observable, o => UpdateObservers(o, MvcObservableStatus.UnSelect, details), false, done);
					done.Clear();
				}
				Provide(observable, o => UpdateObservers(o, status, details), status == MvcObservableStatus.Remove, done);
			};
			UIDispatcher.GetInstance().Invoke(provide, true);
		}

		/// <summary>
		/// Replays an observable tree to one observer without changing visible or selected: Select
		/// and UnSelect go out only for selected objects, other statuses only for visible ones.
		/// </summary>
		public void ProvideObserver(object observer, object[] observables, MvcObservableStatus status, object details)
		{
			if (MetaSession == null)
				throw new InvalidOperationException("To ProvideObservers there must be set a MetaSession!");
			Action<object> update = o =>
			{
				switch (status)
				{
					case MvcObservableStatus.Select:
					case MvcObservableStatus.UnSelect:
						if (selected.Contains(o))
							UpdateObservers(providingObservers, o, status, details);
						break;
					default:
						if (visible.Contains(o))
							UpdateObservers(providingObservers, o, status, details);
						break;
				}
			};
			Action provide = () =>
			{
				// Only the outermost run creates the list and only its end drops it; the finally
				// block keeps the count right when an Update throws.
				if (providingObserversNestedCount == 0)
					providingObservers = new List<object>();
				providingObserversNestedCount++;
				try
				{
					if (!providingObservers.Contains(observer))
						providingObservers.Add(observer);
					var done = new HashSet<object>();
					if (status == MvcObservableStatus.Remove)
					{
						foreach (var observable in observables)
							Provide(observable, update, false, done);
						done.Clear();
					}
					foreach (var observable in observables)
						Provide(observable, update, status == MvcObservableStatus.Remove, done);
				}
				finally
				{
					providingObserversNestedCount--;
					if (providingObserversNestedCount == 0)
						providingObservers = null;
				}
			};
			UIDispatcher.GetInstance().Invoke(provide, true);
		}

		public void ProvideObserver(object observer, object observable, MvcObservableStatus status, object details)
		{
			ProvideObserver(observer, new[] { observable }, status, details);
		}

		public void ProvideObserver(object observer, MvcObservableStatus status, object details)
		{
			// Starts from roots only, meaning visible items that are not composite or whose parent
			// is not visible; Provide reaches their children through composite references.
			ProvideObserver(observer, visible.Where(v => !(v is IComposite) || (v as IComposite) != null && !visible.Contains((v as IComposite).Parent)).ToArray(), status, details);
		}

		/// <summary>
		/// Detaches from contexts observing this one, from bound observers and from bound
		/// observables, then empties every collection.
		/// </summary>
		protected override void Dispose(bool isDisposing)
		{
			if (isDisposing)
			{
				foreach (var context in inContexts.ToArray())
					context.RemoveObserver(this);
				inContexts.Clear();
				if (BindObservers)
					foreach (var observerBinding in observers.OfType<IMvcObserverBinding>().ToArray())
						observerBinding.RemoveMvcContext(this);
				observers.Clear();
				if (BindObservables)
					foreach (var observableBinding in visible.OfType<IMvcObservableBinding>().ToArray())
						observableBinding.RemoveMvcContext(this);
				selected.Clear();
				visible.Clear();
			}
		}

		/// <summary>
		/// For each generic interface whose definition passes the IMvcObserver&lt;&gt; check,
		/// compiles a delegate over plain objects that casts the observer to that interface and the
		/// observable to its type argument, then calls Update(observable, status, details). A type
		/// with no such interface is cached with an empty map.
		/// </summary>
		private Dictionary<Type, Update> MapObserver(object observer)
		{
			Dictionary<Type, Update> result;
			if (!observerMap.TryGetValue(observer.GetType(), out result))
			{
				result = new Dictionary<Type, Update>();
				observerMap.Add(observer.GetType(), result);
				var mvcObserver = typeof(IMvcObserver<>);
				foreach (var inter in observer.GetType().GetInterfaces())
					if (inter.IsGenericType && mvcObserver.IsAssignableFrom(inter.GetGenericTypeDefinition()))
					{
						var observableType = inter.GetGenericArguments()[0];
						var observerType = inter.GetGenericTypeDefinition().MakeGenericType(observableType);
						var observerMethod = observerType.GetMethod("Update");
						var observerParameterExpression = Expression.Parameter(observerType, "observer");
						var observableParameterExpression = Expression.Parameter(observableType, "observable");
						var statusParameterExpression = Expression.Parameter(typeof(MvcObservableStatus), "status");
						var detailsParameterExpression = Expression.Parameter(typeof(object), "details");
						var observerObjectParameterExpression = Expression.Variable(typeof(object), "observerobject");
						var observableObjectParameterExpression = Expression.Variable(typeof(object), "observableobject");
						var block = Expression.Block(new[] { observerParameterExpression, observableParameterExpression },
							Expression.Assign(observerParameterExpression, Expression.Convert(observerObjectParameterExpression, observerType)),
							Expression.Assign(observableParameterExpression, Expression.Convert(observableObjectParameterExpression, observableType)),
							Expression.Call(observerParameterExpression, observerMethod, observableParameterExpression, statusParameterExpression, detailsParameterExpression)
						);
						result.Add(observableType,
							Expression.Lambda<Update>(block, observerObjectParameterExpression, observableObjectParameterExpression, statusParameterExpression, detailsParameterExpression).Compile()
						);
					}
			}
			return result;
		}

		private void UpdateObservers(IEnumerable<object> observers, object observable, MvcObservableStatus status, object details)
		{
			foreach (var observer in observers.ToArray())
				UpdateObserver(observer, observable, status, details);
		}

		/// <summary>
		/// An observer with IMvcObserver&lt;&gt; for two types that both match the observable is
		/// called once per matching type. Membership is checked inside the loop, so an observer
		/// removed by an earlier Update gets no further calls, and replay targets must also still
		/// be registered observers.
		/// </summary>
		private void UpdateObserver(object observer, object observable, MvcObservableStatus status, object details)
		{
			var map = MapObserver(observer);
			if (map.Count == 0)
				return;
			var types = map.Keys;
			foreach (var type in types)
				if (type.IsInstanceOfType(observable))
				{
					if (!observers.Contains(observer))
						return;
					using (new BenchmarkExecution(this, ".UpdateObserver(" + observer.GetType().Name + ", " + observable.GetType().Name + ")", true))
					{
						map[type](observer, observable, status, details);
						UpdateObserverTicks++;
					}
				}
		}

		/// <summary>
		/// Depth-first walk over composite references reported by the MetaSession. done stops
		/// cycles and shared children from being visited twice; with reverse the update runs after
		/// the children, otherwise before them. An observable whose type has no MetaEntity is
		/// updated without descending.
		/// </summary>
		private void Provide(object observable, Action<object> update, bool reverse, HashSet<object> done)
		{
			if (done.Contains(observable)) return;
			done.Add(observable);
			if (!reverse) update(observable);
			MetaEntity metaEntity;
			if (MetaSession.TryGetEntity(observable.GetType(), out metaEntity, MetaUsage.Internal))
				foreach (var reference in metaEntity.ActiveReferenceInstances(observable, MetaUsage.Internal, null).Where(r => r.MetaReference.Composite))
					Provide(reference.Instance, update, reverse, done);
			if (reverse) update(observable);
		}
	}
}
