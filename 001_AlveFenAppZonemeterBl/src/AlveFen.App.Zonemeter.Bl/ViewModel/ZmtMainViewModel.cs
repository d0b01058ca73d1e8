/*
 * Runs the application's main window: a "Pages" collection holds project pages and a welcome page,
 * one page is selected, and the window title is built from the application name, version,
 * evaluation state and the selected page's own title. GetInstance registers the single instance as
 * an observer of the deploy context, and each project context reported as added is observed in
 * turn. Project Add, Remove and Select notifications then add, drop or select project pages. The
 * welcome page returns whenever Pages becomes empty and is closed when a project is selected.
 */
using System.Collections.Generic;
using System.Linq;
using AlveFen.FFrx.Common.Collections;
using AlveFen.FFrx.Mvc;
using AlveFen.FFrx.Threading;
using AlveFen.App.Zonemeter.Controller;
using AlveFen.App.Zonemeter.Model;
using AlveFen.Common.App;
using AlveFen.Common.Mvc;

namespace AlveFen.App.Zonemeter.ViewModel
{
    public class ZmtMainViewModel : RichViewModel,
                                    IMvcObserver<ZmtProjectContext>,
                                    IMvcObserver<ZmtProject>
    {
        /// <summary>
        /// Single shared instance, created lazily by GetInstance.
        /// </summary>
        private static ZmtMainViewModel instance;

        /// <summary>
        /// Page whose title is appended to the window title; only RefreshTitle sets it, so Title
        /// reads this field rather than SelectedPage.
        /// </summary>
        private MvcViewModel subpage;

        public ZmtMainViewModel()
        {
            RefreshTitle();

            // Title getter, built as "<full name> - Version: <display version>", then " -
            // <test-run label>" in evaluation mode, then " - <page title>" when the page has a
            // non-empty title.
            RegisterValueInjection("Title", delegate
                                                {
                                                    var result = AppController.GetInstance().AppFullName +
                                                                 " - Version: " +
                                                                 AppController.GetInstance().AppVersionForDisplay;
                                                    if (AppController.GetInstance().Activation.IsEvaluation)
                                                    {
                                                        result += " - " + AppController.GetInstance().UIMediator.GetResourceString("Label_Activation_Testrun", "");
                                                    }
                                                    if (this.subpage != null &&
                                                        !string.IsNullOrEmpty(this.subpage.AsDynamic.Title))
                                                    {
                                                        result += " - " + this.subpage.AsDynamic.Title;
                                                    }
                                                    return result;
                                                },
                                    null);
            // Setter for SelectedPage; the returned value is what gets stored. While "Pages" is
            // being updated, the value is stored without touching selection flags, project
            // contexts or the title.
            RegisterValueInjection("SelectedPage", null, delegate(object p, object v)
                                                             {
                                                                 if (IsUpdating("Pages"))
                                                                 {
                                                                     return v;
                                                                 }

                                                                 // Assigning the page that is already selected
                                                                 // changes nothing.
                                                                 if (v == ((dynamic)p).SelectedPage)
                                                                 {
                                                                     return v;
                                                                 }

                                                                 // The old page is cleared before the new one is
                                                                 // flagged, so at most one page set through here has
                                                                 // IsSelected true.
                                                                 if (((dynamic)p).SelectedPage != null)
                                                                 {
                                                                     ((dynamic)p).SelectedPage.IsSelected = false;
                                                                 }
                                                                 
                                                                 if (v != null)
                                                                 {
                                                                     ((dynamic)v).IsSelected = true;
                                                                 }

                                                                 // the commands act on the project shown, unless it has been closed meanwhile
                                                                 var page = v as ZmtProjectViewModel;
                                                                 if (page != null)
                                                                 {
                                                                     // The project context is selected on the UI
                                                                     // dispatcher, and only if it is still active when
                                                                     // the call runs.
                                                                     UIDispatcher.GetInstance().Invoke(() => { if (page.ProjectContext.IsActive) page.ProjectContext.Select(false); });
                                                                 }

                                                                 // The new value is passed explicitly because
                                                                 // SelectedPage still holds the old page until this
                                                                 // setter returns.
                                                                 RefreshTitle(v as MvcViewModel);

                                                                 return v;
                                                             });

            // Binds the shared recent-documents list for display.
            AsDynamic.RecentDocuments = RecentDocuments.GetInstance().Items;

            // The window starts with the welcome page in Pages and selected.
            ShowWelcomePage();
        }

        void IMvcObserver<ZmtProjectContext>.Update(ZmtProjectContext observable,
                                                        MvcObservableStatus status,
                                                        object details)
        {
            // Only Add and Remove are handled: this object subscribes to an added context's
            // projects and unsubscribes from a removed one.
            switch (status)
            {
                case MvcObservableStatus.Add:
                    observable.AddObserver(this);
                    break;

                case MvcObservableStatus.Remove:
                    observable.RemoveObserver(this);
                    break;
            }
        }

        void IMvcObserver<ZmtProject>.Update(ZmtProject observable,
                                                MvcObservableStatus status,
                                                object details)
        {
            // Update keeps the "Projects" children in step with the notification and returns the
            // matching project view model, which is the same object added to or removed from
            // Pages.
            var source = Update<ZmtProjectViewModel>("Projects", observable, status, details, null);
            var pages = GetChildren("Pages");

            switch (status)
            {
                case MvcObservableStatus.Add:
                    pages.Add(source);
                    break;

                case MvcObservableStatus.Remove:
                    pages.Remove(source);
                    // Removing the last page brings back the welcome page, so Pages is never left
                    // empty.
                    if (pages.IsEmpty())
                    {
                        ShowWelcomePage();
                    }
                    break;

                case MvcObservableStatus.Select:
                    AsDynamic.SelectedPage = source;
                    // SelectedPage is already the project here, so closing the welcome page does
                    // not change the selection.
                    HideWelcomePage();
                    break;
            }
        }

        public static ZmtMainViewModel GetInstance()
        {
            if (instance == null)
            {
                instance = new ZmtMainViewModel();
                // Registration happens only on first creation, so notifications reach the same
                // instance that callers receive.
                ZmtAppController.GetInstance().DeployContext.AddObserver(instance);
            }
            return instance;
        }

        public void ShowWelcomePage()
        {
            MvcViewModel page = ZmtWelcomeViewModel.GetInstance();
            // The Contains check prevents a second welcome entry; the page is selected either way.
            if (!GetChildren("Pages").Contains(page))
            {
                GetChildren("Pages").Add(page);
            }

            AsDynamic.SelectedPage = page;
        }

        public void HideWelcomePage()
        {
            ZmtWelcomeViewModel.GetInstance();
            ClosePage(ZmtWelcomeViewModel.GetInstance());
        }

        public void ClosePage(MvcViewModel page)
        {
            if (page == null)
            {
                return;
            }

            var pages = GetChildren("Pages");
            var project = page as ZmtProjectViewModel;

            if (project != null)
            {
                // A project page is not removed from Pages here. When Close returns false, the
                // method stops and nothing changes.
                if (!project.ProjectContext.Close()) { return; }
            }
            else
            {
                // A non-project page that is not in Pages leaves the method with no effect.
                if (!pages.Remove(page))
                {
                    return;
                }
            }

            if (AsDynamic.SelectedPage == page)
            {
                // When the closed page was selected, the first remaining page is selected, or null
                // if none remain.
                AsDynamic.SelectedPage = pages.FirstOrDefault();
            }

            // When Pages is empty, ShowWelcomePage both adds the welcome page and selects it.
            if (pages.IsEmpty())
            {
                ShowWelcomePage();
            }
        }

        /// <summary>
        /// Stores the page, then forces "Title" to be recomputed through the Title injection.
        /// </summary>
        public void RefreshTitle(MvcViewModel page)
        {
            subpage = page;

            UpdateField("Title", true);
        }

        public void RefreshTitle()
        {
            // Uses whichever page is currently stored as selected.
            RefreshTitle(AsDynamic.SelectedPage);
        }
    }
}
