/*
 * Adds and deletes the layers of a plot. A new layer needs a single selected plot; it is appended
 * with index -1 and then selected. Delete needs a selected layer under a plot, and only while that
 * plot keeps more than one active layer, so the last active layer can't be removed. The delete
 * command is visible only while it can execute.
 */
using System;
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
	public class ZmtPlotLayerCommand : ZmtBaseCommand
	{
		public const string CmdPlotLayerNew = "CmdPlotLayerNew";
		public const string CmdPlotLayerDelete = "CmdPlotLayerDelete";

		public ZmtPlotLayerCommand(string key)
			: base(key)
		{
		}
		public override bool IsVisible
		{
			get
			{
				switch (this.Key)
				{
					case CmdPlotLayerDelete:
						{
							// Tying visibility to CanExecute hides the delete entry whenever no
							// layer is selected or only one active layer remains.
							return this.CanExecute();
						}
				}
				return base.IsVisible;
			}
		}

		public static void Register(MvcCommandSet commandSet)
		{
			commandSet.Add(new ZmtPlotLayerCommand(ZmtPlotLayerCommand.CmdPlotLayerNew));
			commandSet.Add(new ZmtPlotLayerCommand(ZmtPlotLayerCommand.CmdPlotLayerDelete));
		}

		protected override bool DoCanExecute()
		{
			if (this.MvcContext == null)
			{
				return false;
			}

			switch (this.Key)
			{
				case CmdPlotLayerNew:
					{
						var plot = this.MvcContext.Selected.SelectSingle<ZmtPlot>();

						return (plot != null);
					}
				case CmdPlotLayerDelete:
					{
						var layer = this.MvcContext.Selected.SelectSingle<ZmtPlotLayer>(typeof(ZmtPlot));

						if (layer != null)
						{
							// Example: with two active layers, 2 > 1 allows deletion; with one, it
							// is refused.
							return layer.ParentPlot.Layers.Count(l => l.IsActive) > 1;
						}
						break;
					}
			}

			return false;
		}

		protected override void DoExecute()
		{
			switch (this.Key)
			{
				case CmdPlotLayerNew:
					var plot = this.MvcContext.Selected.SelectSingle<ZmtPlot>();
					var layer = this.MvcContext.MetaSession.InsertReferenceInstance<ZmtPlotLayer>(plot, null, -1, "", MetaUsage.All);

					this.MvcContext.Select(layer, true);
					break;
				case CmdPlotLayerDelete:
					var delLayer = this.MvcContext.Selected.SelectSingle<ZmtPlotLayer>(typeof(ZmtPlot));

					delLayer.Delete();
					// After the delete, the selection moves to the first item GetSiblingItems
					// returns; with none, the selection is left as it was.
					var obj = delLayer.GetSiblingItems(true).FirstOrDefault();
					if (obj != null)
					{
						this.MvcContext.Select(obj, true);
					}
					break;
			}
		}
	}
}
