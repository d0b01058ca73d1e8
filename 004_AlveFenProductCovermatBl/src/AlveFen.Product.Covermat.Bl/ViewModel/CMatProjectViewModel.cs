/*
 * View model for one open project: it observes the project and its plots, refreshes its fields,
 * title and scale when its own project signals Refresh, and keeps the "Plots" child view models in
 * step with plot changes. OnCreate sets up the context, scale, navigation, unit sets, unit-setting
 * bindings and fixed child view models, then refreshes and subscribes to culture changes, which
 * OnDestroy removes.
 */
using AlveFen.Common.App;
using AlveFen.Common.Graphics;
using AlveFen.Common.Geometry;
using AlveFen.FFrx.Common;
using AlveFen.FFrx.Mvc;
using AlveFen.Product.Covermat.Model;
using AlveFen.Product.Covermat.Controller;

namespace AlveFen.Product.Covermat.ViewModel
{
	/// <summary>
	/// Represents the view model for a project.
	/// </summary>
	public class CMatProjectViewModel
		: AlveFen.Common.Mvc.RichViewModel
		, IMvcObserver<CMatProject>
		, IMvcObserver<CMatPlot>
	{
		#region Update

		void IMvcObserver<CMatProject>.Update(CMatProject observable, MvcObservableStatus status, object details)
		{
			// Notifications for any other project, or with any status but Refresh, are ignored.
			if (ReferenceEquals(observable, Observable) && (status == MvcObservableStatus.Refresh))
			{
				Refresh();
			}
		}

		void IMvcObserver<CMatPlot>.Update(CMatPlot observable, MvcObservableStatus status, object details)
		{
			Update<CMatPlotViewModel>("Plots", observable, status, details);
			// Each added plot sends navigation back to the overview child.
			if (status == MvcObservableStatus.Add)
			{
				Navigation.NavigateChild(typeof(CMatOverviewViewModel), false);
			}
		}

		#endregion
		#region Persistent

		/// <summary>
		/// Get the size scale.
		/// </summary>
		public GphScale Scale { get; private set; }

		public CMatProjectContext ProjectContext
		{
			get
			{
				return AsDynamic.Observable.Parent;
			}
		}

		#endregion
		#region Navigation

		public MvcViewModelNavigation Navigation { get; private set; }

		#endregion

		protected override void OnCreate()
		{
			base.OnCreate();

			// The same parent that ProjectContext later reads through AsDynamic.
			MvcContext = (CMatProjectContext)((CMatProject)Observable).Parent;

			Scale = new();
			Navigation = new(this);

			AsDynamic.CloseCommand = new CMatProjectCommand("CmdDocumentClose") { TargetObject = this };
			AsDynamic.ClosePageCommand = new CMatCommonCommand("CmdPageClose") { TargetObject = this };

			UpdateSet("SizeUnits", SizeUnit.GetSet(SizeUnitCategory.US));
			UpdateSet("SizeUnits", SizeUnit.GetSet(SizeUnitCategory.DE));
			// Display texts come from resource keys built from the unit id, so each unit needs a
			// matching resource string.
			RegisterValueInjection("SizeUnits.DisplayText",
				(p, v) => AppController.GetInstance().UIMediator.GetResourceString("Label_UnitSettings_LengthUnit_" + p.Id));
			UpdateSet("AngleUnits", AngleUnit.GetSet());
			RegisterValueInjection("AngleUnits.DisplayText",
				(p, v) => AppController.GetInstance().UIMediator.GetResourceString("Label_UnitSettings_AngleUnit_" + p.Id));

			// the unit settings, changed within the project's change: the project refreshes, and so does the scale
			foreach (var field in new[] { "SizeUnitId", "AngleUnitId", "ScaleDividend", "ScaleDivisor", "ScaleSize", "ScaleRaster" })
			{
				// Each field is bound by reflection: reads come from project.UnitSettings, and
				// writes cast the value to the property type and run inside project.Change, so
				// every edit goes through the project's change.
				var property = typeof(CMatUnitSettings).GetProperty(field);
				var project = (CMatProject)Observable;
				RegisterValueInjection(field, (p, v) => property.GetValue(project.UnitSettings),
					(p, v) => { project.Change(() => property.SetValue(project.UnitSettings, property.PropertyType.CastValue(v, false)), MetaUsage.All); return v; });
			}

			UpdateSingle<CMatOverviewViewModel>("Overview", this);
			UpdateSingle<CMatPrintViewModel>("Print", this);
			UpdateSingle<CMatMaterialsViewModel>("Materials", Observable);
			UpdateSingle<CMatBinsViewModel>("Bins", Observable);
			UpdateSingle<CMatSegmentVariantsViewModel>("SegmentVariants", Observable);
			UpdateSingle<CMatCuttingViewModel>("Cutting", Observable);

			// Runs after Scale is created, because RefreshScale calls Scale.Compute.
			Refresh();

			Navigation.NavigateChild(typeof(CMatOverviewViewModel), false);

			AppController.GetInstance().UIMediator.CultureChanged += OnCultureChanged;
		}

		protected override void OnDestroy()
		{
			// Unsubscribing keeps the mediator from calling this view model after it is destroyed.
			AppController.GetInstance().UIMediator.CultureChanged -= OnCultureChanged;
			base.OnDestroy();
		}

		private void OnCultureChanged(string culture)
		{
			// Updates both unit sets again so their display texts are fetched for the new culture.
			UpdateSet("SizeUnits", true);
			UpdateSet("AngleUnits", true);
		}

		private void Refresh()
		{
			UpdateFields(false);
			AsDynamic.Title = ProjectContext.FileName;

			RefreshScale();

			// The title is passed up only when the parent is a CMatMainViewModel.
			if (Parent is CMatMainViewModel parentViewModel)
			{
				parentViewModel.RefreshTitle();
			}
		}

		private void RefreshScale()
		{
			var observable = (CMatProject)Observable;
			// The scale is computed from the dividend, divisor, scale size and the size unit's
			// inch value.
			Scale.Compute(
				observable.UnitSettings.ScaleDividend,
				observable.UnitSettings.ScaleDivisor,
				observable.UnitSettings.ScaleSize, // scaleSize
				observable.UnitSettings.SizeUnit.InInch);
		}
	}
}
