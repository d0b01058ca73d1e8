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
            ZmtTestApp.UI.FileName = path;

            ZmtTestApp.Execute("Project", "CmdDocumentSave");

            Assert.Equal(path, context.FilePath);
            Assert.False(context.HaveChanges);
            var document = XDocument.Load(path);
            Assert.True(document.TryReadFFEFormat(out var format));
            Assert.Equal("ZONEmeter", format.Product);
            Assert.Equal("1.2", format.FileVersion.ToString());
            Assert.Equal("ZmtProject", document.Root.Name.LocalName);
            Assert.Contains(path, AlveFen.Common.App.RecentDocuments.GetInstance().Items);

            Assert.True(context.Close());
            ZmtTestApp.Execute("Project", "CmdDocumentOpen");
            var opened = ZmtProjectContext.SelectedProjectContext;
            var plot = opened.Project.Plots.Single();
            Assert.Equal(new[] { pillar.Points.ToArray(), room.Points.ToArray() }, plot.Objects.Select(o => o.Points.ToArray())); // new polygons go in front
            var read = plot.Layers.Single().Calculations.Single(c => c.AttachedObject == plot.Objects.Last());
            Assert.Same(plot.Objects.First(), read.Steps.Single().Object);
            Assert.Equal(ZmtCalculationOperator.Minus, read.Steps.Single().Operator);
            Assert.Equal(calculation.Result, read.Result, 9);
            Assert.False(opened.HaveChanges);
        }
    }
}
