using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace AlveFen.Wpf.Common {
    /// <summary>
    /// The base of the program's views: takes the focus back from its lists when nothing is selected (ResourceCommonStyles)
    /// </summary>
    public class RichUserControl : UserControl {
        /// <summary>
        /// The nearest element of type T up the visual tree, the element itself included if asked; null if there is none
        /// </summary>
        public static T FindVisualParent<T>(FrameworkElement element, bool includeSelf) where T : FrameworkElement {
            // With includeSelf false the search starts at the visual parent.
            DependencyObject current = includeSelf ? element : VisualTreeHelper.GetParent(element);
            while (current != null && !(current is T)) {
                current = VisualTreeHelper.GetParent(current);
            }
            return current as T;
        }
    }
}
