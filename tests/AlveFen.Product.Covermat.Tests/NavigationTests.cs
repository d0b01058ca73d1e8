/*
 * Each test starts the app through the CMatTestApp helpers and creates a new project. It then acts
 * as the user interface would, either by setting view-model properties through AsDynamic or by
 * running commands by category and name. The assertions check the model, the controller's command
 * context and the page navigation history.
 */
using System;
using System.Linq;
using AlveFen.Product.Covermat.Controller;
using AlveFen.Product.Covermat.Model;
using AlveFen.Product.Covermat.ViewModel;
using Xunit;
using static AlveFen.Product.Covermat.Tests.CMatTestApp;

namespace AlveFen.Product.Covermat.Tests
{
    public class NavigationTests
    {
        [Fact]
        public void SelectingAProjectsPage_PointsTheCommandsAtThatProject()
        {
            Start();
            var first = NewProject();
            var second = NewProject();
            Assert.NotSame(first, second);

            // The page is chosen through the main view model's SelectedPage, as a tab control
            // would. The Pump condition is the same switch of command context that the assertions
            // then check.
            Main.AsDynamic.SelectedPage = ProjectPage(first);
            Pump(() => CMatAppController.GetInstance().Commands.Context == first);

            Assert.Same(first, CMatProjectContext.SelectedProjectContext);
            Assert.Same(first, CMatAppController.GetInstance().Commands.Context);
        }

        [Fact]
        public void ProjectPage_UnitSettingsWrittenAsAViewDoes_ChangeTheProjectAndItsScale()
        {
            Start();
            var context = NewProject();
            var page = ProjectPage(context);
            var distance = page.Scale.UnitDistance;

            // Both settings are written as strings, as a text box binding writes them. The raster
            // is later read back as the double 2.5. The unit distance is expected to become
            // exactly half its earlier value, to six decimal places.
            page.AsDynamic.ScaleDivisor = "100";
            page.AsDynamic.ScaleRaster = "2.5";
            Pump(() => page.Scale.UnitDistance != distance);

            Assert.Equal(100, context.Project.UnitSettings.ScaleDivisor);
            Assert.Equal(2.5, (double)page.AsDynamic.ScaleRaster);
            Assert.Equal(distance / 2, page.Scale.UnitDistance, 6);
            Assert.True(context.HaveChanges);
        }

        [Fact]
        public void PagesOfAProjectTab_NavigateAndBack_ClosePageShowsTheWelcomePage()
        {
            Start();
            var context = NewProject();
            var page = ProjectPage(context);
            // This is a local function, so each assertion reads the navigation target left by the
            // command just before it.
            Type Current() => page.Navigation.Current.GetType();
            Assert.Same(page, Main.AsDynamic.SelectedPage);
            Assert.Equal(typeof(CMatOverviewViewModel), Current());

            Run("Navigate", "CmdNavigateToPlots");
            Assert.Equal(typeof(CMatPlotViewModel), Current());
            Run("Navigate", "CmdNavigateToMaterials");
            Assert.Equal(typeof(CMatMaterialsViewModel), Current());
            Assert.True(Command("Navigate", "CmdNavigateToMaterials").IsChecked);
            // A material and then a bin are created before their edit pages are opened, so each
            // edit page has an item to show.
            Run("Material", "CmdNew");
            Run("Navigate", "CmdNavigateToMaterialsEdit");
            Assert.Equal(typeof(CMatMaterialsViewModel.EditViewModel), Current());
            Run("Bin", "CmdNew");
            Run("Navigate", "CmdNavigateToBinsEdit");
            Assert.Equal(typeof(CMatBinsViewModel.EditViewModel), Current());
            Run("Navigate", "CmdNavigateToSegments");
            Assert.Equal(typeof(CMatSegmentVariantsViewModel), Current());
            Run("Project", "CmdDocumentPrint");
            Assert.Equal(typeof(CMatPrintViewModel), Current());
            Assert.Same(page, page.Navigation.Current.AsDynamic.PrintDataContext);
            // Going back from the print page returns to the segment page that was current before
            // printing.
            Run("Navigate", "CmdNavigateBack");
            Assert.Equal(typeof(CMatSegmentVariantsViewModel), Current());

            // The close command is executed with true. Afterwards the project is released, and the
            // welcome page is the only page left.
            Run(() => page.AsDynamic.ClosePageCommand.Execute(true));
            Assert.Null(context.Project);
            Assert.IsType<CMatWelcomeViewModel>(Main.AsDynamic.SelectedPage);
            Assert.Single(Main.GetChildren("Pages"));
        }

        [Fact]
        public void UndoAndRedo_TakeBackAnEditAndDoItAgain()
        {
            Start();
            var context = NewProject();
            Assert.False(Command("Common", "CmdUndo").CanExecute());   // a new document has no history
            Run("Material", "CmdNew");
            var material = context.Project.Materials.Single();

            // Undoing the creation keeps the material object but makes it inactive. That is why
            // the test checks IsActive rather than the list of materials.
            Run("Common", "CmdUndo");
            Assert.False(material.IsActive);
            Assert.True(Command("Common", "CmdRedo").IsEnabled);
            Run("Common", "CmdRedo");
            Assert.True(material.IsActive);
        }
    }
}
