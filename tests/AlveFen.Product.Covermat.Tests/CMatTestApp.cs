using System;
using System.IO;
using System.Linq;
using AlveFen.Common.App;
using AlveFen.Common.Tests;
using AlveFen.FFrx.Mvc;
using AlveFen.Product.Covermat.Controller;
using AlveFen.Product.Covermat.Model;
using AlveFen.Product.Covermat.ViewModel;

namespace AlveFen.Product.Covermat.Tests
{
    /// <summary>
    /// Starts COVERmat as its start does, without the splash screen (the tests begin behind the licence gate):
    /// the UI test double set on the app controller, the dispatchers started, then Startup().
    /// </summary>
    public static class CMatTestApp
    {
        public static CMatAppController Start()
        {
            TestDispatchers.Start();
            if (!AppController.IsInstanceAssigned())
            {
                var app = CMatAppController.GetInstance();
                app.UIMediator = new TestUIMediator();
                app.Startup();
            }
            CloseAll();
            UI.Messages.Clear();
            return CMatAppController.GetInstance();
        }

        public static TestUIMediator UI => (TestUIMediator)AppController.GetInstance().UIMediator;

        public static CMatMainViewModel Main => CMatMainViewModel.GetInstance();

        /// <summary>Runs a registered command through the command set and pumps until it has run.</summary>
        public static void Run(string category, string key)
        {
            var command = CMatAppController.GetInstance().Commands[category][key];
            if (command == null)
                throw new InvalidOperationException(category + "." + key + " is not registered");
            Run(() => command.Execute());
        }

        /// <summary>Runs an action on the work dispatcher, as commands and editors do, and pumps until it and its notifications are done.</summary>
        public static void Run(Action action)
        {
            var done = false;
            Exception error = null;
            AlveFen.FFrx.Threading.WorkDispatcher.GetInstance().Invoke(() =>
            {
                try { action(); }
                catch (Exception e) { error = e; }
                finally { done = true; }
            });
            Pump(() => done);
            Pump(() => false, 50);
            if (error != null)
                throw new InvalidOperationException("failed on the work dispatcher", error);
        }

        public static void Pump(Func<bool> condition, int milliseconds = 5000)
        {
            var watch = System.Diagnostics.Stopwatch.StartNew();
            while (!condition() && watch.ElapsedMilliseconds < milliseconds)
            {
                AlveFen.FFrx.Threading.UIDispatcher.GetInstance().Execute();
                AlveFen.FFrx.Threading.Dispatcher.Sleep(2);
            }
        }

        /// <summary>A new project (New), selected, with the command set's context on it.</summary>
        public static CMatProjectContext NewProject()
        {
            Run(RichCommandKeys.Project, "CmdDocumentNew");
            Pump(() => CMatProjectContext.SelectedProjectContext != null && CMatAppController.GetInstance().Commands.Context != null);
            return CMatProjectContext.SelectedProjectContext;
        }

        public static void CloseAll()
        {
            UI.ConfirmAnswer = false;
            Run(() => CMatProjectContext.CloseAll());
        }

        public static string TempFile(string name) => Path.Combine(UI.Folder, name);
    }

    internal static class RichCommandKeys
    {
        public const string Project = "Project";
    }
}
