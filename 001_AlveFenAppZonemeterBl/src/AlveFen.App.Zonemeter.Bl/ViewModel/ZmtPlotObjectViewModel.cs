
/*
 * Injects a "SizeUnit" value into the view model, read from the size unit in the parent project's
 * unit settings.
 */
namespace AlveFen.App.Zonemeter.ViewModel
{
    public class ZmtPlotObjectViewModel : AlveFen.Common.Mvc.RichViewModel
    {
        protected override void OnCreate()
        {
            base.OnCreate();

            // Observable must be a ZmtPlotObject with a parent project, or the cast or lookup
            // throws.
            RegisterValueInjection(
                "SizeUnit",
                (_, __) => ((Model.ZmtPlotObject)Observable).ParentProject.UnitSettings.SizeUnitId,
                null
            );
        }
    }
}
