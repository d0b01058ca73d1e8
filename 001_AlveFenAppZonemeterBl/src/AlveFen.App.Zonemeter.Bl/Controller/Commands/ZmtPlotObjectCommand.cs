/*
 * Deletes a selected plot object or moves it to the start or end of its plot's object list, which
 * holds the drawing order. Enabling reads the object's Position: bring-to-front needs a Position
 * above 1, and bring-to-back a Position below the count of active objects. Execution changes the
 * plot's Objects list directly through IList. It then refreshes the observers of the items whose
 * place changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using AlveFen.FFrx.Common;
using AlveFen.FFrx.Common.Objects;
using AlveFen.FFrx.Mvc;

using AlveFen.Common;
using AlveFen.Common.Geometry;
using AlveFen.Common.Mvc;

using AlveFen.App.Zonemeter.Model;
using AlveFen.App.Zonemeter.ViewModel;
using AlveFen.Common.Objects;

namespace AlveFen.App.Zonemeter.Controller
{
	public class ZmtPlotObjectCommand : ZmtBaseCommand
	{
		public const string CmdPlotObjectDelete = "CmdPlotObjectDelete";
		public const string CmdPlotObjectBringToFront = "CmdPlotObjectBringToFront";
		public const string CmdPlotObjectBringToBack = "CmdPlotObjectBringToBack";

		public ZmtPlotObjectCommand(string key)
			: base(key)
		{
		}

		public static void Register(MvcCommandSet commandSet)
		{
			commandSet.Add(new ZmtPlotObjectCommand(ZmtPlotObjectCommand.CmdPlotObjectDelete));
			commandSet.Add(new ZmtPlotObjectCommand(ZmtPlotObjectCommand.CmdPlotObjectBringToFront));
			commandSet.Add(new ZmtPlotObjectCommand(ZmtPlotObjectCommand.CmdPlotObjectBringToBack));
		}

		protected override bool DoCanExecute()
		{
			if (this.MvcContext == null)
			{
				return false;
			}

			var plotObject = this.MvcContext.Selected.SelectSingle<ZmtPlotObject>();
			// If Objects is not an IList, orderedObjects is null and both move commands stay
			// disabled.
			var orderedObjects = (plotObject != null ? plotObject.ParentPlot.Objects as IList<ZmtPlotObject> : null);
			switch (this.Key)
			{
				case CmdPlotObjectDelete:
					return (plotObject != null);
				case CmdPlotObjectBringToFront:
					if (plotObject != null && orderedObjects != null)
					{
						return plotObject.Position > 1;
					}
					break;
				case CmdPlotObjectBringToBack:
					if (plotObject != null && orderedObjects != null)
					{
						// Example: with 4 active objects, Position 1 cannot be brought to front
						// and Position 4 cannot be brought to back.
						return plotObject.Position < plotObject.ParentPlot.Objects.Count(o => o.IsActive);
					}
					break;
			}

			return false;
		}

		protected override void DoExecute()
		{
			var plotObject = this.MvcContext.Selected.SelectSingle<ZmtPlotObject>();
			var orderedObjects = plotObject.ParentPlot.Objects as IList<ZmtPlotObject>;
			// The index is taken before the list changes; delete and bring-to-back start
			// refreshing from it.
			int position = orderedObjects.IndexOf(plotObject);

			switch (this.Key)
			{
				case CmdPlotObjectDelete:
					plotObject.Delete();
					// Only items from the old index on are refreshed, since the items before it
					// keep their place.
					for (; position < orderedObjects.Count; position++)
					{
						orderedObjects[position].RefreshObserver();
					}
					break;
				case CmdPlotObjectBringToFront:
					orderedObjects.Remove(plotObject);
					orderedObjects.Insert(0, plotObject);
					// Moving the object to index 0 shifts every item before its old index, so the
					// whole list is refreshed.
					foreach (var item in orderedObjects)
					{
						item.RefreshObserver();
					}
					break;
				case CmdPlotObjectBringToBack:
					orderedObjects.Remove(plotObject);
					orderedObjects.Add(plotObject);
					// Example: moving index 1 of 4 to the end shifts indexes 1 through 3, which is
					// the range this loop refreshes.
					for (; position < orderedObjects.Count; position++)
					{
						orderedObjects[position].RefreshObserver();
					}
					break;
			}
		}
	}
}
