using System;
using System.Linq;

using AlveFen.Common.App;
using AlveFen.Common.Mvc;

namespace AlveFen.App.Zonemeter.ViewModel
{
#region Derived Classes

using Model = AlveFen.App.Zonemeter.Model;

/// <summary>
/// View model of one calculation. It holds steps, the plot objects that can be chosen, size units
/// and formatted values.
/// </summary>
public class ZmtCalculationViewModel : RichViewModel,
    AlveFen.FFrx.Mvc.IMvcObserver<AlveFen.App.Zonemeter.Model.ZmtProject>,
    AlveFen.FFrx.Mvc.IMvcObserver<AlveFen.App.Zonemeter.Model.ZmtPlotObject>,
    AlveFen.FFrx.Mvc.IMvcObserver<AlveFen.App.Zonemeter.Model.ZmtCalculation>,
    AlveFen.FFrx.Mvc.IMvcObserver<AlveFen.App.Zonemeter.Model.ZmtCalculationStep>
{
    #region IMvcObserver<AlveFen.App.Zonemeter.Model.ZmtProject> Interface

    /// <summary>
    /// Called after this view model has updated it state with the associated view model.
    /// </summary>
    /// <param name="observable">
    /// The related observable object for which the associated view model was updated.
    /// </param>
    /// <param name="status">
    /// The status by which the associated view model was updated.
    /// </param>
    /// <param name="details">
    /// The details by which the associated view model was updated or <c>null</c>.
    /// </param>
    void AlveFen.FFrx.Mvc.IMvcObserver<AlveFen.App.Zonemeter.Model.ZmtProject>.Update(AlveFen.App.Zonemeter.Model.ZmtProject observable, AlveFen.FFrx.Mvc.MvcObservableStatus status, object details)
    {
        switch(status)
        {
        case AlveFen.FFrx.Mvc.MvcObservableStatus.Refresh:
            // A project refresh re-evaluates the unit field.
            this.UpdateField("ValueSizeUnit", false);
            break;
        }
    }
    #endregion
    #region IMvcObserver<AlveFen.App.Zonemeter.Model.ZmtPlotObject> Interface

    /// <summary>
    /// Called after this view model has updated it state with the associated view model.
    /// </summary>
    /// <param name="observable">
    /// The related observable object for which the associated view model was updated.
    /// </param>
    /// <param name="status">
    /// The status by which the associated view model was updated.
    /// </param>
    /// <param name="details">
    /// The details by which the associated view model was updated or <c>null</c>.
    /// </param>
    void AlveFen.FFrx.Mvc.IMvcObserver<AlveFen.App.Zonemeter.Model.ZmtPlotObject>.Update(AlveFen.App.Zonemeter.Model.ZmtPlotObject observable, AlveFen.FFrx.Mvc.MvcObservableStatus status, object details)
    {
        switch(status)
        {
        case AlveFen.FFrx.Mvc.MvcObservableStatus.Add:
        case AlveFen.FFrx.Mvc.MvcObservableStatus.Remove:
            // Adding or removing plot objects changes what steps may choose, so a full reload is
            // needed. A refresh only recomputes fields.
            this.RefreshObjects(true);
            break;

        case AlveFen.FFrx.Mvc.MvcObservableStatus.Refresh:
            this.UpdateFields(true);
            break;
        }
    }
    #endregion
    #region IMvcObserver<AlveFen.App.Zonemeter.Model.ZmtCalculation> Interface

    /// <summary>
    /// Called after this view model has updated it state with the associated view model.
    /// </summary>
    /// <param name="observable">
    /// The related observable object for which the associated view model was updated.
    /// </param>
    /// <param name="status">
    /// The status by which the associated view model was updated.
    /// </param>
    /// <param name="details">
    /// The details by which the associated view model was updated or <c>null</c>.
    /// </param>
    void AlveFen.FFrx.Mvc.IMvcObserver<AlveFen.App.Zonemeter.Model.ZmtCalculation>.Update(AlveFen.App.Zonemeter.Model.ZmtCalculation observable, AlveFen.FFrx.Mvc.MvcObservableStatus status, object details)
    {
        // Reacts only to calculations on the same layer. Reload false updates the object set
        // without rebuilding each step's choices.
        if(status == AlveFen.FFrx.Mvc.MvcObservableStatus.Refresh &&
            observable.ParentLayer == ((Model.ZmtCalculation)this.Observable).ParentLayer)
        {
            this.RefreshObjects(false);
        }
    }
    #endregion
    #region IMvcObserver<AlveFen.App.Zonemeter.Model.ZmtCalculationStep> Interface

    /// <summary>
    /// Called after this view model has updated it state with the associated view model.
    /// </summary>
    /// <param name="observable">
    /// The related observable object for which the associated view model was updated.
    /// </param>
    /// <param name="status">
    /// The status by which the associated view model was updated.
    /// </param>
    /// <param name="details">
    /// The details by which the associated view model was updated or <c>null</c>.
    /// </param>
    void AlveFen.FFrx.Mvc.IMvcObserver<AlveFen.App.Zonemeter.Model.ZmtCalculationStep>.Update(AlveFen.App.Zonemeter.Model.ZmtCalculationStep observable, AlveFen.FFrx.Mvc.MvcObservableStatus status, object details)
    {
        // Steps of other calculations are ignored. Steps are kept in ascending Position, so
        // positions 2 and 0 give the order 0, 2.
        if(observable.ParentCalculation == this.Observable)
        {
            this.Update("Steps", observable, status, details,
                (x, y) =>
            {
                return
                    (int)(x.Position -
                    y.Position);
            });
            // A step change alters which objects the other steps may take, so the choices are
            // rebuilt.
            this.RefreshObjects(true);
        }
    }
    #endregion
    #region Implementation of RichViewModel

    /// <summary>
    /// Performs extra initialization tasks that should be automatically performed when the associated
    /// view model is internally created.
    /// </summary>
    protected override void OnCreate()
    {
        base.OnCreate();

        // Initialize calculation types
        this.UpdateSet("CalculationTypes", ((Model.ZmtCalculationType[])
            Enum.GetValues(typeof(Model.ZmtCalculationType))).Cast<object>());
        this.RegisterValueInjection("CalculationTypes.Id",
            (p, v) => p.Observable);
        this.RegisterValueInjection("CalculationTypes.Name",
            (p, v) => AppController.GetInstance().UIMediator.GetResourceString(
            "Label_Calculation_Type_" + p.Observable.ToString()));
        this.RegisterValueInjection("CalculationTypeName",
            (p, v) => AppController.GetInstance().UIMediator.GetResourceString(
            "Label_Calculation_Type_" + p.CalculationType.ToString()));

        // Initialize calculation operators
        this.UpdateSet("Operators", ((Model.ZmtCalculationOperator[])
            Enum.GetValues(typeof(Model.ZmtCalculationOperator))).Cast<object>());
        this.RegisterValueInjection("Operators.Id",
            (p, v) => p.Observable);
        this.RegisterValueInjection("Operators.Name",
            (p, v) => p.Observable.ToString());

        // Initialize visible calculation attributes
        this.RegisterValueInjection("AttachedObjectName",
            (p, v) => p.AttachedObject.Name);

        // Initialize size units
        this.RegisterSynchronizedSet(this.GetSomeParent<ZmtProjectViewModel>().GetChildren("SizeUnits"), "SizeUnits");
        this.RegisterValueInjection("SizeUnits.DisplayText",
            (p, v) => AppController.GetInstance().UIMediator.GetResourceString(
            "Label_UnitSettings_LengthUnit_" + p.Id));
        this.RegisterValueInjection("SizeUnit",
            (p, v) =>
            {
                // Reads this calculation rather than p. For unit id "m", Area gives "m²" and
                // Volume gives "m³". Other types keep the plain id.
                Model.ZmtCalculation c = (Model.ZmtCalculation)this.Observable;
                string s = c.SizeUnitId.ToString();
                switch(c.CalculationType)
                {
                case Model.ZmtCalculationType.Area:
                    s += "²";
                    break;
                case Model.ZmtCalculationType.Volume:
                    s += "³";
                    break;
                }
                return s;
            });

        // Initialize calculation values
        this.RegisterValueInjection("Value",
            (p, v) => this.FormatComputedValue(v));
        this.RegisterValueInjection("Result",
            (p, v) => this.FormatComputedValue(v));
        // The result is shown only when there is at least one step.
        this.RegisterValueInjection("ResultVisible",
            (p, v) => p.Steps.Count > 0);

        // Initialize plot objects
        this.RegisterSynchronizedSet(this.GetSomeParent<ZmtPlotViewModel>().GetChildren("Objects"), "Objects");
        // Each object's value is computed in this calculation's type and unit.
        this.RegisterValueInjection("Objects.Value",
            (p, v) =>
            this.FormatComputedValue(
            p.Observable.ComputeValue(((Model.ZmtCalculation)this.Observable).CalculationType, ((Model.ZmtCalculation)this.Observable).SizeUnitId)));
        this.RegisterValueInjection("Objects.SizeUnit", (p, v) => this.AsDynamic.SizeUnit);

        this.RegisterReferenceInjection("Steps.Object", "Objects", true);
        // A command is created once per step. An existing one is kept on later injections.
        this.RegisterValueInjection("Steps.CmdCalculationStepNew",
            (p, v) => v == null ?
            new Controller.ZmtCalculationStepCommand(
            Controller.ZmtCalculationStepCommand.CmdCalculationStepNew, p.Observable) { CommandSet = Controller.ZmtAppController.GetInstance().Commands } : v);
        this.RegisterValueInjection("Steps.CmdCalculationStepDelete",
            (p, v) => v == null ?
            new Controller.ZmtCalculationStepCommand(
            Controller.ZmtCalculationStepCommand.CmdCalculationStepDelete, p.Observable) { CommandSet = Controller.ZmtAppController.GetInstance().Commands } : v);
    }
    #endregion
    #region Privates

    /// <summary>
    /// Rounds and formats a computed value.
    /// </summary>
    /// <param name="value">
    /// The value that is to be rounded and formatted.
    /// </param>
    /// <returns>
    /// A formatted string.
    /// </returns>
    private string FormatComputedValue(dynamic value)
    {
        // Calculate the value
        int decimals = this.AsDynamic.Decimals;
        // Rounds to Decimals and prints in fixed-point. 12.3456 with 2 gives "12.35". Midpoints go
        // to even, so 0.125 gives "0.12". For a double value, Decimals outside 0 to 15 make
        // Math.Round throw.
        double result = (double)Math.Round(value, decimals);
        return string.Format("{0:F" + decimals + "}", result);
    }
    /// <summary>
    /// Refreshes the list of objects associated with this calculation.
    /// </summary>
    /// <param name="reload">
    /// <c>true</c> if the object list should be fully reloaded.
    /// </param>
    private void RefreshObjects(bool reload)
    {
        // Runs once per step. With no steps, neither the object set update nor the rebuild
        // happens.
        foreach(AlveFen.FFrx.Mvc.MvcViewModel viewModel in this.GetChildren("Steps"))
        {
            Model.ZmtCalculationStep step = viewModel.Observable as Model.ZmtCalculationStep;
            this.UpdateSet("Objects", false);
            if(reload == true)
            {
                // Get the synchronized collection of child view model objects
                AlveFen.FFrx.Common.Collections.ObservableCollection<AlveFen.FFrx.Mvc.MvcViewModel> viewModels =
                    viewModel.GetChildren("Objects");
                // Notifications are suppressed while the list is cleared and refilled, so the view
                // sees one change. The finally block ends suppression even if the refill throws.
                viewModels.BeginSuppressNotifications();
                try
                {
                    // Clear the collection
                    viewModels.Clear();
                    // Keeps only the objects this step may take. This leaves out the calculation's
                    // own object and objects used by other active steps.
                    foreach(var result in
                        this.GetChildren("Objects").Where(o => step.CanAssignObject(
                        (Model.ZmtPlotObject)o.Observable)))
                        viewModels.Add(result);
                }
                finally
                {
                    // End delay bound notifications
                    viewModels.EndSuppressNotifications();
                }
            }
        }
    }
    #endregion
}
#endregion
}
