/*
 * Tests COVERmat's model by running commands on the project built by CMatTestApp. The tests cover
 * materials and their default flag, and the pieces a flooring cuts from a 1000 × 500 rectangle.
 * They also cover partitions, a barrier, a sub-structure and covering deletion. Each expected
 * count is worked out by hand from a material 20 wide.
 */
using System.Linq;
using AlveFen.FFrx.Common;
using AlveFen.Product.Covermat.Controller;
using AlveFen.Product.Covermat.Model;
using Xunit;
using static AlveFen.Product.Covermat.Tests.CMatTestApp;

namespace AlveFen.Product.Covermat.Tests
{
    public class ModelTests
    {
        [Fact]
        public void Materials_NewDeleteMove_TheFirstIsTheDefault()
        {
            Start();
            var context = NewProject();
            Run("Material", "CmdNew");
            Run("Material", "CmdNew");
            var materials = context.Project.Materials.ToList();
            Assert.Equal(new[] { "Label_Material 1", "Label_Material 2" }, materials.Select(m => m.Name));
            // Only the first material created becomes the default.
            Assert.Equal(new[] { true, false }, materials.Select(m => m.Default));

            // The command is disabled because the selected material is already last.
            Assert.False(Command("Material", "CmdMoveDown").IsEnabled);  // the new one is selected, and last
            Run("Material", "CmdMoveUp");
            Assert.Equal(new[] { materials[1], materials[0] }, context.Project.Materials);
            Run("Material", "CmdDelete");
            // Only active materials are compared, because the deleted material is checked by its
            // IsActive flag.
            Assert.Equal(new[] { materials[0] }, context.Project.Materials.Where(m => m.IsActive));
        }

        [Fact]
        public void Flooring_OfARectangle_GivesThePiecesCountedByHand()
        {
            Start();
            var context = FlooredProject();
            var flooring = Flooring(context);

            // 1000 x 500, material 20 wide, pieces 100 long: 50 strips of 5 pieces
            Assert.Single(flooring.Partitions);
            // 1000 / 20 = 50 strips, each 500 long, which makes 5 pieces of 100 per strip.
            Assert.Equal(250, flooring.Segments.Count());
            var variant = context.Project.SegmentVariants.Single();
            Assert.Equal((100.0, 20.0, 250), (variant.Length, variant.Width, variant.Count));
            // Position counts from 1 in the project's list of segment variants.
            Assert.Equal(1, variant.Position);
        }

        [Fact]
        public void Coverings_PartitionsSubStructureAndBarriers()
        {
            Start();
            var context = FlooredProject();
            var flooring = Flooring(context);
            var plot = context.Project.Plots.Single();
            var partition = flooring.Partitions.Single();

            var length = context.MetaSession.GetEntity(typeof(CMatFlooringPartition), MetaUsage.All).ColumnByName("Length", MetaUsage.All);
            // The length is written through the column metadata inside Change with MetaUsage.Undo,
            // on the work dispatcher.
            Run(() => partition.Change(() => length.SetValue(partition, 300.0, true), MetaUsage.Undo));   // as the editor writes it
            Run("Covering", "CmdFlooringPartitionNew");               // the strips alternate: 300 + 200 rest, and 5 x 100
            Assert.Equal(2, flooring.Partitions.Count());
            // Half of the strips (25) get 300 plus the rest of 200, and the other 25 get 5 × 100 =
            // 125 pieces. That gives 125, 25 and 25 when ordered by length.
            Assert.Equal(new[] { (100.0, 125), (200.0, 25), (300.0, 25) }, context.Project.SegmentVariants.Select(v => (v.Length, v.Count)).OrderBy(v => v.Item1));
            Run("Covering", "CmdFlooringPartitionDelete");             // the selected (new) one
            Assert.Single(flooring.Partitions, p => p.IsActive);
            Run("Covering", "CmdFlooringPartitionDeleteAll");          // the last one only loses its lengths: endless
            Assert.Equal(0, partition.Length);
            // A length of 0 leaves one piece for each strip, as long as the whole 500 strip.
            Assert.Equal(500, context.Project.SegmentVariants.Single().Length);

            CMatPlotPolygon pillar = null;
            Run(() => pillar = plot.AddPolygon(new[] { P(0, 0), P(100, 0), P(100, 100), P(0, 100) }));
            // This call runs directly, not through Run, and its false result shows the flooring
            // refuses its own object as a barrier.
            Assert.False(flooring.SetBarrierStatus(flooring.AttachedObject, true));   // no barrier of itself
            Run(() => flooring.SetBarrierStatus(pillar, true));                        // 5 strips now start at 100
            // The pillar is 100 wide, which covers 100 / 20 = 5 strips. Those strips start at 100
            // and are 400 long, and the other 45 strips stay at 500.
            Assert.Equal(new[] { (400.0, 5), (500.0, 45) }, context.Project.SegmentVariants.Select(v => (v.Length, v.Count)).OrderBy(v => v.Item1));

            // The layer is selected first and then the pillar, so the sub-structure command acts
            // on that object.
            Run(() => { context.Select(plot.Layers.Single()); context.Select(pillar); });
            Run("Covering", "CmdCoveringCreateSubStructure");
            var sub = plot.Layers.Single().CoveringByPlotObject(pillar);
            Assert.IsType<CMatSubStructure>(sub);
            Run("Covering", "CmdCoveringDelete");
            Assert.False(sub.IsActive);
            Run(() => context.Select(flooring.AttachedObject));
            Run("Covering", "CmdCoveringDelete");
            Assert.False(flooring.IsActive);
            // Once the flooring is deleted, no segment variants remain in the project.
            Assert.Empty(context.Project.SegmentVariants);
        }
    }
}
