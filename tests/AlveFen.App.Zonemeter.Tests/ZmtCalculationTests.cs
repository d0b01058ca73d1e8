/*
 * Tests the calculation rows of a ZONEmeter project by driving the plot page's view models the way
 * a view would, mostly through AsDynamic. Each test starts a new project with ZmtTestApp and draws
 * polygons with millimetre coordinates. The shared SelectCalculation helper selects an object,
 * finds that object's active calculation in the first layer, and returns the matching page row.
 * The checks cover the shown value in its unit and decimals, plus and minus steps and the frame
 * colours they give the objects, and how deleting an object, saving and undo treat its
 * calculations and steps.
 */
using System.Linq;
using AlveFen.App.Zonemeter.Controller;
using AlveFen.App.Zonemeter.Model;
using AlveFen.App.Zonemeter.ViewModel;
using AlveFen.Common.Geometry;
using AlveFen.Common.Graphics;
using AlveFen.FFrx.Mvc;
using Xunit;

namespace AlveFen.App.Zonemeter.Tests
{
    public class ZmtCalculationTests
    {
        /// <summary>The page row of the calculation of the object in the first layer, once the object is selected.</summary>
        private static MvcViewModel SelectCalculation(ZmtProjectContext context, ZmtPlotObject plotObject, out ZmtCalculation calculation)
        {
            // The selection settles before the layer is searched. Single fails the test unless
            // there is exactly one plot and exactly one active calculation attached to the object,
            // and Contains checks that the selection took the calculation along.
            context.Select(plotObject);
            ZmtTestApp.Settle();
            var layer = context.Project.Plots.Single().Layers.First();
            calculation = layer.Calculations.Single(c => c.IsActive && c.AttachedObject == plotObject);
            Assert.Contains(calculation, context.Selected);
            // An out parameter cannot be captured by a lambda, so the calculation is copied into a
            // local before it is used in the predicate below.
            var found = calculation;
            // The row is found in two steps: the plot page's Layers row whose Observable is the
            // layer, then the Calculations row under it whose Observable is the calculation.
            return ZmtTestApp.PlotPage(context).GetChildren("Layers").Single(l => l.Observable == layer)
                .GetChildren("Calculations").Single(c => c.Observable == found);
        }

        [Fact]
        public void Value_IsTheAreaPerimeterOrVolume_InTheCalculationsUnit_RoundedToItsDecimals()
        {
            var context = ZmtTestApp.NewProject();
            // The coordinates are x,y pairs, so this is a 4000 by 3000 mm rectangle.
            var room = ZmtTestApp.AddPolygon(context, 0, 0, 4000, 0, 4000, 3000, 0, 3000); // mm
            var calculationRow = SelectCalculation(context, room, out var calculation);
            var row = calculationRow.AsDynamic;

            // Value is text formatted with F2 in the current culture. Building the expected text
            // with ToString("F2") keeps the test independent of the decimal separator.
            Assert.Equal(12.ToString("F2"), (string)row.Value);                 // 4 m x 3 m
            Assert.Equal(12.ToString("F2"), (string)calculationRow.GetChildren("Objects").Single(o => o.Observable == room).AsDynamic.Value);
            Assert.Equal("m²", (string)row.SizeUnit);
            // Perimeter in centimetres: 2 x (400 + 300) cm = 1400 cm.
            row.CalculationType = ZmtCalculationType.Perimeter;
            row.SizeUnitId = SizeUnitId.cm;
            Assert.Equal(1400.ToString("F2"), (string)row.Value);
            Assert.Equal("cm", (string)row.SizeUnit);
            row.CalculationType = ZmtCalculationType.Volume;
            row.SizeUnitId = SizeUnitId.m;
            // Volume takes its depth from the object's row on the plot page, given in millimetres:
            // 12 m² x 2.5 m = 30 m³.
            ZmtTestApp.PlotPage(context).GetChildren("Objects").Single(o => o.Observable == room).AsDynamic.Depth = 2500.0; // mm
            Assert.Equal(30.ToString("F2"), (string)row.Value);                 // 12 m² x 2.5 m
            Assert.Equal("m³", (string)row.SizeUnit);
            row.CalculationType = ZmtCalculationType.Area;
            row.Decimals = 1;
            // After resizing, the area is 1.234 m x 1.0 m = 1.234 m², and with one decimal it
            // shows as 1.2.
            ZmtTestApp.Work(() => room.ChangePoints(new[] { new DoublePoint(0, 0), new DoublePoint(1234, 0), new DoublePoint(1234, 1000), new DoublePoint(0, 1000) }));
            Assert.Equal(1.2.ToString("F1"), (string)row.Value);
        }

        [Fact]
        public void Steps_PlusAndMinus_ChangeTheResult_AndColourTheObjects()
        {
            var context = ZmtTestApp.NewProject();
            // Areas: the alcove is 1 m x 1 m = 1 m², the pillar 0.5 m x 0.5 m = 0.25 m², and the
            // room 12 m².
            var alcove = ZmtTestApp.AddPolygon(context, 4000, 1000, 5000, 1000, 5000, 2000, 4000, 2000);
            var pillar = ZmtTestApp.AddPolygon(context, 1000, 1000, 1500, 1000, 1500, 1500, 1000, 1500);
            var room = ZmtTestApp.AddPolygon(context, 0, 0, 4000, 0, 4000, 3000, 0, 3000);
            var row = SelectCalculation(context, room, out var calculation);
            // With no steps yet there is no result to show.
            Assert.False((bool)row.AsDynamic.ResultVisible);

            ZmtTestApp.Execute("CalculationStep", "CmdCalculationStepNew");
            ZmtTestApp.Execute("CalculationStep", "CmdCalculationStepNew");
            var steps = row.GetChildren("Steps");
            Assert.Equal(2, steps.Count);
            var objects = row.GetChildren("Objects");
            steps[0].AsDynamic.Object = objects.Single(o => o.Observable == pillar);
            // Only the first step is set to Minus. The second keeps the operator a new step starts
            // with, which the expected sum below treats as plus.
            steps[0].AsDynamic.Operator = ZmtCalculationOperator.Minus;
            steps[1].AsDynamic.Object = objects.Single(o => o.Observable == alcove);
            ZmtTestApp.Settle();

            Assert.True((bool)row.AsDynamic.ResultVisible);
            // 12 - 0.25 + 1 = 12.75.
            Assert.Equal((12 - 0.25 + 1).ToString("F2"), (string)row.AsDynamic.Result);
            var frames = ZmtTestApp.PlotPage(context).Graphics.Objects.Cast<AlveFen.App.Zonemeter.Graphics.ZmtGphPolygonEdit>()
                .ToDictionary(e => (ZmtPlotObject)e.Observable, e => e.Polygon.BorderDash.Brush.Color);
            // The calculation's own object and the plus step's object share one frame colour
            // value; the minus step's object gets another.
            Assert.Equal(32768, frames[room]);
            Assert.Equal(128, frames[pillar]);
            Assert.Equal(32768, frames[alcove]);
            // The second step's candidate objects leave out the calculation's own object and the
            // object the first step already uses.
            Assert.DoesNotContain(steps[1].GetChildren("Objects"), o => o.Observable == pillar || o.Observable == room);
            var told = 0;
            steps[1].GetChildren("Objects").CollectionChanged += (s, e) => told++;
            // Adding any polygon, here a triangle, rebuilds the step's candidates and raises
            // CollectionChanged on them.
            ZmtTestApp.AddPolygon(context, 6000, 0, 7000, 0, 7000, 1000);
            Assert.True(told > 0); // a step's candidates are rebuilt, and the view is told

            MvcCommand delete = steps[1].AsDynamic.CmdCalculationStepDelete;
            delete.Execute();
            ZmtTestApp.Settle();
            // With the alcove step deleted, the result is 12 - 0.25 = 11.75, and the step
            // collection shrinks in place.
            Assert.Equal((12 - 0.25).ToString("F2"), (string)row.AsDynamic.Result);
            Assert.Single(steps);

            context.UnSelect(calculation);
            ZmtTestApp.Settle();
            // Once the calculation is unselected, the pillar's frame colour goes back to 0.
            Assert.Equal(0, ZmtTestApp.PlotPage(context).Graphics.Objects.Cast<AlveFen.App.Zonemeter.Graphics.ZmtGphPolygonEdit>().Single(e => e.Observable == pillar).Polygon.BorderDash.Brush.Color);
        }

        [Fact]
        public void DeletingAnObject_TakesItsCalculationsAndTheStepsOfItAlong_AndUndoBringsThemBack()
        {
            var context = ZmtTestApp.NewProject();
            var pillar = ZmtTestApp.AddPolygon(context, 1000, 1000, 1500, 1000, 1500, 1500, 1000, 1500);
            var room = ZmtTestApp.AddPolygon(context, 0, 0, 4000, 0, 4000, 3000, 0, 3000);
            SelectCalculation(context, room, out var roomCalculation);
            // The minus step is inserted straight into the meta session inside ZmtTestApp.Work
            // instead of through the step command.
            ZmtTestApp.Work(() => context.MetaSession.InsertReferenceInstance<ZmtCalculationStep>(roomCalculation, s => { s.Object = pillar; s.Operator = ZmtCalculationOperator.Minus; }));
            // SelectCalculation selects the pillar, so the delete command below acts on it.
            SelectCalculation(context, pillar, out var pillarCalculation);

            ZmtTestApp.Execute("PlotObject", "CmdPlotObjectDelete");

            // Deleting the pillar marks its calculation and the step that uses it inactive rather
            // than removing them, and the room's result is back to 12.
            Assert.False(pillarCalculation.IsActive);
            Assert.False(roomCalculation.Steps.Single().IsActive);
            Assert.Equal(12, roomCalculation.Result, 9);
            var path = ZmtTestApp.TempFile("Without pillar.zmp");
            ZmtTestApp.UI.FileName = path;
            ZmtTestApp.Execute("Project", "CmdDocumentSaveAs");
            // Whitespace is stripped before the search, so an inactive step is proven absent from
            // the file however the XML is indented.
            Assert.DoesNotContain("Steps><ZmtCalculationStep", System.IO.File.ReadAllText(path).Replace(" ", "").Replace("\n", "").Replace("\r", ""));

            ZmtTestApp.Execute("Common", "CmdUndo");
            Assert.True(pillar.IsActive);
            Assert.True(pillarCalculation.IsActive);
            // Undo makes the pillar and its calculation active again, and the room's result
            // returns to 12 - 0.25 = 11.75.
            Assert.Equal(12 - 0.25, roomCalculation.Result, 9);
        }
    }
}
