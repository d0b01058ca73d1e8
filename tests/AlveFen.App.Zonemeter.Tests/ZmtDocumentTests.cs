/*
 * Tests the project document lifecycle through the Project commands and the project context:
 * naming new documents, saving with the file header and reading back, Save As, Save All, Close All
 * and their prompts, keeping a changed project when its save prompt is cancelled, and opening and
 * rewriting an older file version. ZmtTestApp.UI supplies the user's side: FileName answers the
 * file dialogs, ConfirmAnswer and ConfirmCancel answer the save question, and Messages records
 * which prompts were shown. Temporary paths come from ZmtTestApp.TempFile.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using AlveFen.App.Zonemeter.Controller;
using AlveFen.App.Zonemeter.Model;
using AlveFen.Common.Persistence.Xml;
using Xunit;

namespace AlveFen.App.Zonemeter.Tests
{
    public class ZmtDocumentTests
    {
        [Fact]
        public void New_NamesEachUnsavedDocumentByItsOwnNumber()
        {
            var first = ZmtTestApp.NewProject();
            ZmtTestApp.Execute("Project", "CmdDocumentNew");
            var second = ZmtProjectContext.SelectedProjectContext;

            Assert.NotSame(first, second);
            // Unsaved documents are named "new N", so the next one is N + 1. For example, "new 3"
            // is followed by "new 4".
            var number = int.Parse(first.FileName.Substring("new ".Length));
            Assert.Equal("new " + (number + 1), second.FileName);
        }

        [Fact]
        public void Save_AsksForANameFirst_WritesTheHeader_AndOpensBackTheSamePolygonsAndCalculations()
        {
            var context = ZmtTestApp.NewProject();
            var room = ZmtTestApp.AddPolygon(context, 0, 0, 4000, 0, 4000, 3000, 0, 3000);
            var pillar = ZmtTestApp.AddPolygon(context, 1000, 1000, 1500, 1000, 1500, 1500, 1000, 1500);
            context.Select(room);
            ZmtTestApp.Settle();
            var calculation = context.Project.Plots.First().Layers.First().Calculations.Single(c => c.AttachedObject == room);
            ZmtTestApp.Work(() => context.MetaSession.InsertReferenceInstance<ZmtCalculationStep>(calculation, s => { s.Operator = ZmtCalculationOperator.Minus; s.Object = pillar; }));
            var path = ZmtTestApp.TempFile("Flat.zmp");
            // The project has never been saved, so Save must ask for a name; the answer is this
            // path.
            ZmtTestApp.UI.FileName = path;

            ZmtTestApp.Execute("Project", "CmdDocumentSave");

            Assert.Equal(path, context.FilePath);
            Assert.False(context.HaveChanges);
            Assert.Equal("Flat.zmp", (string)ZmtTestApp.ProjectPage(context).AsDynamic.Title);
            Assert.EndsWith(" - Flat.zmp", (string)AlveFen.App.Zonemeter.ViewModel.ZmtMainViewModel.GetInstance().AsDynamic.Title);
            var document = XDocument.Load(path);
            // The header is read with TryReadFFEFormat. It must name the product, file version 1.2
            // and the root element ZmtProject, and the saved path must show up in the recent
            // documents.
            Assert.True(document.TryReadFFEFormat(out var format));
            Assert.Equal("ZONEmeter", format.Product);
            Assert.Equal("1.2", format.FileVersion.ToString());
            Assert.Equal("ZmtProject", document.Root.Name.LocalName);
            Assert.Contains(path, AlveFen.Common.App.RecentDocuments.GetInstance().Items);

            // The project must close first so that Open, which gets the same path from
            // UI.FileName, builds a fresh context.
            Assert.True(context.Close());
            ZmtTestApp.Execute("Project", "CmdDocumentOpen");
            var opened = ZmtProjectContext.SelectedProjectContext;
            var plot = opened.Project.Plots.Single();
            // New polygons go in front, so the pillar drawn second is read back first and the room
            // last.
            Assert.Equal(new[] { pillar.Points.ToArray(), room.Points.ToArray() }, plot.Objects.Select(o => o.Points.ToArray())); // new polygons go in front
            var read = plot.Layers.Single().Calculations.Single(c => c.AttachedObject == plot.Objects.Last());
            // The step's Object is resolved to the same instance as the read pillar, not to a
            // separate copy.
            Assert.Same(plot.Objects.First(), read.Steps.Single().Object);
            Assert.Equal(ZmtCalculationOperator.Minus, read.Steps.Single().Operator);
            Assert.Equal(calculation.Result, read.Result, 9);
            Assert.False(opened.HaveChanges);
        }
    
        [Fact]
        public void SaveAsSaveAllCloseAndCloseAll_AskAndWriteWhatChanged()
        {
            var context = ZmtTestApp.NewProject();
            var path = ZmtTestApp.TempFile("Plan.zmp");
            ZmtTestApp.UI.FileName = path;
            ZmtTestApp.Execute("Project", "CmdDocumentSaveAs");
            Assert.True(File.Exists(path));
            // Right after Save As nothing has changed, so Save All cannot run.
            Assert.False(ZmtTestApp.Command("Project", "CmdDocumentSaveAll").CanExecute());

            ZmtTestApp.AddPolygon(context, 0, 0, 100, 0, 100, 100);
            Assert.True(context.HaveChanges);
            ZmtTestApp.Execute("Project", "CmdDocumentSaveAll");
            Assert.False(context.HaveChanges);
            Assert.Contains("ZmtPlotObject", File.ReadAllText(path));

            ZmtTestApp.AddPolygon(context, 0, 0, 50, 0, 50, 50);
            ZmtTestApp.Execute("Project", "CmdDocumentNew");
            var newPath = ZmtTestApp.TempFile("New.zmp");
            ZmtTestApp.UI.FileName = newPath;
            // The message list is cleared so that the count below covers only the prompts from
            // Close All.
            ZmtTestApp.UI.Messages.Clear();
            ZmtTestApp.UI.ConfirmAnswer = true;
            ZmtTestApp.Execute("Project", "CmdDocumentCloseAll");

            // Close All asks once for each of the two open projects. ConfirmAnswer says yes to
            // both, and the new document is saved to newPath.
            Assert.Equal(2, ZmtTestApp.UI.Messages.Count(m => m == "Message_Document_Save"));
            Assert.Empty(ZmtProjectContext.ProjectContexts);
            // Only ZmtPlotObject elements directly under Objects are counted. A calculation's
            // AttachedObject holds a ZmtPlotObject element too, as in the old file in the next
            // test.
            Assert.Equal(2, XDocument.Load(path).Descendants("ZmtPlotObject").Count(e => e.Parent.Name == "Objects"));
            Assert.True(File.Exists(newPath));
        }

        [Fact]
        public void NewAndOpen_IntoAChangedProject_WhoseSaveIsCancelled_KeepIt()
        {
            var saved = ZmtTestApp.NewProject();
            var path = ZmtTestApp.TempFile("Other.zmp");
            ZmtTestApp.Work(() => saved.SaveToFile(path));
            Assert.True(saved.Close());
            var context = ZmtTestApp.NewProject();
            var project = context.Project;
            ZmtTestApp.AddPolygon(context, 0, 0, 100, 0, 100, 100);
            // Every "save?" prompt is answered with Cancel.
            ZmtTestApp.UI.ConfirmCancel = true;                           // "save?" - cancel

            // New and Open are called on the context directly. With the save cancelled, both leave
            // the changed project in place.
            ZmtTestApp.Work(() => context.New());
            ZmtTestApp.Work(() => context.OpenFromFile(path));

            Assert.Same(project, context.Project);
            Assert.True(context.IsActive && context.HaveChanges);
            // An unsaved project's FilePath may be null or empty; both count as no path here.
            Assert.Equal("", context.FilePath ?? "");
            Assert.Single(ZmtProjectContext.ProjectContexts);
        }

        [Theory]
        [InlineData("1.0")]
        public void Open_AnOlderFile_UpdatesIt_AndRewritesItAs1_2(string version)
        {
            ZmtTestApp.NewProject();
            var path = ZmtTestApp.TempFile("Old.zmp");
            // An older 1.0 file in which the project is in centimetres and the calculation is in
            // metres, attached by id to a three-vertex polygon.
            File.WriteAllText(path, @"<?xml version=""1.0""?>
<?ffe-format Product=""ZONEmeter"" Version=""1.2.0.0"" FileFormat=""zmp"" FileVersion=""" + version + @"""?>
<ZmtProject Id=""1""><SizeUnitId>cm</SizeUnitId><Plots><ZmtPlot Id=""2"">
  <Objects><ZmtPlotObject Type=""Polygon"" Id=""3""><Name>Room</Name><Vertexes>
    <ZmtPlotPolygonVertex Id=""4""><X>0</X><Y>0</Y></ZmtPlotPolygonVertex>
    <ZmtPlotPolygonVertex Id=""5""><X>200</X><Y>0</Y></ZmtPlotPolygonVertex>
    <ZmtPlotPolygonVertex Id=""6""><X>200</X><Y>300</Y></ZmtPlotPolygonVertex></Vertexes></ZmtPlotObject></Objects>
  <Layers><ZmtPlotLayer Id=""7""><Calculations><ZmtCalculation Id=""8""><SizeUnitId>m</SizeUnitId>
    <AttachedObject><ZmtPlotObject Type=""Polygon"" Id=""3"" /></AttachedObject></ZmtCalculation></Calculations></ZmtPlotLayer></Layers>
</ZmtPlot></Plots></ZmtProject>");
            // Every question the open asks is answered yes.
            ZmtTestApp.UI.ConfirmAnswer = true;
            ZmtTestApp.UI.FileName = path;

            ZmtTestApp.Execute("Project", "CmdDocumentOpen");

            var context = ZmtProjectContext.SelectedProjectContext;
            var calculation = context.Project.Plots.Single().Layers.Single().Calculations.Single();
            Assert.Equal("Room", calculation.AttachedObject.Name);
            // The triangle's area is 200 cm x 300 cm / 2 = 30000 cm², which is 3 m² in the
            // calculation's unit.
            Assert.Equal(3, calculation.Value, 9); // 200 cm x 300 cm / 2 = 3 m²
            // After opening, the file on disk has been rewritten as version 1.2, and the project
            // shows no unsaved changes.
            Assert.True(XDocument.Load(path).TryReadFFEFormat(out var format));
            Assert.Equal("1.2", format.FileVersion.ToString());
            Assert.False(context.HaveChanges);
        }
    }
}
