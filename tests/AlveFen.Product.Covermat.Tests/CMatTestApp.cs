using System;
using System.IO;
using System.Linq;
using AlveFen.Common.App;
using AlveFen.Common.Geometry;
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
            // The dispatchers are started on every call, but the app controller is built and
            // started only while no instance is assigned, so later tests share it and only reset
            // its state below.
            TestDispatchers.Start();
            if (!AppController.IsInstanceAssigned())
            {
                var app = CMatAppController.GetInstance();
                app.UIMediator = new TestUIMediator();
                app.Startup();
            }
            // Projects left open by an earlier test are closed unsaved and its messages cleared,
            // so a test's asserts see only its own projects and messages.
            CloseAll();
            UI.Messages.Clear();
            return CMatAppController.GetInstance();
        }

        public static TestUIMediator UI => (TestUIMediator)AppController.GetInstance().UIMediator;

        public static CMatMainViewModel Main => CMatMainViewModel.GetInstance();

        /// <summary>Runs a registered command through the command set and pumps until it has run.</summary>
        public static void Run(string category, string key)
        {
            var command = Command(category, key);
            if (command == null)
                throw new InvalidOperationException(category + "." + key + " is not registered");
            Run(() => command.Execute());
        }

        /// <summary>The page of the project in the main view model.</summary>
        public static CMatProjectViewModel ProjectPage(CMatProjectContext context) =>
            Main.GetChildren("Pages").OfType<CMatProjectViewModel>().Single(p => p.Observable == context.Project);

        public static MvcCommand Command(string category, string key) => CMatAppController.GetInstance().Commands[category][key];

        /// <summary>Runs an action on the work dispatcher, as commands and editors do, and pumps until it and its notifications are done.</summary>
        public static void Run(Action action)
        {
            var done = false;
            Exception error = null;
            // An exception is caught on the work dispatcher and rethrown here, wrapped, so it
            // fails the calling test and is not lost on the other thread.
            AlveFen.FFrx.Threading.WorkDispatcher.GetInstance().Invoke(() =>
            {
                try { action(); }
                catch (Exception e) { error = e; }
                finally { done = true; }
            });
            // the UI is pumped once the work is done, as a busy UI thread would (the model is not read half computed)
            var watch = System.Diagnostics.Stopwatch.StartNew();
            // Waits at most 2 s for the work without pumping; after that Pump waits up to 5 s more
            // while pumping.
            while (!done && watch.ElapsedMilliseconds < 2000)
                AlveFen.FFrx.Threading.Dispatcher.Sleep(1);
            Pump(() => done);
            // A further 50 ms of pumping lets notifications posted at the end of the work reach
            // the view models.
            Pump(() => false, 50);
            if (error != null)
                throw new InvalidOperationException("failed on the work dispatcher", error);
        }

        /// <summary>
        /// Returns when the condition holds or the time is up; a timeout is not an error, so the
        /// caller's asserts have to catch it.
        /// </summary>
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
            Run("Project", "CmdDocumentNew");
            // The new context and the command set's context are set only as the UI dispatcher is
            // pumped.
            Pump(() => CMatProjectContext.SelectedProjectContext != null && CMatAppController.GetInstance().Commands.Context != null);
            return CMatProjectContext.SelectedProjectContext;
        }

        /// <summary>
        /// A new project with one material (20 wide), a 1000 x 500 rectangle selected in the first layer,
        /// and a flooring on it whose first partition has the default length (100).
        /// </summary>
        public static CMatProjectContext FlooredProject()
        {
            var context = NewProject();
            var plot = context.Project.Plots.First();
            Run("Material", "CmdNew");
            CMatPlotPolygon polygon = null;
            Run(() => polygon = plot.AddPolygon(new[] { P(0, 0), P(1000, 0), P(1000, 500), P(0, 500) }));
            Run(() => context.Select(polygon));
            Run("Covering", "CmdCoveringCreateFlooring");
            Run("Covering", "CmdFlooringPartitionNew");
            return context;
        }

        public static DoublePoint P(double x, double y) => new DoublePoint(x, y);

        public static CMatFlooring Flooring(CMatProjectContext context) =>
            context.Project.Plots.First().Layers.First().Coverings.OfType<CMatFlooring>().Single();

        public static void CloseAll()
        {
            // Both false: "save?" is answered no and never cancelled, so a changed project is
            // closed without being saved.
            UI.ConfirmAnswer = UI.ConfirmCancel = false;
            Run(() => CMatProjectContext.CloseAll());
        }

        /// <summary>A path for a document, outside the application folder (files there are saved "as").</summary>
        public static string TempFile(string name)
        {
            // A new folder on every call, so files of the same name from different tests never
            // meet; the folders are not deleted.
            var folder = Path.Combine(Path.GetTempPath(), "cmat-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return Path.Combine(folder, name);
        }
    }
}
