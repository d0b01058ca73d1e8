/*
 * Keeps a plot layer's view model in step with its model. A Refresh from the observed layer
 * reloads its fields, and changes to that layer's calculations are merged into the "Calculations"
 * and "SelectedCalculations" collections, ordered by position. Creation links
 * "SelectedCalculation" to the multi-selection collection.
 */
using AlveFen.Common.Mvc;
using AlveFen.FFrx;
using AlveFen.FFrx.Mvc;
using AlveFen.App.Zonemeter.Model;

namespace AlveFen.App.Zonemeter.ViewModel
{
    public class ZmtPlotLayerViewModel : RichViewModel, IMvcObserver<ZmtPlotLayer>, IMvcObserver<ZmtCalculation>
    {
        void IMvcObserver<ZmtPlotLayer>.Update(ZmtPlotLayer observable, MvcObservableStatus status, object details)
        {
            // Notifications from any other layer are ignored.
            if (observable == base.Observable)
            {
                // Handle ZmtPlotLayer change
                if (status == MvcObservableStatus.Refresh)
                {
                    base.UpdateFields(false);
                }
            }
        }

        void IMvcObserver<ZmtCalculation>.Update(ZmtCalculation observable, MvcObservableStatus status, object details)
        {
            // Calculations whose parent is a different layer are ignored.
            if (observable.ParentLayer == Observable)
            {
                // Handle a change of one of the layer's calculations
                base.UpdateWithSelection<ZmtCalculationViewModel>("Calculations", "SelectedCalculations", observable, status, details, (dynamic x, dynamic y) => {
                    // View models without an attached object compare as equal, so they impose no
                    // order.
                    if (x.AttachedObject == null || y.AttachedObject == null)
                    {
                        return 0;
                    }
                    // For example, positions 3 and 5 give -2, so x sorts before y.
                    return (int)(x.AttachedObject.Position - y.AttachedObject.Position);
                });
            }
        }

        protected override void OnCreate()
        {
            base.OnCreate();

            // Handle view model update for multiple selection collections
            base.RegisterSingleSelectInjection("SelectedCalculation", "SelectedCalculations");
        }
    }
}
