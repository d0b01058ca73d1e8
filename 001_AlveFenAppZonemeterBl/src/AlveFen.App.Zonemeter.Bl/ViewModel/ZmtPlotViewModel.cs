/*
 * Acts as the view model for a zonemeter plot, giving the view its scale, raster, rulers, plot
 * graphics and two combined drawing lists. OnCreate builds these, copies unit sizes from the
 * parent project's scale, and subscribes to scale and property changes; OnDestroy removes the same
 * three subscriptions. A change to the parent scale rewrites this plot's Scale, and a change to
 * Scale or to Width/Height recomputes the ruler and raster extents and redraws. Observer callbacks
 * keep the object and layer child collections sorted and forward object and calculation changes to
 * the plot graphics.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AlveFen.Common.Geometry;
using AlveFen.Common.Graphics;
using AlveFen.App.Zonemeter.Graphics;
using AlveFen.Common.Mvc;
using AlveFen.FFrx.Mvc;
using AlveFen.App.Zonemeter.Model;
using AlveFen.FFrx.Common;

namespace AlveFen.App.Zonemeter.ViewModel
{
   public class ZmtPlotViewModel : RichViewModel,
      IMvcObserver<ZmtPlotObject>, IMvcObserver<ZmtPlotLayer>, IMvcObserver<ZmtCalculation>
   {
      #region Открытые свойства

      /// <summary>
      /// Масштаб, определёный в родительском проекте, с которым должен быть согласован масштаб этого чертежа.
      /// </summary>
      public GphScale MasterScale { get; private set; }

      /// <summary>
      /// Координатная система чертежа.
      /// </summary>
      public GphScale Scale { get; private set; }

      /// <summary>
      /// Координатная сетка чертежа.
      /// </summary>
      public GphRaster Raster { get; private set; }

      /// <summary>
      /// Верхняя линейка.
      /// </summary>
      public GphRuler TopRuler { get; private set; }

      /// <summary>
      /// Левая линейка.
      /// </summary>
      public GphRuler LeftRuler { get; private set; }

      /// <summary>
      /// Графическое содержимое чертежа.
      /// </summary>
      public ZmtGphPlot Graphics { get; private set; }

      /// <summary>
      /// Графическое содержимое чертежа и координатная сетка.
      /// </summary>
      public GphObjectList RasterAndGraphics { get; private set; }

      /// <summary>
      /// Графическое содержимое чертежа и размерные линии на нём.
      /// </summary>
      public GphObjectList GraphicsAndDimensions { get; private set; }
      
      /// <summary>
      /// Расчёты чертежа.
      /// </summary>
      public IEnumerable<object> Calculations
      {
         get
         {
            // Gathers calculations from every layer and orders them by attached object name, then
            // by layer position. For example, two calculations on the same object in layers at
            // positions 2 and 0 come out with the layer 0 one first.
            return GetChildren("Layers").SelectMany((layer) => layer.GetChildren("Calculations")).OrderBy(
               (calculation) => calculation.AsDynamic.AttachedObject.Name).ThenBy(
               (calculation) => calculation.AsDynamic.ParentLayer.Position);
         }
      }

      #endregion

      #region Операции

      /// <summary>
      /// См. <see cref="RichViewModel.OnCreate"/>.
      /// </summary>
      protected override void OnCreate()
      {
         base.OnCreate();

         var observable = (ZmtPlot)Observable;
         Scale = new GphScale();
         Raster = new GphRaster();
         Graphics = new ZmtGphPlot(observable);
         TopRuler = new GphRuler();
         LeftRuler = new GphRuler();
         RasterAndGraphics = new GphObjectList(null);
         RasterAndGraphics.Add(Raster);
         RasterAndGraphics.Add(Graphics);
         var dimensionSet = new GphDimensionSet(GphPosition.Bottom);
         // Select is deferred, so the point sets are read each time the dimension set enumerates
         // this sequence, not here.
         dimensionSet.MultipleObjects = observable.Objects.Select((o) => o.Points);
         GraphicsAndDimensions = new GphObjectList(null);
         GraphicsAndDimensions.Add(Graphics);
         GraphicsAndDimensions.Add(dimensionSet);
         // Adds the origin offset to the plot size before converting, so the display area also
         // covers the margin in front of the origin.
         RegisterValueInjection("DisplayWidth", (p, v) =>
            Scale.ConvertSize(p.Width + Scale.Origin.X));
         RegisterValueInjection("DisplayHeight", (p, v) =>
            Scale.ConvertSize(p.Height + Scale.Origin.Y));
         RegisterSingleSelectInjection("SelectedObject", "SelectedObjects");
         RegisterSingleSelectInjection("SelectedLayer", "SelectedLayers");
         PropertyChanged += OnPropertyChanged;
         Scale.Changed += OnScaleChanged;
         // The parent must be a ZmtProjectViewModel, or this cast throws. Scale.Changed is already
         // subscribed, so the initial sync below also reaches OnScaleChanged.
         MasterScale = ((ZmtProjectViewModel)Parent).Scale;
         MasterScale.Changed += OnParentScaleChanged;
         OnParentScaleChanged(MasterScale);
      }

      /// <summary>
      /// См. <see cref="MvcViewModel.OnDestroy"/>.
      /// </summary>
      protected override void OnDestroy()
      {
         // Detaches the same handlers attached in OnCreate, so the parent's scale no longer holds
         // a reference to this view model.
         PropertyChanged -= OnPropertyChanged;
         Scale.Changed -= OnScaleChanged;
         MasterScale.Changed -= OnParentScaleChanged;
         base.OnDestroy();
      }

      #endregion

      #region Закрытые вспомогательные методы

      private void RefreshDimensions()
      {
         // Width and height are read through the dynamic view and extended by the origin, matching
         // the display size injections.
         double width = this.AsDynamic.Width + Scale.Origin.X;
         double height = this.AsDynamic.Height + Scale.Origin.Y;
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

      #endregion

      #region Обработчики событий

      private void OnPropertyChanged(Object sender, System.ComponentModel.PropertyChangedEventArgs e)
      {
         switch (e.PropertyName)
         {
            case "Width": case "Height":
            {
               // Detaching first keeps property changes raised by UpdateFields from re-entering
               // this handler while it refreshes.
               PropertyChanged -= OnPropertyChanged;
               RefreshDimensions();
               UpdateFields(true);
               RefreshGraphics();
               PropertyChanged += OnPropertyChanged;
               break;
            }
         }
      }

      private void OnParentScaleChanged(Object sender)
      {
         var scale = sender as GphScale;
         // Bracketing the assignments in BeginChange/EndChange groups them into one change, and
         // the finally ensures EndChange still runs if an assignment throws.
         Scale.BeginChange(MetaUsage.Internal);
         try
         {
            Scale.UnitDistance = scale.UnitDistance;
            Scale.UnitSize = scale.UnitSize;
            // Origin is taken from the unit size just copied, placing it five units in on each
            // axis: a unit size of 20 gives an origin of (100, 100).
            Scale.Origin = new DoublePoint(Scale.UnitSize * 5, Scale.UnitSize * 5);
         }
         finally
         {
            Scale.EndChange();
         }
      }

      private void OnScaleChanged(Object sender)
      {
         // Fields are refreshed first so that RefreshDimensions reads the updated Width and
         // Height.
         UpdateFields(true);
         UpdateAllSets(true);
         RefreshDimensions();
         RefreshGraphics();
      }

      #endregion

      void IMvcObserver<ZmtPlotObject>.Update(ZmtPlotObject observable, MvcObservableStatus status, Object details)
      {
         // Notifications for objects that belong to other plots are ignored.
         if (observable.ParentPlot == Observable)
         {
            // New objects are inserted in name order, and the plot graphics are then updated for
            // the same change.
            UpdateWithSelection<ZmtPlotObjectViewModel>("Objects", "SelectedObjects", observable, status, details,
               (x, y) => ((String)x.Name).CompareTo(y.Name));
            Graphics.UpdateObject(observable, status);
         }
      }

      void IMvcObserver<ZmtPlotLayer>.Update(ZmtPlotLayer observable, MvcObservableStatus status, Object details)
      {
         if (observable.ParentPlot == Observable)
         {
            // Layers are kept in order of their Position.
            UpdateWithSelection<ZmtPlotLayerViewModel>("Layers", "SelectedLayers", observable, status, details,
               (x, y) => ((int)x.Position).CompareTo(y.Position));
         }
      }

      void IMvcObserver<ZmtCalculation>.Update(ZmtCalculation observable, MvcObservableStatus status, Object details)
      {
         // Only refresh, add, select and unselect reach the graphics; other statuses are ignored,
         // and unlike the other callbacks there is no check that the calculation belongs to this
         // plot.
         switch (status)
         {
            case MvcObservableStatus.Refresh:
            case MvcObservableStatus.Add:
            case MvcObservableStatus.Select:
            case MvcObservableStatus.UnSelect:
            {
               Graphics.UpdateCalculation(observable);
               break;
            }
         }
      }
   }
}
