using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using AlveFen.Common.App;
using AlveFen.FFrx.Mvc;
using AlveFen.FFrx.Threading;

namespace AlveFen.Product.Covermat.Views
{
    public partial class PageViews : ResourceDictionary
    {
        public PageViews()
        {
            InitializeComponent();
        }

        // A recent document opens as the open command does: in the work dispatcher.
        private void OnRecentDocumentClick(object sender, RoutedEventArgs e)
        {
            var path = (string)((FrameworkContentElement)sender).DataContext;
            WorkDispatcher.GetInstance().Invoke(() => RecentDocuments.GetInstance().Open(path), true);
        }

        // The print template (loose XAML beside the program) is read anew each time the preview is shown,
        // with the print data of the view model (the project page) as its data context.
        private void OnPrintPreviewLoaded(object sender, RoutedEventArgs e)
        {
            var reader = (FlowDocumentReader)sender;
            var viewModel = (MvcViewModel)reader.DataContext;
            var file = Path.Combine(AppController.GetInstance().UIMediator.ApplicationPath, (string)viewModel["TemplateFileName"]);
            using (var stream = File.OpenRead(file))
            {
                var document = (FlowDocument)XamlReader.Load(stream);
                document.DataContext = viewModel["PrintDataContext"];
                reader.Document = document;
            }
        }
    }
}
