/*
 * Provides plot object commands: delete, move to the front or back of the plot's object list, and
 * a hidden generic "CmdDelete". The generic command forwards to the polygon-vertex delete when
 * that is enabled, and otherwise to the plot-object delete, so a deletable vertex takes priority.
 * Reordering is offered only when the plot's Objects is an IList. After each change, the affected
 * list entries are refreshed so their observers pick up new positions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AlveFen.FFrx.Common;
using AlveFen.FFrx.Common.Objects;
using AlveFen.FFrx.Mvc;
using AlveFen.Product.Covermat.Model;

namespace AlveFen.Product.Covermat.Controller
{
	public class CMatPlotObjectCommand : CMatBaseCommand
	{
		#region Command-Key
		public const string CmdPlotObjectDelete = "CmdPlotObjectDelete";
		public const string CmdPlotObjectBringToFront = "CmdPlotObjectBringToFront";
		public const string CmdPlotObjectBringToBack = "CmdPlotObjectBringToBack";
		#endregion

		/// <summary>
		/// The generic "CmdDelete" is always hidden. The other keys defer to base.IsVisible.
		/// </summary>
		public override bool IsVisible { get { return Key != "CmdDelete" && base.IsVisible; } }

		public CMatPlotObjectCommand(string key) : base(key) { }

		public static void Register(MvcCommandSet commandSet)
		{
			commandSet.Add(new CMatPlotObjectCommand("CmdDelete"));
			commandSet.Add(new CMatPlotObjectCommand(CmdPlotObjectDelete));
			commandSet.Add(new CMatPlotObjectCommand(CmdPlotObjectBringToFront));
			commandSet.Add(new CMatPlotObjectCommand(CmdPlotObjectBringToBack));
		}

		protected override bool DoCanExecute()
		{
			if (MvcContext == null) return false;

			CMatPlotObject plotObject = MvcContext.Selected.SelectSingle<CMatPlotObject>();

			switch (Key)
			{
				// The ?. and ?? operators treat a missing command as disabled, so this stays false
				// if neither delete command is registered.
				case "CmdDelete": return (CommandSet["PlotPolygonVertex"]["CmdPlotPolygonVertexDelete"]?.IsEnabled ?? false) || (CommandSet["PlotObject"][CmdPlotObjectDelete]?.IsEnabled ?? false);
				case CmdPlotObjectDelete: return plotObject != null;
				case CmdPlotObjectBringToFront:
				{
					// Bring-to-front needs Position above 1. Bring-to-back needs Position below
					// the count of active objects.
					if (plotObject != null && plotObject.ParentPlot.Objects is IList<CMatPlotObject>) return plotObject.Position > 1;
					break;
				}
				case CmdPlotObjectBringToBack:
				{
					if (plotObject != null && plotObject.ParentPlot.Objects is IList<CMatPlotObject>) return plotObject.Position < plotObject.ParentPlot.Objects.Count(o => o.IsActive);
					break;
				}
				default: return false;
			}
			return false;
		}

		protected override void DoExecute()
		{
			CMatPlotObject plotObject = MvcContext.Selected.SelectSingle<CMatPlotObject>();
			IList<CMatPlotObject> plotObjects = plotObject?.ParentPlot.Objects as IList<CMatPlotObject>;
			// This becomes -1 when nothing is selected or Objects is not a list.
			Int32 plotObjectPosition = plotObjects?.IndexOf(plotObject) ?? -1;

			switch (Key)
			{
				case "CmdDelete":
				{
					// The vertex delete is checked first, so a selection that allows both only
					// deletes the vertex.
					if (CommandSet["PlotPolygonVertex"]["CmdPlotPolygonVertexDelete"]?.IsEnabled ?? false)
					{
						CommandSet["PlotPolygonVertex"]["CmdPlotPolygonVertexDelete"].Execute(true);
					}
					else if (CommandSet["PlotObject"][CmdPlotObjectDelete]?.IsEnabled ?? false)
					{
						CommandSet["PlotObject"][CmdPlotObjectDelete].Execute(true);
					}
					break;
				}
				case CmdPlotObjectDelete:
				{
					plotObject.Delete();

					// Only entries from the deleted object's former index to the end are
					// refreshed; earlier entries are untouched.
					for (Int32 i = plotObjectPosition; i < plotObjects.Count; ++i)
					{
						plotObjects[i].RefreshObserver();
					}
					break;
				}
				case CmdPlotObjectBringToFront:
				{
					// Moving to index 0 shifts every entry, so all of them are refreshed.
					plotObjects.Remove(plotObject);
					plotObjects.Insert(0, plotObject);

					foreach (CMatPlotObject po in plotObjects)
					{
						po.RefreshObserver();
					}
					break;
				}
				case CmdPlotObjectBringToBack:
				{
					// Only entries from the old index onward shift. For example, an object at
					// index 2 of 5 refreshes entries 2 to 4, including itself, now at 4.
					plotObjects.Remove(plotObject);
					plotObjects.Add(plotObject);

					for (Int32 i = plotObjectPosition; i < plotObjects.Count; ++i)
					{
						plotObjects[i].RefreshObserver();
					}
					break;
				}
			}
		}
	}
}
