/*
 * Provides six covering commands, each instance told apart by its Key string, which selects the
 * branch taken in DoCanExecute and DoExecute. The selection properties build on each other. The
 * selected plot layer and plot object give the covering the layer holds for that object. That
 * covering, if it is a flooring, gives the selected partition belonging to it. Each property
 * re-reads MvcContext.Selected on every access, so a value can change after a call that alters the
 * selection. Creating a flooring selects it and then queues the partition-new command, which then
 * resolves the new flooring as the selected one.
 */
using System;
using System.Linq;
using AlveFen.FFrx.Common;
using AlveFen.FFrx.Common.Objects;
using AlveFen.FFrx.Mvc;
using AlveFen.Product.Covermat.Model;

namespace AlveFen.Product.Covermat.Controller
{
	public class CMatCoveringCommand : CMatBaseCommand
	{
		#region Command-Key
		public const string CmdCoveringCreateFlooring = "CmdCoveringCreateFlooring";
		public const string CmdCoveringCreateSubStructure = "CmdCoveringCreateSubStructure";
		public const string CmdCoveringDelete = "CmdCoveringDelete";
		public const string CmdFlooringPartitionNew = "CmdFlooringPartitionNew";
		public const string CmdFlooringPartitionDelete = "CmdFlooringPartitionDelete";
		public const string CmdFlooringPartitionDeleteAll = "CmdFlooringPartitionDeleteAll";
		#endregion

		/// <summary>
		/// Only the substructure creation command is hidden. This override ignores base.IsVisible,
		/// so the other five commands are always reported visible.
		/// </summary>
		public override bool IsVisible { get { return Key != CmdCoveringCreateSubStructure; } }

		public CMatCoveringCommand(string key) : base(key) { }

		#region Selection

		CMatPlotLayer SelectedPlotLayer
		{
			get { return MvcContext.Selected.SelectSingle<CMatPlotLayer>(typeof(CMatPlot)); }
		}

		CMatPlotObject SelectedPlotObject
		{
			get { return MvcContext.Selected.SelectSingle<CMatPlotObject>(typeof(CMatPlot)); }
		}

		CMatCovering SelectedCovering
		{
			// Null unless both a layer and a plot object are selected. Otherwise it is whatever
			// covering the layer maps to that object, which may itself be null.
			get { return SelectedPlotLayer != null && SelectedPlotObject != null ? SelectedPlotLayer.CoveringByPlotObject(SelectedPlotObject) : null; }
		}

		CMatFlooring SelectedFlooring { get { return SelectedCovering as CMatFlooring; } }

		CMatFlooringPartition SelectedFlooringPartition
		{
			// Only partitions whose ParentFlooring is the currently selected flooring count, so a
			// selected partition of a different flooring is ignored.
			get { return MvcContext.Selected.Select<CMatFlooringPartition>().Where(p => p.ParentFlooring == SelectedFlooring).SingleOrEverDefault(); }
		}
		#endregion

		public static void Register(MvcCommandSet commandSet)
		{
			commandSet.Add(new CMatCoveringCommand(CmdCoveringCreateFlooring));
			commandSet.Add(new CMatCoveringCommand(CmdCoveringCreateSubStructure));
			commandSet.Add(new CMatCoveringCommand(CmdCoveringDelete));
			commandSet.Add(new CMatCoveringCommand(CmdFlooringPartitionNew));
			commandSet.Add(new CMatCoveringCommand(CmdFlooringPartitionDelete));
			commandSet.Add(new CMatCoveringCommand(CmdFlooringPartitionDeleteAll));
		}

		protected override bool DoCanExecute()
		{
			if (MvcContext == null) return false;

			switch (Key)
			{
				case CmdCoveringCreateFlooring:
				// Both create commands need a selected plot object for which no covering is found
				// yet, so an object never receives a second covering through these commands.
				case CmdCoveringCreateSubStructure: return SelectedPlotObject != null ? SelectedCovering == null : false;
				case CmdCoveringDelete: return SelectedCovering != null;
				case CmdFlooringPartitionNew: return SelectedFlooring != null;
				case CmdFlooringPartitionDelete: return SelectedFlooringPartition != null;
				// Delete-all needs a selected flooring that also reports HavePartitions; a bare
				// flooring is not enough.
				case CmdFlooringPartitionDeleteAll: return SelectedFlooring != null ? SelectedFlooring.HavePartitions : false;
				default: return false;
			}
		}

		protected override void DoExecute()
		{
			switch (Key)
			{
				case CmdCoveringCreateFlooring:
					// The initializer attaches the new flooring to the selected plot object before
					// it is selected. The selection then switches to the flooring.
					MvcContext.Select(MetaSession.InsertReferenceInstance<CMatFlooring>(SelectedPlotLayer, (c) => { c.AttachedObject = SelectedPlotObject; }));
					// This is queued on the UI dispatcher rather than run inline, so it runs after
					// the new flooring has been selected. SelectedFlooring inside the partition
					// command then resolves to that flooring.
					DispatchUI(() => CommandSet[Category][CmdFlooringPartitionNew].Execute(true));
					break;
				case CmdCoveringCreateSubStructure: MvcContext.Select(MetaSession.InsertReferenceInstance<CMatSubStructure>(SelectedPlotLayer, (c) => { c.AttachedObject = SelectedPlotObject; })); break;
				case CmdCoveringDelete: SelectedCovering.Delete(); break;
				case CmdFlooringPartitionNew:
					// This holds the existing single partition, or a default from
					// SingleOrEverDefault, and is used only in the else branch.
					CMatFlooringPartition flooringPartition = SelectedFlooring.Partitions.SingleOrEverDefault();

					// A new partition is inserted when the flooring reports HavePartitions or has
					// none at all. Otherwise the existing partition only has its parameters reset.
					// The initializer links the project's default material when one is set.
					if (SelectedFlooring.HavePartitions || SelectedFlooring.Partitions.Count() == 0)
					{
						flooringPartition = MetaSession.InsertReferenceInstance<CMatFlooringPartition>(SelectedFlooring, (p) =>
						{
							CMatMaterial material = SelectedFlooring.ParentProject.DefaultMaterial;
							if (material != null)
							{
								MetaSession.AddReferenceInstance(p, material);
							}
						});

						// Defaults are applied only from the second partition on. For example, an
						// empty flooring gets its first partition here with a count of 1, so
						// SetDefaultParams is skipped.
						if (SelectedFlooring.Partitions.Count() > 1)
						{
							flooringPartition.SetDefaultParams();
						}
					}
					else
					{
						if (flooringPartition != null) flooringPartition.SetDefaultParams();
					}
					if (flooringPartition != null) MvcContext.Select(flooringPartition, true);
					break;
				case CmdFlooringPartitionDelete:
					// When this is the only partition, it is cleared instead of deleted, so the
					// flooring keeps one partition.
					if (SelectedFlooringPartition.GetSiblingItemsCount(true) == 1)
					{
						SelectedFlooringPartition.ClearParams();
						break;
					}
					else
					{
						// The partition is held in a local because the property re-reads the
						// selection, and the sibling lookup after Delete needs the same object.
						CMatFlooringPartition toDelete = SelectedFlooringPartition;

						toDelete.Delete();
						// The first remaining sibling, if any, becomes the new selection.
						object selectMe = toDelete.GetSiblingItems(true).FirstOrDefault();

						if (selectMe != null) MvcContext.Select(selectMe, true);
						break;
					}
				case CmdFlooringPartitionDeleteAll:
					SelectedFlooring.DeletePartitions();
					break;
			}
		}
	}
}
