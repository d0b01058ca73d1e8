/*
 * Provides commands that add a layer to the selected plot or delete the selected layer. Delete is
 * shown only while it can execute, and both commands end by selecting a layer.
 */
using System;
using System.Linq;
using AlveFen.FFrx.Common;
using AlveFen.FFrx.Common.Objects;
using AlveFen.FFrx.Mvc;
using AlveFen.Product.Covermat.Model;

namespace AlveFen.Product.Covermat.Controller
{
	public class CMatPlotLayerCommand : CMatBaseCommand
	{
		#region Command-Key
		public const string CmdPlotLayerNew = "CmdPlotLayerNew";
		public const string CmdPlotLayerDelete = "CmdPlotLayerDelete";
		#endregion

		public CMatPlotLayerCommand(string key) : base(key) { }

		public override bool IsVisible {get {
			switch (Key)
			{
				// Delete is visible only when CanExecute is true, so it disappears once a single
				// active layer remains.
				case CmdPlotLayerDelete: return CanExecute();
				default: return base.IsVisible;
			}
		} }

		public static void Register(MvcCommandSet commandSet)
		{
			commandSet.Add(new CMatPlotLayerCommand(CmdPlotLayerNew));
			commandSet.Add(new CMatPlotLayerCommand(CmdPlotLayerDelete));
		}

		protected override bool DoCanExecute()
		{
			if (MvcContext == null) return false;

			switch (Key)
			{
				case CmdPlotLayerNew: return MvcContext.Selected.SelectSingle<CMatPlot>() != null;
				case CmdPlotLayerDelete:
				{
					CMatPlotLayer layer = MvcContext.Selected.SelectSingle<CMatPlotLayer>(typeof(CMatPlot));
					// More than one active layer is required, so the last active layer of a plot
					// cannot be deleted.
					if (layer != null) return layer.ParentPlot.Layers.Count(l => l.IsActive) > 1;
					break;
				}
				default: return false;
			}
			return false;
		}

		protected override void DoExecute()
		{
			CMatPlotLayer layer;

			switch (Key)
			{
				case CmdPlotLayerNew:
					CMatPlot plot = MvcContext.Selected.SelectSingle<CMatPlot>();
					MvcContext.Select(MvcContext.MetaSession.InsertReferenceInstance<CMatPlotLayer>(plot), true);
					break;
				case CmdPlotLayerDelete:
					layer = MvcContext.Selected.SelectSingle<CMatPlotLayer>(typeof(CMatPlot));
					layer.Delete();

					// After deletion, the first remaining sibling layer, if any, is selected.
					object selectMe = layer.GetSiblingItems(true).FirstOrDefault();
					if (selectMe != null) MvcContext.Select(selectMe, true);
					break;
				default: return;
			}
		}
	}
}
