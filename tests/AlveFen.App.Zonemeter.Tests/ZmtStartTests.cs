/*
 * Checks application start and the project lifecycle through the test app helpers: the
 * registrations made at startup and the welcome page, the content of a new project, and opening a
 * saved .zmp file from the command line and again from the recent documents list.
 */
using System.Linq;
using AlveFen.App.Zonemeter.Controller;
using AlveFen.App.Zonemeter.Model;
using AlveFen.App.Zonemeter.ViewModel;
using AlveFen.Common.App;
using Xunit;

namespace AlveFen.App.Zonemeter.Tests
{
    public class ZmtStartTests
    {
        [Fact]
        public void Startup_RegistersEntitiesAndCommands_AndShowsTheWelcomePage()
        {
            var app = ZmtTestApp.Start();
            // Answering no to the save question lets CloseAll close, without saving, any projects
            // that other tests left open. It must succeed before the welcome page is checked.
            ZmtTestApp.UI.ConfirmAnswer = false;
            Assert.True(ZmtProjectContext.CloseAll());
            ZmtTestApp.Settle();

            Assert.True(app.MetaSession.TryGetEntity(typeof(ZmtCalculationStep), out _));
            // Each of these command categories must hold at least one registered command.
            foreach (var category in new[] { "Common", "Project", "Navigate", "Plot", "PlotLayer", "PlotObject", "PlotPolygonVertex", "CalculationStep" })
                Assert.NotEmpty(app.Commands[category]);
            var main = ZmtMainViewModel.GetInstance();
            Assert.Contains("ZONEmeter", (string)main.AsDynamic.Title);
            Assert.IsType<ZmtWelcomeViewModel>(main.AsDynamic.SelectedPage);
        }

        [Fact]
        public void New_GivesAProjectWithOnePlotAndOneLayer()
        {
            var context = ZmtTestApp.NewProject();

            var plot = context.Project.Plots.Single();
            Assert.Single(plot.Layers);
            // A new project starts with both its plot and that plot's only layer selected.
            Assert.Contains(plot, context.Selected);
            Assert.Contains(plot.Layers.Single(), context.Selected);
            var page = ZmtMainViewModel.GetInstance().AsDynamic.SelectedPage;
            Assert.IsType<ZmtProjectViewModel>(page);
        }
    
        [Fact]
        public void CommandLine_OpensAZmpFile_AndTheRecentDocumentsOpenItAgain()
        {
            var context = ZmtTestApp.NewProject();
            var path = ZmtTestApp.TempFile("Office.zmp");
            // The chooser's file name is set before Save As, so the command writes to the
            // temporary path.
            ZmtTestApp.UI.FileName = path;
            ZmtTestApp.Execute("Project", "CmdDocumentSaveAs");
            Assert.True(context.Close());

            // Start returns the controller already started, because it only runs Startup once. The
            // arguments skip the splash screen and open the saved path.
            Assert.True(ZmtTestApp.Start().ExecuteCommandLineArgs(new[] { "-nosplash", path }));
            ZmtTestApp.Settle();
            Assert.Equal(path, ZmtProjectContext.SelectedProjectContext.FilePath);
            // Opening the file puts its path first in the recent documents.
            Assert.Equal(path, RecentDocuments.GetInstance().Items.First());

            Assert.True(ZmtProjectContext.SelectedProjectContext.Close());
            RecentDocuments.GetInstance().Open(path);
            ZmtTestApp.Settle();
            Assert.Equal(path, ZmtProjectContext.SelectedProjectContext.FilePath);
        }
    }
}
