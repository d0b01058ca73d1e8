using AlveFen.Common.Geometry;
using AlveFen.Common.Graphics;

using System;
using System.Reflection;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace AlveFen.Wpf.Graphics
{
	/// <summary>
	/// Image based viewing-port displaying 2d graphics of type <see cref="GphObject"/>
	/// using different output media. Control area is derived from <see cref="Image"/>
	/// for dual purpose of direct bitmap-graphics output.
	/// </summary>
	public class ViewPort2d : System.Windows.Controls.Image
	{
		/// <summary>
		/// Identifies the <see cref="Graphics"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty GraphicsProperty = DependencyProperty.Register("Graphics", typeof(GphObject), typeof(ViewPort2d), new PropertyMetadata(null, OnGraphicsPropertyChanged));

		/// <summary>
		/// Identifies the <see cref="GraphicsEdit"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty GraphicsEditProperty = DependencyProperty.Register("GraphicsEdit", typeof(IGphEditable), typeof(ViewPort2d), new PropertyMetadata(null, OnGraphicsEditPropertyChanged));

		/// <summary>
		/// Identifies the <see cref="GraphicsAlignment"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty GraphicsAlignmentProperty = DependencyProperty.Register("GraphicsAlignment", typeof(ViewPort2DGraphicsAlignment), typeof(ViewPort2d), new PropertyMetadata(ViewPort2DGraphicsAlignment.Default, OnGraphicsAlignmentPropertyChanged));

		/// <summary>
		/// Identifies the <see cref="OutputDevice"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty OutputDeviceProperty = DependencyProperty.Register("OutputDevice", typeof(ViewPort2DOutputDevice), typeof(ViewPort2d), new PropertyMetadata(ViewPort2DOutputDevice.DrawingContext, OnOutputDevicePropertyChanged));

		/// <summary>
		/// Identifies the <see cref="GraphicsEditRaster"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty GraphicsEditRasterProperty = DependencyProperty.Register("GraphicsEditRaster", typeof(double), typeof(ViewPort2d), new PropertyMetadata(0.0d, OnEditRasterPropertyChanged));

		/// <summary>
		/// Identifies the <see cref="Scale"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty ScaleProperty = DependencyProperty.Register("Scale", typeof(GphScale), typeof(ViewPort2d), new PropertyMetadata(null, OnScalePropertyChanged));

		/// <summary>
		/// Identifies the <see cref="GphVisibility"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty GphVisibilityProperty = DependencyProperty.Register("GphVisibility", typeof(GphVisibility), typeof(ViewPort2d), new PropertyMetadata(GphVisibility.All));

		/// <summary>
		/// Reads the system DPI from non-public SystemParameters properties; the bitmap modes
		/// create their bitmaps with it. If either property is missing, GetProperty gives null and
		/// the type initializer throws, so every use of ViewPort2d fails with
		/// TypeInitializationException.
		/// </summary>
		static ViewPort2d()
		{
			Type type = typeof(SystemParameters);
			PropertyInfo propertyX = type.GetProperty("DpiX", BindingFlags.Static | BindingFlags.NonPublic);
			PropertyInfo propertyY = type.GetProperty("Dpi", BindingFlags.Static | BindingFlags.NonPublic);
			dpiX = (int)propertyX.GetValue(null, null);
			dpiY = (int)propertyY.GetValue(null, null);
		}

		private static int dpiX;
		private static int dpiY;

		public ViewPort2d()
		{
			editor = new ViewPortEditor(this);
			// Drawn under the graphics only in the bitmap modes or while editing (see Render).
			background = new GphRectangle();
			background.FillBrush.Color = 0xFFFFFF;
			background.BorderDash.Brush.Color = -1;

			// unfortunately they does not work on our custom paint event :(
			// so we have to do this calculations self
			HorizontalAlignment = HorizontalAlignment.Left;
			VerticalAlignment = VerticalAlignment.Top;
			// Output is drawn at the control's own origin, so anything beyond Width and Height is
			// clipped.
			ClipToBounds = true;
		}

		/// <summary>
		/// Gets or sets the graphics to be displayed.
		/// </summary>
		/// <value>
		/// The graphics.
		/// </value>
		public GphObject Graphics
		{
			get { return (GphObject)this.GetValue(GraphicsProperty); }
			set { this.SetValue(GraphicsProperty, value); }
		}

		/// <summary>
		/// Gets or sets the graphics which should be editable.
		/// </summary>
		/// <value>
		/// The graphics edit.
		/// </value>
		public IGphEditable GraphicsEdit
		{
			get { return (IGphEditable)this.GetValue(GraphicsEditProperty); }
			set { this.SetValue(GraphicsEditProperty, value); }
		}

		/// <summary>
		/// Gets or sets the graphics alignment.
		/// </summary>
		/// <value>
		/// The graphics alignment.
		/// </value>
		public ViewPort2DGraphicsAlignment GraphicsAlignment
		{
			get { return (ViewPort2DGraphicsAlignment)this.GetValue(GraphicsAlignmentProperty); }
			set { this.SetValue(GraphicsAlignmentProperty, value); }
		}

		/// <summary>
		/// Gets or sets the output device.
		/// </summary>
		/// <value>
		/// The output device.
		/// </value>
		public ViewPort2DOutputDevice OutputDevice
		{
			get { return (ViewPort2DOutputDevice)this.GetValue(OutputDeviceProperty); }
			set { this.SetValue(OutputDeviceProperty, value); }
		}

		/// <summary>
		/// Gets or sets the editing grid distance (specified in real graphics coordinates).
		/// </summary>
		/// <value>
		/// The graphics edit raster.
		/// </value>
		public double GraphicsEditRaster
		{
			get { return (double)this.GetValue(GraphicsEditRasterProperty); }
			set { this.SetValue(GraphicsEditRasterProperty, value); }
		}

		/// <summary>
		/// Gets or sets the graphics scale.
		/// </summary>
		/// <value>
		/// The scale.
		/// </value>
		public GphScale Scale
		{
			get { return (GphScale)this.GetValue(ScaleProperty); }
			set { this.SetValue(ScaleProperty, value); }
		}

		/// <summary>
		/// Gets or sets the graphics visibility filter (for example: printing etc.).
		/// </summary>
		/// <value>
		/// The GPH visibility.
		/// </value>
		public GphVisibility GphVisibility
		{
			get { return (GphVisibility)this.GetValue(GphVisibilityProperty); }
			set { this.SetValue(GphVisibilityProperty, value); }
		}

		/// <summary>
		/// Gets or sets a value indicating whether view width should calculated from graphics.
		/// </summary>
		/// <value>
		///   <c>true</c> if auto width; otherwise, <c>false</c>.
		/// </value>
		public bool AutoWidth { get; set; }

		/// <summary>
		/// Gets the needed width calculate from graphics.
		/// </summary>
		/// <value>
		/// The width of the need.
		/// </value>
		public double NeedWidth
		{
			get
			{
				double res;
				// With AutoWidth the width is the measured right edge shifted by DeltaX: Left 10,
				// Right 110 in SlimToFit at zoom 1 gives 110 - 10 = 100. An unset Width (NaN)
				// fails res > 0 and yields 0, so RefreshWidth then sets Width to 0.
				if (AutoWidth) {
					res = OutputMeasure.Right + DeltaX;
				}
				else {
					res = Width;
				}
				return res > 0d ? res : 0d;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether view height should calculated from graphics.
		/// </summary>
		/// <value>
		///   <c>true</c> if auto height; otherwise, <c>false</c>.
		/// </value>
		public bool AutoHeight { get; set; }

		/// <summary>
		/// Gets the needed height calculate from graphics.
		/// </summary>
		/// <value>
		/// The needed height.
		/// </value>
		public double NeedHeight
		{
			get
			{
				double res;
				// Same rule as NeedWidth for the vertical axis, with Bottom and DeltaY.
				if (AutoHeight) {
					res = OutputMeasure.Bottom + DeltaY;
				}
				else {
					res = Height;
				}
				return res > 0d ? res : 0d;
			}
		}

		/// <summary>
		/// Gets the output measure (which is calculate during rendering).
		/// </summary>
		/// <value>
		/// The output measure.
		/// </value>
		public DoubleRect OutputMeasure { get; private set; }

		/// <summary>
		/// Gets the graphics X delta support.
		/// </summary>
		/// <value>
		/// The delta X.
		/// </value>
		public double DeltaX
		{
			get
			{
				// Moves the measured left edge to x = 0 after zooming: Left 20 at zoom 0.5 gives
				// -10. Only Default, CenterToFit and SlimToFit have a case; LeftTop and any other
				// value throw.
				switch (GraphicsAlignment) {
					case ViewPort2DGraphicsAlignment.Default: {
						return 0d;
					}
					case ViewPort2DGraphicsAlignment.CenterToFit:
					case ViewPort2DGraphicsAlignment.SlimToFit: {
						return -OutputMeasure.Left * ZoomFactor;
					}
					default: {
						throw new InvalidOperationException(String.Format("Unknown GraphicsAlignment '{0}'!", GraphicsAlignment));
					}
				}
			}
		}

		/// <summary>
		/// Gets the graphics Y delta support.
		/// </summary>
		/// <value>
		/// The delta Y.
		/// </value>
		public double DeltaY
		{
			get
			{
				// Same as DeltaX, for the top edge.
				switch (GraphicsAlignment) {
					case ViewPort2DGraphicsAlignment.Default: {
						return 0d;
					}
					case ViewPort2DGraphicsAlignment.CenterToFit:
					case ViewPort2DGraphicsAlignment.SlimToFit: {
						return -OutputMeasure.Top * ZoomFactor;
					}
					default: {
						throw new InvalidOperationException(String.Format("Unknown GraphicsAlignment '{0}'!", GraphicsAlignment));
					}
				}
			}
		}

		/// <summary>
		/// Gets the zoom factor which is calculated based on alignment by our rules.
		/// </summary>
		/// <value>
		/// The zoom factor.
		/// </value>
		public double ZoomFactor
		{
			get
			{
				// Default and CenterToFit never scale; CenterToFit only shifts through DeltaX and
				// DeltaY.
				switch (GraphicsAlignment) {
					case ViewPort2DGraphicsAlignment.Default:
					case ViewPort2DGraphicsAlignment.CenterToFit: {
						return 1d;
					}
					case ViewPort2DGraphicsAlignment.SlimToFit: {
						// SlimToFit only shrinks, never enlarges, and takes the smaller ratio to
						// keep the aspect: 400 x 100 in a 200 x 200 control gives 0.5 and 1, so
						// 0.5. An unset (NaN) Width or Height fails the comparison and leaves that
						// ratio at 1.
						double resX = 1;
						if (OutputMeasure.Width > Width) {
							resX = 1d * Width / OutputMeasure.Width;
						}
						double resY = 1;
						if (OutputMeasure.Height > Height) {
							resY = 1d * Height / OutputMeasure.Height;
						}
						return resX < resY ? resX : resY;
					}
					default: {
						throw new InvalidOperationException(String.Format("Unknown GraphicsAlignment '{0}'!", GraphicsAlignment));
					}
				}
			}
		}

		/// <summary>
		/// When overridden in a derived class, participates in rendering operations that are directed by the layout system. The rendering instructions for this element are not used directly when this method is invoked, and are instead preserved for later asynchronous use by layout and drawing.
		/// </summary>
		/// <param name="drawingContext">The drawing instructions for a specific element. This context is provided to the layout system.</param>
		protected override void OnRender(DrawingContext drawingContext)
		{
			// In DrawingContext mode without graphics, base rendering shows Source, which is null
			// after an OutputDevice change.
			if (OutputDevice == ViewPort2DOutputDevice.DrawingContext && Graphics != null) {
				// for Drawing mode we are ignoring Source and are painting direct to graphics context
				RenderDrawingContext(drawingContext);
			}
			else {
				base.OnRender(drawingContext);
			}
		}

		private ViewPortEditor editor;
		private GphRectangle background;

		private static void OnGraphicsPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
		{
			(obj as ViewPort2d).OnGraphicsPropertyChanged(e.OldValue as GphObject, e.NewValue as GphObject);
		}

		/// <summary>
		/// Render paints the background while GraphicsEdit is set, but this change alone requests
		/// no repaint.
		/// </summary>
		private static void OnGraphicsEditPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
		{
			(obj as ViewPort2d).editor.Edit = e.NewValue as IGphEditable;
		}

		private static void OnGraphicsAlignmentPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
		{
			(obj as ViewPort2d).RefreshGraphics();
		}

		/// <summary>
		/// Clearing Source keeps base.OnRender from showing the previous device's bitmap and makes
		/// the bitmap modes create a fresh one.
		/// </summary>
		private static void OnOutputDevicePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
		{
			(obj as ViewPort2d).Source = null;
			(obj as ViewPort2d).RefreshGraphics();
		}

		private static void OnEditRasterPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
		{
			(obj as ViewPort2d).OnEditRasterPropertyChanged((double)e.OldValue, (double)e.NewValue);
		}

		private static void OnScalePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
		{
			(obj as ViewPort2d).OnScalePropertyChanged(e.OldValue as GphScale, e.NewValue as GphScale);
		}

		/// <summary>
		/// Moving the Refreshed handler from the old to the new graphics keeps only the current
		/// object repainting this control, and the old one no longer references it.
		/// </summary>
		private void OnGraphicsPropertyChanged(GphObject oldvalue, GphObject newvalue)
		{
			if (oldvalue != null) {
				oldvalue.Refreshed -= OnGraphicsRefreshed;
			}
			if (newvalue != null) {
				newvalue.Refreshed += OnGraphicsRefreshed;
			}
			RefreshGraphics();
		}

		private void OnEditRasterPropertyChanged(double oldvalue, double newvalue)
		{
			editor.Raster = newvalue;
		}

		/// <summary>
		/// The editor gets the same scale, so mouse positions convert back with the scale being
		/// drawn.
		/// </summary>
		private void OnScalePropertyChanged(GphScale oldscale, GphScale newscale)
		{
			if (oldscale != null) {
				oldscale.Changed -= OnScaleChanged;
			}
			if (newscale != null) {
				newscale.Changed += OnScaleChanged;
			}
			this.editor.Scale = newscale;
			RefreshGraphics();
		}

		private void OnScaleChanged(object sender)
		{
			RefreshGraphics();
		}

		private bool RefreshWidth()
		{
			if (NeedWidth != this.Width) {
				this.Width = NeedWidth;
				return true;
			}
			return false;
		} 
		
		private bool RefreshHeight()
		{
			if (NeedHeight != this.Height) {
				this.Height = NeedHeight;
				return true;
			}
			return false;
		}

		private bool RefreshWidthAndHeight()
		{
			bool res = RefreshWidth();
			// RefreshHeight is called first so the || cannot skip it; both sizes are updated on
			// every call.
			res = RefreshHeight() || res;
			return res;
		}

		/// <summary>
		/// Returns true when the control size changed; the output was then prepared for the old
		/// size and the caller must render again.
		/// </summary>
		private bool RefreshOutputMeasure(IGphOutput output)
		{
			try {
				OutputMeasure = GphOutputMeasuring.Execute(output, Graphics);
				// Only a GphBaseOutput takes the alignment shift and zoom; other outputs draw
				// unshifted.
				GphBaseOutput baseOutput = output as GphBaseOutput;
				if (baseOutput != null) {
					baseOutput.DeltaX = DeltaX;
					baseOutput.DeltaY = DeltaY;
					baseOutput.ZoomFactor = ZoomFactor;
				}
				return RefreshWidthAndHeight();
			}
			finally {
				// to background graphics to fit draw area
				if (Scale != null) {
					// Runs in finally so the background follows the current Width and Height even
					// if measuring throws; with a Scale the control area is converted back into
					// graphics coordinates.
					background.Rect = new DoubleRect { Left = Scale.ConvertBackX(0), Top = Scale.ConvertBackY(0), Width = Scale.ConvertBackSize(Width), Height = Scale.ConvertBackSize(Height) };
				}
				else {
					background.Rect = new DoubleRect(0, 0, Width, Height);
				}
			}
		}

		private void OnGraphicsRefreshed(object sender, EventArgs args)
		{
			RefreshGraphics();
		}

		private void RefreshGraphics()
		{
			if (Graphics == null) {
				// no action if no graphics
				return;
			}

			// DrawingContext defers to OnRender; the bitmap modes render at once, within this
			// call.
			switch (OutputDevice) {
				case ViewPort2DOutputDevice.DrawingContext: {
						InvalidateVisual();
					} break;
				case ViewPort2DOutputDevice.DrawingContextBitmap: {
						RenderDrawingContextBitmap();
					} break;
				case ViewPort2DOutputDevice.GraphicsBitmap: {
						RenderGraphicsBitmap();
					} break;
			};
		}

		private bool Render(IGphOutput output)
		{
			// A size change makes this pass draw nothing; the callers render again.
			if (RefreshOutputMeasure(output)) {
				return false;
			}

			// The bitmaps are reused and keep the previous frame's pixels, so the filled
			// background covers them; plain DrawingContext mode paints it only while editing.
			if (OutputDevice != ViewPort2DOutputDevice.DrawingContext || GraphicsEdit != null) {
				background.Render(output);
			}
			Graphics.Render(output);

			return true;
		}

		private void RenderDrawingContext(DrawingContext drawingContext)
		{
			using (new AlveFen.FFrx.Diagnostics.BenchmarkExecution(this, $".Render{OutputDevice}({Graphics.GetType().Name})", true)) {
				DrawingContextOutput output = new DrawingContextOutput(drawingContext, Scale, GphVisibility);

				// One more pass with the newly measured size; if the size changes again, nothing
				// is drawn this time.
				if (!Render(output)) {
					Render(output);
				}
			}
		}

		private void RenderDrawingContextBitmap()
		{
			using (new AlveFen.FFrx.Diagnostics.BenchmarkExecution(this, $".Render{OutputDevice}({Graphics.GetType().Name})", true)) {
				RenderTargetBitmap target = Source as RenderTargetBitmap;

				// The cast truncates, so Width 100.6 gives 102 pixels; zero or negative sizes
				// become 1 because the bitmap constructors reject sizes below 1.
				int width = (int)Width + 2;
				int height = (int)Height + 2;
				if (width <= 0) {
					width = 1;
				}
				if (height <= 0) {
					height = 1;
				}
				// The bitmap is reused while its pixel size matches; otherwise a new one replaces
				// Source.
				if (target == null || target.PixelWidth != width || target.PixelHeight != height) {
					target = new RenderTargetBitmap(width, height, dpiX, dpiY, System.Windows.Media.PixelFormats.Pbgra32);
					Source = target;
				}

				System.Windows.Media.DrawingVisual dv = new System.Windows.Media.DrawingVisual();
				System.Windows.Media.DrawingContext dc = dv.RenderOpen();

				DrawingContextOutput output = new DrawingContextOutput(dc, Scale, GphVisibility);

				bool rendered = Render(output);
				// The visual's content is committed only on Close, so Close comes before
				// target.Render.
				dc.Close();

				if (rendered) {
					target.Render(dv);
				}
				else {
					// Repeats with the new size, creating a matching bitmap, until a pass leaves
					// the size unchanged.
					RenderDrawingContextBitmap();
				}
			}
		}

		private void RenderGraphicsBitmap()
		{
			using (new AlveFen.FFrx.Diagnostics.BenchmarkExecution(this, ".Render" + OutputDevice.ToString() + "(" + Graphics.GetType().Name + ")", true)) {
				WriteableBitmap target = Source as WriteableBitmap;

				int width = (int)Width + 2;
				int height = (int)Height + 2;
				if (width <= 0) {
					width = 1;
				}
				if (height <= 0) {
					height = 1;
				}

				if (target == null || target.PixelWidth != width || target.PixelHeight != height) {
					target = new WriteableBitmap(width, height, dpiX, dpiY, System.Windows.Media.PixelFormats.Pbgra32, null);
					Source = target;
				}

				// wrap backbuffer as graphics
				System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(width, height, target.BackBufferStride, System.Drawing.Imaging.PixelFormat.Format32bppPArgb, target.BackBuffer);
				System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(bitmap);

				// our drawing class
				DrawingGraphicsOutput output = new DrawingGraphicsOutput(graphics, Scale, GphVisibility);
				bool rendered = false;

				// The back buffer is written only between Lock and Unlock; the GDI+ bitmap points
				// at it without copying, and Format32bppPArgb has the same premultiplied BGRA
				// layout as Pbgra32.
				target.Lock();
				try {
					graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
					graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighSpeed;
					graphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighSpeed;

					rendered = Render(output);
				}
				finally {
					graphics.Dispose();
					bitmap.Dispose();

					// The dirty rect, added before Unlock, makes WPF show the new pixels; a pass
					// that drew nothing marks none.
					if (rendered) {
						target.AddDirtyRect(new Int32Rect(0, 0, width, height));
					}
					target.Unlock();
				}
				// Repeated only after Unlock, since the next pass locks a bitmap again.
				if (!rendered) {
					RenderGraphicsBitmap();
				}
			}
		}
	}
}
