/*
 * Tests the document workflow of COVERmat through CMatTestApp. It saves, saves as, opens from the
 * recent list, saves all, closes and closes all, and answers the save question with yes, no or
 * cancel through the test mediator. It also converts an old file with the update steps. Every
 * project is built by commands, and each test starts with Start(), which closes the projects left
 * by the test before it. Files go to fresh temp folders from TempFile.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using AlveFen.Common.App;
using AlveFen.Product.Covermat.Controller;
using AlveFen.Product.Covermat.Model;
using Xunit;
using static AlveFen.Product.Covermat.Tests.CMatTestApp;

namespace AlveFen.Product.Covermat.Tests
{
    public class DocumentTests
    {
        [Fact]
        public void SaveAsSaveAndOpen_GiveBackTheSameProject_InAVersion15File()
        {
            Start();
            var context = FlooredProject();
            var path = TempFile("floor.cmp");
            // SaveToFile is given the path directly, so no save dialog is involved.
            Run(() => context.SaveToFile(path));                       // Save As, with the path the dialog gives
            Assert.False(context.HaveChanges);
            var polygon = (CMatPlotPolygon)context.Project.Plots.First().Objects.Single();
            // The rectangle is cut down to 1000 × 400, which marks the project as changed.
            Run(() => polygon.ChangePoints(new[] { P(0, 0), P(1000, 0), P(1000, 400), P(0, 400) }));
            Assert.True(context.HaveChanges);
            // UI.FileName is never set, so a dialog would have cancelled the save. The cleared
            // HaveChanges shows the save went to the stored path.
            Run("Project", "CmdDocumentSave");
            Assert.False(context.HaveChanges);

            // The format header is the file's processing instruction, and it carries the product
            // and the file version.
            var header = XDocument.Load(path).Nodes().OfType<XProcessingInstruction>().Single();
            Assert.Contains("Product=\"COVERmat\"", header.Data);
            Assert.Contains("FileVersion=\"1.5\"", header.Data);

            CloseAll();
            // Opening goes through the recent documents list after CloseAll, and the opened
            // project becomes the selected context.
            Run(() => RecentDocuments.GetInstance().Open(path));
            var opened = CMatProjectContext.SelectedProjectContext;
            Assert.Equal(path, opened.FilePath);
            Assert.Equal(new[] { P(0, 0), P(1000, 0), P(1000, 400), P(0, 400) }, opened.Project.Plots.First().Objects.Single().Points);
            // The name is the resource key, returned unchanged by the mediator, followed by the
            // material's number.
            Assert.Equal("Label_Material 1", opened.Project.Materials.Single().Name);
            var partition = Flooring(opened).Partitions.Single();
            Assert.Equal(100, partition.Length);
            Assert.Same(opened.Project.Materials.Single(), partition.Material);
            Assert.Equal(200, Flooring(opened).Segments.Count());   // 50 strips of 400, cut into 4 pieces of 100
            Assert.False(opened.HaveChanges);
        }

        [Fact]
        public void CloseAsksToSaveAChangedProject_SaveAllAndCloseAllTakeEveryProject()
        {
            Start();
            var first = FlooredProject();
            var second = NewProject();
            var firstPath = TempFile("first.cmp");
            var secondPath = TempFile("second.cmp");
            Run(() => first.SaveToFile(firstPath));
            Run(() => second.SaveToFile(secondPath));
            // Material commands act on the selected project, which is the second one, created
            // last.
            Run("Material", "CmdNew");                                 // a change in the selected (second) project
            // Selecting the first project is what makes the next partition command change it
            // instead of the second.
            Run(() => first.Select());
            Run("Covering", "CmdFlooringPartitionNew");               // and one in the first
            Assert.True(first.HaveChanges && second.HaveChanges);

            Run("Project", "CmdDocumentSaveAll");
            Assert.False(first.HaveChanges || second.HaveChanges);
            // The first project has two partitions, the original and the one added by command, and
            // the second file now holds the new material.
            Assert.Equal(2, Flooring(first).Partitions.Count());
            Assert.Contains("<CMatMaterial", File.ReadAllText(secondPath));

            Run("Material", "CmdNew");
            // With ConfirmAnswer false, the save question is answered with no, so the project
            // closes without saving.
            UI.ConfirmAnswer = false;                                   // "save?" - no
            Run("Project", "CmdDocumentClose");
            Assert.Contains("Message_Document_Save", UI.Messages);
            Assert.Null(first.Project);
            // The file still holds the two partitions written by SaveAll, because the unsaved
            // change was discarded.
            Assert.Equal(2, XDocument.Load(firstPath).Descendants("Partitions").Elements().Count());

            Run("Project", "CmdDocumentNew");
            // The second project plus the new one make two open contexts.
            Assert.Equal(2, CMatProjectContext.ProjectContexts.Count());
            Run("Project", "CmdDocumentCloseAll");
            Assert.Empty(CMatProjectContext.ProjectContexts);
        }

        [Fact]
        public void NewAndOpen_IntoAChangedProject_WhoseSaveIsCancelled_KeepIt()
        {
            Start();
            var saved = NewProject();
            var path = TempFile("other.cmp");
            Run(() => saved.SaveToFile(path));
            CloseAll();
            var context = NewProject();
            var project = context.Project;
            Run("Material", "CmdNew");
            // With ConfirmCancel set, the confirming overload reports canceled and returns false,
            // so both New and Open below must stop.
            UI.ConfirmCancel = true;                                    // "save?" - cancel

            Run(() => context.New());
            Run(() => context.OpenFromFile(path));

            // The same project object is kept with its change, the other file is not loaded, and
            // no extra context is created.
            Assert.Same(project, context.Project);
            Assert.True(context.IsActive && context.HaveChanges);
            Assert.NotEqual(path, context.FilePath);
            Assert.Single(CMatProjectContext.ProjectContexts);
        }

        [Fact]
        public void AVersion10File_OpensThroughTheUpdates_WithItsPartitions_AndIsSavedAs15()
        {
            Start();
            var path = TempFile("old.cmp");
            File.WriteAllText(path, @"<?xml version=""1.0"" encoding=""utf-8""?>
<?ffe-format Product=""COVERmat"" Version=""1.0.0.0"" FileFormat=""cmp"" FileVersion=""1.0""?>
<CMatProject>
  <Materials>
    <CMatMaterial Id=""1""><Name>Oak</Name><Default>true</Default><Width>20</Width></CMatMaterial>
  </Materials>
  <Plots>
    <CMatPlot Id=""2"">
      <Objects>
        <CMatPlotObject Type=""Polygon"" Id=""3"">
          <Name>Room</Name>
          <Vertexes>
            <CMatPlotPolygonVertex Id=""4""><X>0</X><Y>0</Y></CMatPlotPolygonVertex>
            <CMatPlotPolygonVertex Id=""5""><X>1000</X><Y>0</Y></CMatPlotPolygonVertex>
            <CMatPlotPolygonVertex Id=""6""><X>1000</X><Y>500</Y></CMatPlotPolygonVertex>
            <CMatPlotPolygonVertex Id=""7""><X>0</X><Y>500</Y></CMatPlotPolygonVertex>
          </Vertexes>
          <Coverings>
            <CMatCovering Id=""8"">
              <LengthShift>50</LengthShift>
              <LengthShiftIncrement>0</LengthShiftIncrement>
              <Partitions>
                <CMatCoveringPartition Id=""9""><Length>100</Length><Material><CMatMaterial Id=""1"" /></Material></CMatCoveringPartition>
              </Partitions>
            </CMatCovering>
          </Coverings>
        </CMatPlotObject>
      </Objects>
    </CMatPlot>
  </Plots>
</CMatProject>");

            // Yes answers the questions that opening an old file asks, such as converting it and
            // keeping a backup.
            UI.ConfirmAnswer = true;                                    // convert it, and keep a backup
            // The file is opened through a fresh context. The opened project is then read from the
            // selected context.
            Run(() => new CMatProjectContext().OpenFromFile(path));

            var opened = CMatProjectContext.SelectedProjectContext;
            var partition = Flooring(opened).Partitions.Single();
            Assert.Equal(100, partition.Length);
            // In the 1.0 file the shift belonged to the covering, and after the update it belongs
            // to the partition.
            Assert.Equal(50, partition.LengthShift);
            Assert.Equal("Oak", partition.Material.Name);
            Assert.Same(opened.Project.Plots.Single().Objects.Single(), Flooring(opened).AttachedObject);
            Assert.NotEmpty(Flooring(opened).Segments);
            Assert.Contains("FileVersion=\"1.5\"", File.ReadAllText(path));  // saved right after the update
            // The saved file shows that LengthShift moved inside the partition element.
            Assert.Equal("50", XDocument.Load(path).Descendants("Partitions").Elements().Single().Element("LengthShift").Value);
            // ChangeExtension turns "old.cmp" into "old.bak.cmp", the backup kept next to the
            // file.
            Assert.True(File.Exists(Path.ChangeExtension(path, ".bak.cmp")));
        }
    }
}
