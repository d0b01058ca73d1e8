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
            Run(() => context.SaveToFile(path));                       // Save As, with the path the dialog gives
            Assert.False(context.HaveChanges);
            var polygon = (CMatPlotPolygon)context.Project.Plots.First().Objects.Single();
            Run(() => polygon.ChangePoints(new[] { P(0, 0), P(1000, 0), P(1000, 400), P(0, 400) }));
            Assert.True(context.HaveChanges);
            Run("Project", "CmdDocumentSave");
            Assert.False(context.HaveChanges);

            var header = XDocument.Load(path).Nodes().OfType<XProcessingInstruction>().Single();
            Assert.Contains("Product=\"COVERmat\"", header.Data);
            Assert.Contains("FileVersion=\"1.5\"", header.Data);

            CloseAll();
            Run(() => RecentDocuments.GetInstance().Open(path));
            var opened = CMatProjectContext.SelectedProjectContext;
            Assert.Equal(path, opened.FilePath);
            Assert.Equal(new[] { P(0, 0), P(1000, 0), P(1000, 400), P(0, 400) }, opened.Project.Plots.First().Objects.Single().Points);
            Assert.Equal("Label_Material 1", opened.Project.Materials.Single().Name);
            var partition = Flooring(opened).Partitions.Single();
            Assert.Equal(100, partition.Length);
            Assert.Same(opened.Project.Materials.Single(), partition.Material);
            Assert.Equal(200, Flooring(opened).Segments.Count());   // 50 strips of 400, cut into 4 pieces of 100
            Assert.False(opened.HaveChanges);
        }
    }
}
