using System.Linq;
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

            foreach (var category in new[] { "Project", "Common", "Bin", "Material", "Covering", "Navigate", "Plot", "PlotLayer", "PlotObject", "PlotPolygonVertex" })
                Assert.NotEmpty(app.Commands[category]);
            Assert.True(app.MetaSession.TryGetEntity(typeof(AlveFen.Product.Covermat.Model.CMatProject), out AlveFen.FFrx.MetaData.MetaEntity _));
            Assert.IsType<CMatWelcomeViewModel>(CMatTestApp.Main.AsDynamic.SelectedPage);
        }
    }
}
