/*
 * Single view model of the main window. It keeps a "Pages" list holding the welcome page or one
 * page per project, and computes the window title. It observes the app controller's deploy context
 * and then each project context reported as added, so project Add, Remove and Select updates add,
 * remove or select the matching page. Choosing a page selects its project context again, and
 * context selection changes set the context of the commands. When the last page goes, the welcome
 * page returns.
 */
using System.Linq;
using AlveFen.Common.App;
using AlveFen.Common.Mvc;
using AlveFen.FFrx.Mvc;
using AlveFen.FFrx.Threading;
using AlveFen.Product.Covermat.Controller;
using AlveFen.Product.Covermat.Model;

namespace AlveFen.Product.Covermat.ViewModel
{
    /// <summary>
    /// The main view model: the welcome page and one project page per open document, the title, and the
    /// app controller's commands, whose context follows the selected project.
    /// </summary>
    public class CMatMainViewModel : RichViewModel,
                                     IMvcObserver<CMatProjectContext>,
                                     IMvcObserver<CMatProject>
    {
        private static CMatMainViewModel instance;

        private MvcViewModel subpage;

        private CMatMainViewModel()
        {
            Commands = CMatAppController.GetInstance().Commands;

            // The title is computed when read: the app name and version, a test-run label while
            // the activation is an evaluation, and the title of the page last passed to
            // RefreshTitle if it has one, e.g. "Name - Version: V - Project".
            RegisterValueInjection("Title", (p, v) =>
            {
                var app = AppController.GetInstance();
                var result = app.AppFullName + " - Version: " + app.AppVersionForDisplay;
                if (app.Activation.IsEvaluation)
                    result += " - " + app.UIMediator.GetResourceString("Label_Activation_Testrun", "");
                if (subpage != null && !string.IsNullOrEmpty(subpage.AsDynamic.Title))
                    result += " - " + subpage.AsDynamic.Title;
                return result;
            });
            // Setting a project page other than the current one selects its project context again
            // through the UI dispatcher, but only if that context is still active. The title then
            // follows the new page, and the value is stored as given.
            RegisterValueInjection("SelectedPage", null, (p, v) =>
            {
                // the commands act on the project shown, unless it has been closed meanwhile
                if (v is CMatProjectViewModel page && v != (object)AsDynamic.SelectedPage)
                    UIDispatcher.GetInstance().Invoke(() => { if (page.ProjectContext.IsActive) page.ProjectContext.Select(false); });
                RefreshTitle(v as MvcViewModel);
                return v;
            });

            AsDynamic.RecentDocuments = RecentDocuments.GetInstance().Items;

            // The window therefore starts with the welcome page added and selected.
            ShowWelcomePage();
        }

        void IMvcObserver<CMatProjectContext>.Update(CMatProjectContext observable, MvcObservableStatus status, object details)
        {
            switch (status)
            {
                case MvcObservableStatus.Add:
                    // the project and its parts may be visible already (inserted before the context was shown)
                    observable.AddObserver(this);
                    observable.ProvideObserver(this, MvcObservableStatus.Add, null);
                    break;

                case MvcObservableStatus.Remove:
                    observable.RemoveObserver(this);
                    break;

                case MvcObservableStatus.Select:
                case MvcObservableStatus.UnSelect:
                    // The context is recomputed from the whole deploy context rather than taken
                    // from observable. So unselecting one context while another stays selected
                    // keeps the commands on the latter.
                    Commands.Context = CMatAppController.GetInstance().DeployContext.Selected.SelectSingle<CMatProjectContext>();
                    break;
            }
        }

        void IMvcObserver<CMatProject>.Update(CMatProject observable, MvcObservableStatus status, object details)
        {
            var page = Update<CMatProjectViewModel>("Projects", observable, status, details);
            var pages = GetChildren("Pages");

            switch (status)
            {
                case MvcObservableStatus.Add:
                    pages.Add(page);
                    break;

                // Removing the selected page selects the first remaining page; if no page remains,
                // the welcome page is added and selected.
                case MvcObservableStatus.Remove:
                    pages.Remove(page);
                    if (AsDynamic.SelectedPage == page)
                        AsDynamic.SelectedPage = pages.FirstOrDefault();
                    if (pages.IsEmpty())
                        ShowWelcomePage();
                    break;

                case MvcObservableStatus.Select:
                    AsDynamic.SelectedPage = page;
                    // Selecting a project shows its page and closes the welcome page; ClosePage
                    // just removes it from Pages, since it is not a project page.
                    ClosePage(UpdateSingle<CMatWelcomeViewModel>("Welcome"));
                    break;
            }
        }

        public static CMatMainViewModel GetInstance()
        {
            if (instance == null)
            {
                // The instance registers as an observer of the deploy context only here, right
                // after its one construction.
                instance = new CMatMainViewModel();
                CMatAppController.GetInstance().DeployContext.AddObserver(instance);
            }
            return instance;
        }

        public void ShowWelcomePage()
        {
            // Repeatable: the welcome page is added to Pages only if missing, then selected.
            var page = UpdateSingle<CMatWelcomeViewModel>("Welcome");
            if (!GetChildren("Pages").Contains(page))
                GetChildren("Pages").Add(page);

            AsDynamic.SelectedPage = page;
        }

        public void ClosePage(MvcViewModel page)
        {
            // A project page is handled by closing its project context and is not removed from
            // Pages here. Any other page is removed, and a null page or one not in Pages ends the
            // method.
            if (page is CMatProjectViewModel projectPage)
                projectPage.ProjectContext.Close();
            else if (page == null || !GetChildren("Pages").Remove(page))
                return;

            // The selection then moves to the first page left, and an empty list brings back the
            // welcome page.
            if (AsDynamic.SelectedPage == page)
                AsDynamic.SelectedPage = GetChildren("Pages").FirstOrDefault();

            if (GetChildren("Pages").IsEmpty())
                ShowWelcomePage();
        }

        public void RefreshTitle(MvcViewModel page)
        {
            // Remembers the page whose title is appended to the window title, then makes the Title
            // field refresh.
            subpage = page;
            UpdateField("Title", true);
        }

        public void RefreshTitle()
        {
            RefreshTitle(AsDynamic.SelectedPage);
        }
    }
}
