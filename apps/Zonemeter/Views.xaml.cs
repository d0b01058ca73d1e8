using System;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using AlveFen.Common.App;
using AlveFen.FFrx.Threading;

namespace AlveFen.App.Zonemeter
{
    public partial class Views : ResourceDictionary
    {
        public Views()
        {
            InitializeComponent();
        }

        // A recent document opens as the open command does: in the work dispatcher.
        private void OnRecentDocumentClick(object sender, RoutedEventArgs e)
        {
            // The sender's DataContext must be the path string, or the cast throws.
            var path = (string)((FrameworkContentElement)sender).DataContext;
            WorkDispatcher.GetInstance().Invoke(() => RecentDocuments.GetInstance().Open(path), true);
        }
    }

    /// <summary>
    /// Loads a loose XAML file beside the program, such as the print template "Output/Default.xaml".
    /// </summary>
    public class XamlFileConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any value that is not a string, null included, yields null.
            if (!(value is string fileName))
            {
                return null;
            }
            // Path.Combine returns a rooted fileName unchanged, so absolute paths skip the program
            // folder; a missing file throws, and each conversion parses the file anew.
            using (var stream = File.OpenRead(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fileName)))
            {
                return XamlReader.Load(stream);
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way only: nothing is written back.
            return Binding.DoNothing;
        }
    }
}
