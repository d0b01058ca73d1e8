/*
 * Keeps one language view model per process. It passes the UI mediator's list of cultures and its
 * current culture to the view, and hands a chosen culture back to the mediator.
 */
using AlveFen.Common.Mvc;

namespace AlveFen.Common.App
{
    /// <summary>
    /// The choice of the user interface's language: "Cultures" to choose from, "Culture" the current one.
    /// </summary>
    public class LanguageViewModel : RichViewModel
    {
        private static LanguageViewModel instance;

        private LanguageViewModel()
            : base("Language")
        {
            OnCreate();
            var ui = AppController.GetInstance().UIMediator;
            RegisterValueInjection("Cultures", (p, v) => ui.GetAvailableCultures());
            RegisterValueInjection("Culture", (p, v) => ui.GetCulture(), (p, v) =>
            {
                ui.SetCulture((string)v);
                return v;
            });
        }

        public static LanguageViewModel GetInstance()
        {
            // Stays null until an application controller is assigned, because the constructor
            // reads that controller's UI mediator.
            if (instance == null && AppController.IsInstanceAssigned())
                instance = new LanguageViewModel();
            return instance;
        }
    }
}
