/*
 * View model presenting a project to the UI. It observes the project and its plots, builds
 * localized size and angle unit option sets, and binds the unit-setting fields so that writes go
 * back into the project inside a project change. It also keeps a drawing scale derived from those
 * settings. OnCreate wires everything and refreshes once, Refresh re-reads fields, title and
 * scale, and the culture handler is added in OnCreate and removed in OnDestroy.
 */
using System;
using System.Runtime.CompilerServices;
using System.Dynamic;
using AlveFen.App.Zonemeter.Controller;
using AlveFen.App.Zonemeter.Model;
using AlveFen.Common;
using AlveFen.Common.App;
using AlveFen.Common.Mvc;
using AlveFen.Common.Geometry;
using AlveFen.Common.Graphics;
using AlveFen.FFrx.Common;
using AlveFen.FFrx.Mvc;

namespace AlveFen.App.Zonemeter.ViewModel
{
  public class ZmtProjectViewModel : RichViewModel,
                                     IMvcObserver<ZmtProject>,
                                     IMvcObserver<ZmtPlot>
	{
    void IMvcObserver<ZmtProject>.Update(ZmtProject observable, MvcObservableStatus status, object details)
    {
      // Only a Refresh notice for this view model's own project triggers a refresh; other statuses
      // and other projects are ignored.
      if(observable == Observable && status == MvcObservableStatus.Refresh) Refresh();
    }

    void IMvcObserver<ZmtPlot>.Update( ZmtPlot observable, MvcObservableStatus status, object details)
    {
      Update<ZmtPlotViewModel>("Plots", observable, status, details);
      // After the plot list is updated, an added plot also moves navigation to the plot child view
      // model.
      if(status == MvcObservableStatus.Add) Navigation.NavigateChild(typeof(ZmtPlotViewModel), false);
    }
    public GphScale Scale
    {
      get;
      private set;
    }

    public ZmtProjectContext ProjectContext
    {
      // Resolved at runtime through the dynamic wrapper, so it needs an observable whose Parent is
      // a project context.
      get { return AsDynamic.Observable.Parent; }
    }

    public MvcViewModelNavigation Navigation
    {
      get;
      private set;
    }

    protected override void OnCreate()
    {
      Scale = new GphScale();
      Navigation = new MvcViewModelNavigation(this);

      AsDynamic.CloseCommand = new ZmtProjectCommand("CmdDocumentClose") {TargetObject = ProjectContext};
      AsDynamic.ClosePageCommand = new ZmtCommonCommand(ZmtCommonCommand.CmdPageClose) {TargetObject = this};

      UpdateSet("SizeUnits", SizeUnit.GetSet(SizeUnitCategory.US));
      UpdateSet("SizeUnits", SizeUnit.GetSet(SizeUnitCategory.DE));
      // The display text is a resource string keyed by the unit's Id, so it is looked up again
      // whenever it is read.
      RegisterValueInjection("SizeUnits.DisplayText",
          (p, v) => AppController.GetInstance().UIMediator.GetResourceString("Label_UnitSettings_LengthUnit_" + p.Id)
      );

      UpdateSet("AngleUnits", AngleUnit.GetSet());
      RegisterValueInjection("AngleUnits.DisplayText",
          (p, v) => AppController.GetInstance().UIMediator.GetResourceString("Label_UnitSettings_AngleUnit_" + p.Id)
      );

      // the unit settings, changed within the project's change: the project refreshes, and so does the scale
      foreach (var field in new[] { "SizeUnitId", "AngleUnitId", "ScaleDividend", "ScaleDivisor", "ScaleSize", "ScaleRaster" })
      {
        // Each field is looked up by name on ZmtUnitSettings. Reads always use the project's
        // current UnitSettings. Writes cast the value to the property's type and return it
        // unchanged.
        var property = typeof(ZmtUnitSettings).GetProperty(field);
        var project = (ZmtProject)Observable;
        RegisterValueInjection(field, (p, v) => property.GetValue(project.UnitSettings),
          (p, v) => { project.Change(() => property.SetValue(project.UnitSettings, property.PropertyType.CastValue(v, false)), MetaUsage.All); return v; });
      }

      UpdateSingle<ZmtPrintViewModel>("Print", null, MvcObservableStatus.Add);
      Refresh();

      AppController.GetInstance().UIMediator.CultureChanged += OnCultureChanged;
    }

    protected override void OnDestroy()
    {
      // The controller's event would otherwise keep calling this destroyed view model.
      AppController.GetInstance().UIMediator.CultureChanged -= OnCultureChanged;
      base.OnDestroy();
    }

    private void OnCultureChanged(String culture)
    {
      // Updating the sets again lets their display texts be fetched anew in the new culture.
      UpdateSet("SizeUnits", true);
      UpdateSet("AngleUnits", true);
    }

    private void Refresh()
    {
		  UpdateFields();
      AsDynamic.Title = ProjectContext.FileName;
      // This runs after UpdateFields, so the scale uses the current unit settings.
      RefreshScale();

      var viewModel = Parent as ZmtMainViewModel;
      if(viewModel != null)
      {
        viewModel.RefreshTitle();
      }
    }

    private void RefreshScale()
    {
      var project = (ZmtProject)Observable;
      // The selected size unit's InInch value is passed along with the dividend, divisor and size.
      Scale.Compute(project.UnitSettings.ScaleDividend, project.UnitSettings.ScaleDivisor, project.UnitSettings.ScaleSize, project.UnitSettings.SizeUnit.InInch);
    }


  }
}
