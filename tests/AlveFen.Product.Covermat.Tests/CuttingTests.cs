/*
 * Tests COVERmat's bins and cutting computation through CMatTestApp, which runs commands on the
 * work dispatcher and pumps the UI dispatcher. The first test adds, moves and deletes bins by
 * command. It then checks that navigating to bins or to cutting is refused under the placeholder
 * key. The second test cannot use that navigation, so it builds the packer itself and calls the
 * private ComputeCuttingVariants overload through reflection. It then checks the packed offsets,
 * the pieces left uncut and the cutting page.
 */
using System.Linq;
using System.Reflection;
using AlveFen.Common.BinPacking1D;
using AlveFen.FFrx.Common;
using AlveFen.Product.Covermat.Controller;
using AlveFen.Product.Covermat.Model;
using Xunit;
using static AlveFen.Product.Covermat.Tests.CMatTestApp;

namespace AlveFen.Product.Covermat.Tests
{
    public class CuttingTests
    {
        /// <summary>
        /// Write finds the named column in the metadata session and sets it inside Change with
        /// MetaUsage.Undo, on the work dispatcher. The item must implement IChangeControl, or the
        /// cast throws.
        /// </summary>
        private static void Write(CMatProjectContext context, object item, string column, object value)
        {
            var meta = context.MetaSession.GetEntity(item.GetType(), MetaUsage.All).ColumnByName(column, MetaUsage.All);
            Run(() => ((IChangeControl)item).Change(() => meta.SetValue(item, value, true), MetaUsage.Undo));   // as the editor writes it
        }

        [Fact]
        public void Bins_NewDeleteMove_AndTheCuttingStaysBehindTheLicenceGate()
        {
            Start();
            var context = FlooredProject();
            Run("Bin", "CmdNew");
            Run("Bin", "CmdNew");
            var bins = context.Project.Bins.ToList();
            Assert.All(bins, b => Assert.Same(context.Project.Materials.Single(), b.Material));   // the default material
            Run("Bin", "CmdMoveUp");
            // CmdMoveUp moves the selected bin, which is the second one created, in front of the
            // first.
            Assert.Equal(new[] { bins[1], bins[0] }, context.Project.Bins);
            Run("Bin", "CmdDelete");
            // Only active bins are compared, because the deleted bin is checked by its IsActive
            // flag.
            Assert.Equal(new[] { bins[0] }, context.Project.Bins.Where(b => b.IsActive));

            Run("Navigate", "CmdNavigateToBins");                     // the placeholder key grants no CUTTING
            Run("Navigate", "CmdNavigateToCutting");
            // Both navigations record the same refusal. The key comes back unchanged because the
            // test culture is "en".
            Assert.Equal(new[] { "Message_Activation_NoFeatureL_Message", "Message_Activation_NoFeatureL_Message" }, UI.Messages);
            // Because both navigations were refused, the project page stays on the overview.
            Assert.IsType<AlveFen.Product.Covermat.ViewModel.CMatOverviewViewModel>(ProjectPage(context).Navigation.Current);
            Assert.Empty(context.Project.CuttingVariants);
        }

        [Fact]
        public void Cutting_BehindTheGate_PacksThePiecesOfEachMaterialOntoItsBins()
        {
            Start();
            var context = FlooredProject();                              // 250 pieces 100 long
            var material = context.Project.Materials.Single();
            Write(context, material, "CutWidth", 10.0);
            Run("Bin", "CmdNew");
            var bin = context.Project.Bins.Single();
            Write(context, bin, "Length", 1000.0);
            Write(context, bin, "Count", 20);                            // 20 sheets of 1000: 9 pieces each, with cuts of 10

            // what ComputeCuttingVariants() does after its licence check, for the project's one material
            var packer = new BinPacker1D<CMatBin, CMatSegmentVariant>();
            packer.Bins.AddRange(context.Project.Bins.Where(b => b.Material == material));
            packer.CutWidth = material.CutWidth;
            packer.Segments.AddRange(context.Project.SegmentVariants);
            // The parameter type list selects the overload that takes the packer. The BindingFlags
            // reach a private instance method.
            typeof(CMatProject).GetMethod("ComputeCuttingVariants", BindingFlags.NonPublic | BindingFlags.Instance, new[] { packer.GetType() })
                .Invoke(context.Project, new object[] { packer });

            var variant = context.Project.CuttingVariants.Single();
            Assert.Equal(20, variant.Count);
            Assert.Same(bin, variant.Bin);
            // Each step is one 100 piece plus a 10 cut, so 110. Nine pieces end at 8 × 110 + 100 =
            // 980, while a tenth piece would start at 990 and end at 1090, past the sheet's 1000.
            Assert.Equal(new[] { 0.0, 110, 220, 330, 440, 550, 660, 770, 880 }, variant.Segments.Select(s => s.Offset));
            var uncut = context.Project.UncutSegmentVariants.Single();
            // 20 sheets × 9 pieces = 180 pieces placed, and 250 − 180 = 70 pieces still need a
            // sheet.
            Assert.Equal((180, 70), (uncut.CountUsed, uncut.CountNeed));

            // The page is reached through a dynamic accessor. It is read before the refresh and
            // then shows what UpdateObservers pushed into it.
            var page = ProjectPage(context).AsDynamic.Cutting;                 // the cutting page shows them
            Run(() => context.UpdateObservers(context.Project, AlveFen.FFrx.Mvc.MvcObservableStatus.Refresh));
            Assert.Single(page.CuttingVariants);
            Assert.Equal(100.0, page.UncutSegmentVariants[0].Length);
            Assert.True(page.UncutSegmentVariantsVisible);
        }
    }
}
