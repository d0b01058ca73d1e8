/*
 * Drives the view of one covering-mat plot. It keeps a local scale that copies the unit distance
 * and unit size of the parent project's scale and shifts the origin by five units, and it sizes
 * the rulers and raster from the plot's width and height plus that origin. Changes to width,
 * height or the scale refresh fields, rulers and graphics. Observer callbacks for objects, layers
 * and coverings of this plot feed the drawn plot and the sorted selection lists. Handlers hooked
 * in OnCreate are unhooked in OnDestroy.
 */
using AlveFen.Common.Geometry;
using AlveFen.Common.Graphics;
using AlveFen.FFrx.Mvc;
using AlveFen.Product.Covermat.Graphics;
using AlveFen.Product.Covermat.Model;

namespace AlveFen.Product.Covermat.ViewModel
{
	public class CMatPlotViewModel :
		AlveFen.Common.Mvc.RichViewModel,
		IMvcObserver<CMatPlotObject>,
		IMvcObserver<CMatPlotLayer>, IMvcObserver<CMatCovering>
	{
		#region Scales
		public GphScale MasterScale { get; private set; }
		public GphScale Scale { get; private set; }
		#endregion

		#region Graphics
		public GphRaster Raster { get; private set; }
		public GphRuler TopRuler { get; private set; }
		public GphRuler LeftRuler { get; private set; }
		public CMatGphPlot Graphics { get; private set; }
		public GphObjectList RasterAndGraphics { get; private set; }
		#endregion

		protected override void OnCreate()
		{
			base.OnCreate();

			Scale = new GphScale();
			Raster = new GphRaster();
			Graphics = new CMatGphPlot((CMatPlot)Observable);
			TopRuler = new GphRuler();
			LeftRuler = new GphRuler();
			RasterAndGraphics = new GphObjectList(null);
			RasterAndGraphics.Add(Raster);
			RasterAndGraphics.Add(Graphics);

			// The display size includes the origin offset, converted through the scale, matching
			// the span RefreshDimensions gives the raster.
			RegisterValueInjection("DisplayWidth",
				(p, v) => Scale.ConvertSize(p.Width + Scale.Origin.X));
			RegisterValueInjection("DisplayHeight",
				(p, v) => Scale.ConvertSize(p.Height + Scale.Origin.Y));
			RegisterValueInjection("Layers.Graphics",
				(p, v) => Graphics.Layers.Find(p.Observable));
			RegisterValueInjection("Layers.Scale",
				(p, v) => MasterScale);
			RegisterSingleSelectInjection("SelectedObject", "SelectedObjects");
			RegisterSingleSelectInjection("SelectedLayer", "SelectedLayers");

			PropertyChanged += OnPropertyChanged;
			Scale.Changed += OnScaleChanged;
			// MasterScale is read from the nearest project view model and copied once before
			// subscribing, so Scale holds the parent's units from creation on.
			MasterScale = GetSomeParent<CMatProjectViewModel>().Scale;
			OnParentScaleChanged(MasterScale);
			MasterScale.Changed += OnParentScaleChanged;
		}

		protected override void OnDestroy()
		{
			Scale.Changed -= OnScaleChanged;
			MasterScale.Changed -= OnParentScaleChanged;
			base.OnDestroy();
		}

		private void OnPropertyChanged(object sender,
			System.ComponentModel.PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case "Width":
				case "Height":
					// Detaching the handler keeps property changes raised while fields are
					// refreshed from re-entering this case.
					PropertyChanged -= OnPropertyChanged;
					RefreshDimensions();
					UpdateFields(true);
					RefreshGraphics();
					PropertyChanged += OnPropertyChanged;
					break;

				default:
					break;
			}
		}

		private void RefreshDimensions()
		{
			// With Width 200 and UnitSize 10 the origin X is 50, so the top ruler and raster span
			// 250.
			double width = AsDynamic.Width + Scale.Origin.X;
			double height = AsDynamic.Height + Scale.Origin.Y;

			TopRuler.Init(GphPosition.Top, width, 30, Scale);
			LeftRuler.Init(GphPosition.Left, height, 30, Scale);
			Raster.Width = width;
			Raster.Height = height;
		}

		private void RefreshGraphics()
		{
			TopRuler.Refresh();
			LeftRuler.Refresh();
			Graphics.Refresh();
		}

		private void OnParentScaleChanged(object sender)
		{
			var parentScale = sender as GphScale;
			// BeginChange and EndChange wrap the three assignments, and finally makes sure
			// EndChange runs even if one of them throws.
			Scale.BeginChange();
			try
			{
				Scale.UnitDistance = parentScale.UnitDistance;
				Scale.UnitSize = parentScale.UnitSize;
				Scale.Origin = new DoublePoint(
					Scale.UnitSize * 5, Scale.UnitSize * 5);
			}
			finally
			{
				Scale.EndChange();
			}
		}

		private void OnScaleChanged(object sender)
		{
			UpdateFields(true);
			UpdateAllSets(true);
			RefreshDimensions();
			RefreshGraphics();
		}

		void IMvcObserver<CMatPlotObject>.Update(
			CMatPlotObject observable, MvcObservableStatus status, object details)
		{
			if (observable.ParentPlot == Observable)
			{
				// Objects are kept ordered by name with string.Compare; layers below are ordered
				// by the difference of their Position values.
				UpdateWithSelection("Objects", "SelectedObjects",
					observable, status, details, (x, y) =>
						string.Compare(x.Name, y.Name));
				Graphics.UpdateObject(observable, status);
			}
		}

		void IMvcObserver<CMatPlotLayer>.Update(
			CMatPlotLayer observable, MvcObservableStatus status, object details)
		{
			if (observable.ParentPlot == Observable)
			{
				Graphics.UpdateLayer(observable, status);
				UpdateWithSelection<CMatPlotLayerViewModel>("Layers", "SelectedLayers",
					observable, status, details, (x, y) =>
						x.Position - y.Position);
			}
		}

		void IMvcObserver<CMatCovering>.Update(
			CMatCovering observable, MvcObservableStatus status, object details)
		{
			// Coverings belong to a layer, so their plot is reached through it; they change only
			// the drawing, not any list.
			if (observable.ParentLayer.ParentPlot == Observable)
			{
				Graphics.UpdateCovering(observable, status);
			}
		}
	}
}
