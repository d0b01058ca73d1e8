/*
 * Attaches an MvcCommand to a WPF element: setting Source wraps the command in an MvcViewCommand
 * and fills the element's command, visibility, tooltip, label and shortcut from it. Texts come
 * from the application's UI mediator as resource strings keyed by the command's Key. Target
 * properties are found by name through reflection, so any element with a matching property is
 * served.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;

namespace AlveFen.Wpf.Common
{
    /// <summary>
    /// Привязка к команде
    /// </summary>
    public static class MvcCommandAttachement
    {
        #region Source
        public static readonly DependencyProperty SourceProperty =
            DependencyProperty.RegisterAttached(
               "Source",
               typeof(AlveFen.FFrx.Mvc.MvcCommand),
               typeof(MvcCommandAttachement),
               new FrameworkPropertyMetadata(null, SourceChanged));

        public static AlveFen.FFrx.Mvc.MvcCommand GetSource(DependencyObject obj)
        {
            return (AlveFen.FFrx.Mvc.MvcCommand)obj.GetValue(SourceProperty);
        }

        public static void SetSource(DependencyObject obj, AlveFen.FFrx.Mvc.MvcCommand value)
        {
            obj.SetValue(SourceProperty, value);
        }

        static void SourceChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
			// A null or non-MvcCommand value leaves viewCommand null and every text empty, which
			// clears Command, the tooltip and InputGestureText below.
			var source = e.NewValue as AlveFen.FFrx.Mvc.MvcCommand;
			MvcViewCommand viewCommand = null;
            string label = "";
            string description = "";
            string shortcut = "";
            string shortcutText = "";

            var uiMediator = AlveFen.Common.App.AppController.GetInstance().UIMediator;
			if (source != null)
            {
                viewCommand = new MvcViewCommand(source);

                label = uiMediator.GetResourceString("Label_" + source.Key, "");
                description = uiMediator.GetResourceString("Description_" + source.Key, "");
                shortcut = uiMediator.GetResourceString("Shortcut_" + source.Key, "");
                shortcutText = "";
                // Each part of the shortcut is localized through a Key_ resource, falling back to
                // the part itself, and the parts are rejoined with '+'; for example, Ctrl+S looks
                // up Key_Ctrl and Key_S.
                foreach(var key in shortcut.Split('+'))
                    shortcutText += (shortcutText != "" ? "+" : "") + uiMediator.GetResourceString("Key_" + key, key);
            }

			if (obj is FrameworkElement)
			{
                // Visibility follows the source's IsVisible through VisibilityConverter.
                var binding = new Binding();
                binding.Source = source;
                binding.Path = new PropertyPath("IsVisible");
                binding.Converter = new VisibilityConverter();
                (obj as FrameworkElement).SetBinding(UIElement.VisibilityProperty, binding);

                // The line break is added only when both the description and the shortcut text are
                // present.
                var toolTipText = description
                    + (string.IsNullOrEmpty(description) || string.IsNullOrEmpty(shortcutText) ? "" : "\r\n")
                    + shortcutText;
                if (!string.IsNullOrEmpty(toolTipText))
                {
					(obj as FrameworkElement).ToolTip = toolTipText;
                }
				else
				{
					(obj as FrameworkElement).ToolTip = null;
				}
			}

			var objCommand = obj.GetType().GetProperty("Command");
			if (objCommand != null)
            {
				objCommand.SetValue(obj, viewCommand, null);
            }

			// Label is preferred and Header is used otherwise; an empty label leaves the existing
			// value in place.
			var objLabel = obj.GetType().GetProperty("Label") ?? obj.GetType().GetProperty("Header");
			if (objLabel != null && !string.IsNullOrEmpty(label))
			{
				objLabel.SetValue(obj, label, null);
			}

			var objInputGestureText = obj.GetType().GetProperty("InputGestureText");
			if (objInputGestureText != null)
			{
				objInputGestureText.SetValue(obj, shortcutText, null);
			}

			var objGesture = obj.GetType().GetProperty("Gesture");
			if (objGesture != null && !string.IsNullOrEmpty(shortcut))
            {
				// The gesture is parsed from the raw shortcut string rather than the localized
				// text, since KeyGestureConverter expects key names such as Ctrl+S.
				objGesture.SetValue(obj, new KeyGestureConverter().ConvertFromString(shortcut) as KeyGesture);
            }
        }
        #endregion
    }
}
