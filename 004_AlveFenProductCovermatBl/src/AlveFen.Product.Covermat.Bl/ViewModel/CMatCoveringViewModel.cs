/*
 * Exposes a covering to the view: the project's materials, plus a barrier set that mirrors the
 * plot's objects. Each barrier's checkbox reads and writes the covering's barrier status. When its
 * own covering sends a Refresh notification, it re-reads its fields and the barrier set.
 */
using AlveFen.FFrx.Mvc;
using AlveFen.Common.Mvc;
using AlveFen.Product.Covermat.Model;

namespace AlveFen.Product.Covermat.ViewModel
{
    public abstract class CMatCoveringViewModel : RichViewModel, IMvcObserver<CMatCovering>
    {
        void IMvcObserver<CMatCovering>.Update(CMatCovering observable, MvcObservableStatus status, object details)
        {
            // Notifications from any other observable, or with any status other than Refresh, are
            // ignored.
            if (observable != Observable || status != MvcObservableStatus.Refresh)
                return;
            UpdateFields(false);
            UpdateSet("BarrierObjects", true);
        }
        protected override void OnCreate()
        {
            base.OnCreate();
            RegisterValueInjection("Materials", (p, v) => GetSomeParent<CMatProjectViewModel>().AsDynamic.Materials.Materials);
            CMatCovering covering = Observable as CMatCovering;
            // Registered before the injections below, which target the members of this set.
            RegisterSynchronizedSet<MvcViewModel>(GetSomeParent<CMatPlotViewModel>().GetChildren("Objects"), "BarrierObjects");
            // Hides only the object the covering is attached to.
            RegisterValueInjection("BarrierObjects.IsVisible", (p, v) => p.Observable != covering.AttachedObject);
            RegisterValueInjection("BarrierObjects.IsChecked", (p, v) =>
                covering.GetBarrierStatus(p.Observable),
                (p, v) =>  covering.SetBarrierStatus(p.Observable, (bool)v));
        }
    }
}
