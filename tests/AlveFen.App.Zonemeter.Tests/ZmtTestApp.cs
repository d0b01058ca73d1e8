using System;
using System.IO;
using System.Linq;
using AlveFen.App.Zonemeter.Controller;
using AlveFen.App.Zonemeter.Model;
using AlveFen.App.Zonemeter.ViewModel;
using AlveFen.Common.Geometry;
using AlveFen.Common.App;
using AlveFen.Common.Tests;
using AlveFen.FFrx.Mvc;
using AlveFen.FFrx.Threading;
using Xunit;

namespace AlveFen.App.Zonemeter.Tests
{
    /// <summary>
    /// Starts ZONEmeter as its start does (the user interface double set, the dispatchers started, Startup()),
    /// without the splash screen: the tests begin behind the licence gate, with the placeholder private key.
    /// </summary>
    public static class ZmtTestApp
    {
        public static ZmtAppController Start()
        {
            // The dispatchers are started on every call, but the controller is started only once
            // per process. Later tests therefore share its state.
            TestDispatchers.Start();
            if (!AppController.IsInstanceAssigned())
            {
                var controller = ZmtAppController.GetInstance();
                // The test UI must be set before Startup, so that everything Startup asks goes to
                // it.
                controller.UIMediator = new TestUIMediator();
                controller.Startup();
            }
            return ZmtAppController.GetInstance();
        }

        public static TestUIMediator UI => (TestUIMediator)Start().UIMediator;

        /// <summary>Pumps the user interface until the work and the user interface dispatchers are done.</summary>
        public static void Settle()
        {
            // The assertion fails if PumpUntil returns false because the dispatchers never became
            // idle.
            Assert.True(TestDispatchers.PumpUntil(() => !WorkDispatcher.GetInstance().IsPending && !UIDispatcher.GetInstance().IsPending));
        }

        public static MvcCommand Command(string category, string key)
        {
            return Start().Commands[category][key];
        }

        /// <summary>Executes a registered command, as a menu does, and waits for it.</summary>
        public static void Execute(string category, string key)
        {
            var command = Command(category, key);
            // A disabled command fails here, and the message names it.
            Assert.True(command.CanExecute(), category + "." + key);
            command.Execute();
            Settle();
        }

        /// <summary>Closes what earlier tests left open, without saving, and starts a new project.</summary>
        public static ZmtProjectContext NewProject()
        {
            // Both answers are reset, so closing neither saves nor is cancelled by what an earlier
            // test set.
            UI.ConfirmAnswer = UI.ConfirmCancel = false;
            Assert.True(ZmtProjectContext.CloseAll());
            Settle();
            Execute("Project", "CmdDocumentNew");
            return ZmtProjectContext.SelectedProjectContext;
        }

        /// <summary>A path for a document, in a folder of its own (not under the application's path, where nothing is saved).</summary>
        public static string TempFile(string name)
        {
            // Each call gets a fresh folder, so two tests may use the same file name.
            var folder = Path.Combine(Path.GetTempPath(), "zonemeter-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return Path.Combine(folder, name);
        }

        /// <summary>Runs a change of the model on the work dispatcher, as the graphics and commands do, and waits for it.</summary>
        public static void Work(Action action)
        {
            // Settle waits for the dispatchers, so the caller reads the state after the change.
            WorkDispatcher.GetInstance().Invoke(action);
            Settle();
        }

        public static ZmtProjectViewModel ProjectPage(ZmtProjectContext context)
        {
            // Single fails if the project has no page or more than one.
            return (ZmtProjectViewModel)ZmtMainViewModel.GetInstance().GetChildren("Projects").Single(p => p.Observable == context.Project);
        }

        public static ZmtPlotViewModel PlotPage(ZmtProjectContext context)
        {
            // A project page is expected to hold exactly one plot page.
            return (ZmtPlotViewModel)ProjectPage(context).GetChildren("Plots").Single();
        }

        /// <summary>Adds a polygon of the given corners (x1, y1, x2, y2, ...) to the first plot, as the insert tool does.</summary>
        public static ZmtPlotPolygon AddPolygon(ZmtProjectContext context, params double[] corners)
        {
            // Integer division drops an odd last number, so a lone x without a y is ignored.
            var points = Enumerable.Range(0, corners.Length / 2).Select(i => new DoublePoint(corners[2 * i], corners[2 * i + 1])).ToArray();
            ZmtPlotPolygon polygon = null;
            // The polygon is set inside the work item and is read only after Settle has waited for
            // it.
            Work(() => polygon = context.Project.Plots.First().AddPolygon(points));
            return polygon;
        }
    }
}
