using AlveFen.Common.Mvc;

namespace AlveFen.Product.Covermat.ViewModel
{
    /// <summary>
    /// The print preview of a project tab: the print template and, as the data it prints, the project view model.
    /// </summary>
    public class CMatPrintViewModel : RichViewModel
    {
        protected override void OnCreate()
        {
            base.OnCreate();
            // The print template path is relative.
            AsDynamic.TemplateFileName = "Output/Default.xaml";
            // The data printed is the parent, the project page, so the template binds to the
            // project's fields.
            RegisterValueInjection("PrintDataContext", (p, v) => Parent);
        }
    }
}
