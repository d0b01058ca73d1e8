/*
 * Builds the welcome page's view model once per process and fills it on first access. It gets a
 * title from the product's resource strings, the shared language chooser, a command that closes
 * this page, and the live list of recent documents.
 */
using AlveFen.Common.App;
using AlveFen.Common.Mvc;
using AlveFen.App.Zonemeter.Controller;

namespace AlveFen.App.Zonemeter.ViewModel
{
    /// <summary>
    /// The welcome page: shown while no project is open; the languages and the recent documents.
    /// </summary>
    public class ZmtWelcomeViewModel : RichViewModel
    {
        private static ZmtWelcomeViewModel instance;

        public static ZmtWelcomeViewModel GetInstance()
        {
            if (instance == null)
            {
                instance = new ZmtWelcomeViewModel();
                // OnCreate runs only here, after construction, so the values are registered once
                // on the single instance.
                instance.OnCreate();
            }
            return instance;
        }

        protected override void OnCreate()
        {
            base.OnCreate();
            RegisterValueInjection("Title", (p, v) =>
                ZmtAppController.GetInstance().UIMediator.GetResourceString("Label_Common_Welcome", ""));

            AsDynamic.LanguageViewModel = LanguageViewModel.GetInstance();
            AsDynamic.ClosePageCommand = new ZmtCommonCommand(ZmtCommonCommand.CmdPageClose)
            {
                TargetObject = this
            };
            AsDynamic.RecentDocuments = RecentDocuments.GetInstance().Items;
        }
    }
}
