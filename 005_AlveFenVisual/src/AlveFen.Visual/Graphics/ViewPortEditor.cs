/*
 * Turns mouse input on a UI element into edit calls on an IGphEditable, passing positions in model
 * coordinates. The constructor subscribes the handlers once, while Edit, Scale and Raster can be
 * replaced later and are read at each event. A left press captures the mouse and calls HandleTake,
 * or HandleComplete on a double click; release and move follow with HandleTakeRelease and
 * HandleMove. Handlers return early while Edit is null.
 */
using AlveFen.Common.Geometry;
using AlveFen.Common.Graphics;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace AlveFen.Wpf.Graphics
{
	public class ViewPortEditor
	{
		public ViewPortEditor(UIElement ui, IGphEditable edit = null, GphScale scale = null, double raster = 0)
		{
			UI = ui;
			Edit = edit;
			Scale = scale;
			Raster = raster;
			ui.MouseDown += OnMouseDown;
			ui.MouseLeftButtonDown += OnMouseLeftDown;
			ui.MouseLeftButtonUp += OnMouseLeftUp;
			ui.MouseRightButtonDown += OnMouseRightDown;
			ui.MouseMove += OnMouseMove;
			// Needed so that a mouse press can move keyboard focus to the element.
			UI.Focusable = true;
		}

		public UIElement UI { get; private set; }
		public IGphEditable Edit { get; set; }
		public GphScale Scale { get; set; }
		public double Raster { get; set; }

		public ContextMenu ContextMenu
		{
			get {
				return (UI as FrameworkElement)?.ContextMenu;
			}
		}

		/// <summary>
		/// Undoes the output steps in reverse order: first the viewport shift and zoom, then the
		/// scale, then the raster snap. For example, x 120 with DeltaX 20 and ZoomFactor 0.5
		/// becomes 200 before scaling.
		/// </summary>
		private DoublePoint ConvertBackMousePosition(MouseEventArgs e, bool applyraster = true)
		{
			DoublePoint res;
			Point position = e.GetPosition(UI);
			if (UI is ViewPort2d viewPort) {
				// the viewport shifts and zooms its output (GraphicsAlignment)
				position = new Point((position.X - viewPort.DeltaX) / viewPort.ZoomFactor, (position.Y - viewPort.DeltaY) / viewPort.ZoomFactor);
			}
			if (Scale != null) {
				res = new DoublePoint(Scale.ConvertBackX(position.X), Scale.ConvertBackY(position.Y));
			} else {
				res = new DoublePoint(position.X, position.Y);
			}
			// A raster of 0, the default, turns snapping off.
			if (applyraster && Raster > 0) {
				res = res.ApplyRaster(Raster);
			}
			return res;
		}

		private void OnMouseDown(object sender, MouseButtonEventArgs e)
		{
			if (Edit == null) {
				return;
			}
			UI.Focus();
			Keyboard.Focus(UI);
		}		
		
		private void OnMouseLeftDown(object sender, MouseButtonEventArgs e)
		{
			if (Edit == null) {
				return;
			}
			// Capture makes sure the button release arrives here even when it happens outside the
			// element.
			UI.CaptureMouse();
			if (e.ClickCount == 2) {
				Edit.HandleComplete(ConvertBackMousePosition(e), Scale);
			} else {
				Edit.HandleTake(ConvertBackMousePosition(e), Scale);
			}
		}

		private void OnMouseLeftUp(object sender, MouseButtonEventArgs e)
		{
			if (Edit == null) {
				return;
			}
			UI.ReleaseMouseCapture();
			Edit.HandleTakeRelease(ConvertBackMousePosition(e), Scale);
		}

		private void OnMouseRightDown(object sender, MouseButtonEventArgs e)
		{
			// With no editor or no commands, the menu is emptied and collapsed so an empty menu
			// does not open.
			if (ContextMenu != null) {
				if (Edit != null && Edit.HandleCommands(ConvertBackMousePosition(e), Scale, out var commands)) {
					ContextMenu.ItemsSource = commands;
					ContextMenu.Visibility = Visibility.Visible;
				} else {
					ContextMenu.ItemsSource = null;
					ContextMenu.Visibility = Visibility.Collapsed;
				}
			}
		}

		private void OnMouseMove(object sender, MouseEventArgs e)
		{
			if (Edit == null) {
				return;
			}
			Edit.HandleMove(ConvertBackMousePosition(e), Scale);
		}
	}
}
