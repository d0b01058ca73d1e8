/*
 * Builds the welcome page's data: a localized title, the language selector, a page-close command
 * and the recent-documents list.
 */
using AlveFen.Common.App;
using AlveFen.Common.Mvc;
using AlveFen.FFrx.Mvc;
using AlveFen.Product.Covermat.Controller;
using AlveFen.Product.Covermat.Model;

namespace AlveFen.Product.Covermat.ViewModel
{
    public class CMatWelcomeViewModel : RichViewModel
    {
        protected override void OnCreate()
        {
            base.OnCreate();
            // An empty string is passed as the second argument to the resource lookup.
            RegisterValueInjection("Title", (p, v) =>
                CMatAppController.GetInstance().UIMediator.GetResourceString("Label_Common_Welcome", ""));

            AsDynamic.LanguageViewModel = LanguageViewModel.GetInstance();
            // The command targets this view model, so it acts on this page.
            AsDynamic.ClosePageCommand = new CMatCommonCommand("CmdPageClose")
            {
                TargetObject = this
            };
            AsDynamic.RecentDocuments = RecentDocuments.GetInstance().Items;
        }
    }
}
