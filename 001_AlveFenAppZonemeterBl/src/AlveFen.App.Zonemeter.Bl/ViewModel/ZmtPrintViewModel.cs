/*
 * On creation, sets a default XAML output template and registers the parent view model under the
 * name PrintDataContext.
 */
using AlveFen.FFrx.Mvc;
namespace AlveFen.App.Zonemeter.ViewModel
{
    public class ZmtPrintViewModel : AlveFen.Common.Mvc.RichViewModel
    {
        protected override void OnCreate()
        {
            base.OnCreate();
            this.AsDynamic.TemplateFileName = "Output/Default.xaml";
            // The lambda ignores both arguments and reads Parent whenever it is invoked, not once
            // at registration.
            RegisterValueInjection("PrintDataContext", (p, v) => this.Parent, null);
        }
    }
}
