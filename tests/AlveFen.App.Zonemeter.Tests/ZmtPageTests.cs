/*
 * Tests ZONEmeter's page view models: the project page with its scale and unit lists, the plot
 * page it navigates to, and the main view model's page selection. Properties are written through
 * AsDynamic the way bindings would write them. The checks cover retranslation on a culture change,
 * how the selected page picks the project the commands work on, unit settings changing the project
 * and its scale, navigation to the print preview and back, closing a project's page, and undo and
 * redo of a vertex edit.
 */
using System.Linq;
using AlveFen.App.Zonemeter.Controller;
using AlveFen.App.Zonemeter.ViewModel;
using AlveFen.FFrx.Mvc;
using Xunit;

namespace AlveFen.App.Zonemeter.Tests
{
    public class ZmtPageTests
    {
        [Fact]
        public void ProjectPage_ShowsTheScaleAndTheUnitLists_RetranslatedOnACultureChange()
        {
            var context = ZmtTestApp.NewProject();
            var page = ZmtTestApp.ProjectPage(context);
            var plotPage = ZmtTestApp.PlotPage(context);

            // An unsaved project's page is titled with its file name.
            Assert.Equal(context.FileName, (string)page.AsDynamic.Title);
            Assert.True(page.Scale.UnitSize > 0);
            Assert.Equal(page.Scale.UnitSize, plotPage.Scale.UnitSize);
            // The plot's origin sits five unit sizes in from the left.
            Assert.Equal(5 * plotPage.Scale.UnitSize, plotPage.Scale.Origin.X);
            Assert.Same(plotPage, page.Navigation.Current);
            var mm = page.GetChildren("SizeUnits").Single(u => u.AsDynamic.Id.ToString() == "mm");
            var degree = page.GetChildren("AngleUnits").First();
            // Under "en" the test UI returns a resource key unchanged, so DisplayText shows the
            // key itself.
            Assert.Equal("Label_UnitSettings_LengthUnit_mm", (string)mm.AsDynamic.DisplayText);
            Assert.StartsWith("Label_UnitSettings_AngleUnit_", (string)degree.AsDynamic.DisplayText);

            var told = 0;
            mm.PropertyChanged += (s, e) => told += e.PropertyName == "DisplayText" ? 1 : 0;
            degree.PropertyChanged += (s, e) => told += e.PropertyName == "DisplayText" ? 1 : 0;
            try
            {
                // Switching culture makes each of the two unit rows raise exactly one DisplayText
                // change, and the text now carries the "de:" prefix.
                ZmtTestApp.UI.SetCulture("de");
                Assert.Equal(2, told);
                Assert.Equal("de:Label_UnitSettings_LengthUnit_mm", (string)mm.AsDynamic.DisplayText);
            }
            finally
            {
                // The culture is set back to "en" even when an assertion fails, so later tests
                // still see bare keys.
                ZmtTestApp.UI.SetCulture("en");
            }
        }

        [Fact]
        public void SelectingAProjectsPage_PointsTheCommandsAtThatProject()
        {
            var first = ZmtTestApp.NewProject();
            ZmtTestApp.Execute("Project", "CmdDocumentNew");
            var second = ZmtProjectContext.SelectedProjectContext;
            Assert.NotSame(first, second);

            // Setting SelectedPage as a binding would selects the first project's context and
            // makes it the commands' context.
            ZmtMainViewModel.GetInstance().AsDynamic.SelectedPage = ZmtTestApp.ProjectPage(first);
            ZmtTestApp.Settle();

            Assert.Same(first, ZmtProjectContext.SelectedProjectContext);
            Assert.Same(first, ZmtTestApp.Start().Commands.Context);
        }

        [Fact]
        public void ProjectPage_UnitSettingsWrittenAsAViewDoes_ChangeTheProjectAndItsScale()
        {
            var context = ZmtTestApp.NewProject();
            var page = ZmtTestApp.ProjectPage(context);
            var distance = page.Scale.UnitDistance;

            // The divisor is written as text, the way a text box binding supplies it.
            page.AsDynamic.ScaleDivisor = "100";
            page.AsDynamic.SizeUnitId = AlveFen.Common.Geometry.SizeUnitId.cm;
            ZmtTestApp.Settle();

            Assert.Equal(100, context.Project.UnitSettings.ScaleDivisor);
            Assert.Equal(AlveFen.Common.Geometry.SizeUnitId.cm, (AlveFen.Common.Geometry.SizeUnitId)page.AsDynamic.SizeUnitId);
            // The expected distance is the old distance x 50 / 100 x 10, which is five times the
            // old value.
            Assert.Equal(distance * 50 / 100 * 10, page.Scale.UnitDistance, 6);
            Assert.True(context.HaveChanges);
        }

        [Fact]
        public void Navigation_ToThePrintPreviewAndBack()
        {
            var context = ZmtTestApp.NewProject();
            var page = ZmtTestApp.ProjectPage(context);

            ZmtTestApp.Execute("Project", "CmdDocumentPrint");
            var print = Assert.IsType<ZmtPrintViewModel>(page.Navigation.Current);
            // The print view model names the template file and passes the project page as the
            // print data context. The preview command shows as checked and cannot run again while
            // the preview is the current page.
            Assert.Equal("Output/Default.xaml", (string)print.AsDynamic.TemplateFileName);
            Assert.Same(page, print.AsDynamic.PrintDataContext);
            Assert.True(ZmtTestApp.Command("Navigate", "CmdNavigateToPrintPreview").IsChecked);
            Assert.False(ZmtTestApp.Command("Navigate", "CmdNavigateToPrintPreview").CanExecute());

            ZmtTestApp.Execute("Navigate", "CmdNavigateBack");
            // Going back leaves the print preview and returns to the plot page.
            Assert.IsType<ZmtPlotViewModel>(page.Navigation.Current);
        }

        [Fact]
        public void ClosePage_ClosesTheProjectsContext_AndTheWelcomePageComesBack()
        {
            var context = ZmtTestApp.NewProject();
            var page = ZmtTestApp.ProjectPage(context);
            MvcCommand close = page.AsDynamic.CloseCommand;
            Assert.True(close.CanExecute());
            MvcCommand closePage = page.AsDynamic.ClosePageCommand;
            var main = ZmtMainViewModel.GetInstance();
            ZmtTestApp.UI.ConfirmAnswer = true;   // save the new project: the file dialog is cancelled, so is the close
            ZmtTestApp.UI.FileName = null;
            closePage.Execute();
            ZmtTestApp.Settle();
            // Closing was cancelled, so the project and its selected page stay.
            Assert.NotNull(context.Project);
            Assert.Same(page, main.AsDynamic.SelectedPage);

            // Answering no to the save question closes the project without saving.
            ZmtTestApp.UI.ConfirmAnswer = false;
            closePage.Execute();
            ZmtTestApp.Settle();

            // The context drops its project and leaves the context list, the page leaves Pages,
            // and the welcome page is selected.
            Assert.Null(context.Project);
            Assert.DoesNotContain(context, ZmtProjectContext.ProjectContexts);
            Assert.DoesNotContain(page, main.GetChildren("Pages"));
            Assert.IsType<ZmtWelcomeViewModel>(main.AsDynamic.SelectedPage);
        }

        [Fact]
        public void UndoAndRedo_TakeBackAndRepeatAnEdit()
        {
            var context = ZmtTestApp.NewProject();
            Assert.False(ZmtTestApp.Command("Common", "CmdUndo").CanExecute());   // a new document has no history
            var polygon = ZmtTestApp.AddPolygon(context, 0, 0, 400, 0, 400, 300);
            context.Select(polygon);
            context.Select(polygon.Vertexes.First());
            ZmtTestApp.Settle();
            // The polygon and its first vertex are selected, so the new-vertex command adds a
            // point and the triangle becomes four points.
            ZmtTestApp.Execute("PlotPolygonVertex", "CmdPlotPolygonVertexNew");
            Assert.Equal(4, polygon.Points.Count());

            ZmtTestApp.Execute("Common", "CmdUndo");
            Assert.Equal(3, polygon.Points.Count());
            // Undo updates both the model and the plot's single polygon edit graphic.
            Assert.Equal(3, ZmtTestApp.PlotPage(context).Graphics.Objects.Cast<AlveFen.App.Zonemeter.Graphics.ZmtGphPolygonEdit>().Single().Points.Count());

            ZmtTestApp.Execute("Common", "CmdRedo");
            Assert.Equal(4, polygon.Points.Count());
        }
    }
}
