/*
 * These tests start the app through CMatTestApp. They check that startup registers commands and
 * the project entity, and that a .cmp path on the command line opens and selects that project.
 */
using System.Linq;
using AlveFen.Common.App;
using AlveFen.Product.Covermat.Controller;
using AlveFen.Product.Covermat.ViewModel;
using Xunit;

namespace AlveFen.Product.Covermat.Tests
{
    public class StartTests
    {
        [Fact]
        public void Startup_RegistersEntitiesAndCommands_AndShowsTheWelcomePage()
        {
            var app = CMatTestApp.Start();

            // Every listed command category must hold at least one command after startup.
            foreach (var category in new[] { "Project", "Common", "Bin", "Material", "Covering", "Navigate", "Plot", "PlotLayer", "PlotObject", "PlotPolygonVertex" })
                Assert.NotEmpty(app.Commands[category]);
            Assert.True(app.MetaSession.TryGetEntity(typeof(AlveFen.Product.Covermat.Model.CMatProject), out AlveFen.FFrx.MetaData.MetaEntity _));
            Assert.IsType<CMatWelcomeViewModel>(CMatTestApp.Main.AsDynamic.SelectedPage);
        }

        [Fact]
        public void CommandLine_OpensTheCmpFile_AndTheRecentDocumentsListIt()
        {
            var app = CMatTestApp.Start();
            var context = CMatTestApp.NewProject();
            // The project is saved, every page is closed and the recent list is emptied first.
            // This way only the command-line open can select the project and put its path at the
            // head of the list.
            var path = CMatTestApp.TempFile("plan.cmp");
            CMatTestApp.Run(() => context.SaveToFile(path));
            CMatTestApp.CloseAll();
            RecentDocuments.GetInstance().Items.Clear();

            var handled = false;
            // An option comes before the path, and the call must still report that it handled the
            // arguments.
            CMatTestApp.Run(() => handled = app.ExecuteCommandLineArgs(new[] { "--verbose", path }));

            Assert.True(handled);
            Assert.Equal(path, CMatProjectContext.SelectedProjectContext.FilePath);
            Assert.Equal(path, RecentDocuments.GetInstance().Items.First());
            Assert.IsType<CMatProjectViewModel>(CMatTestApp.Main.AsDynamic.SelectedPage);
        }
    }
}
