/*
 * Provides four material commands keyed by literal strings. They create a material under the
 * project, delete every selected material, or move the single selected material one place within
 * its sibling list.
 */
using System.Linq;
using AlveFen.FFrx.Common;
using AlveFen.FFrx.Mvc;
using AlveFen.Product.Covermat.Model;

namespace AlveFen.Product.Covermat.Controller
{
	public class CMatMaterialCommand : CMatBaseCommand
	{
		public CMatMaterialCommand(string key) : base(key) { }

		public static void Register(MvcCommandSet commandSet)
		{
			commandSet.Add(new CMatMaterialCommand("CmdNew"));
			commandSet.Add(new CMatMaterialCommand("CmdDelete"));
			commandSet.Add(new CMatMaterialCommand("CmdMoveUp"));
			commandSet.Add(new CMatMaterialCommand("CmdMoveDown"));
		}

		protected override bool DoCanExecute()
		{
			// Every command is disabled without a ProjectContext, including CmdNew, which
			// otherwise always applies.
			if (ProjectContext == null) return false;

			switch (Key)
			{
				case "CmdNew": return true;
				case "CmdDelete": return !MvcContext.Selected.IsEmpty<CMatMaterial>();
				case "CmdMoveUp":
				{
					CMatMaterial material = MvcContext.Selected.SelectSingle<CMatMaterial>();
					// Move up needs an index above 0 and move down an index below the last one.
					// For example, with 3 siblings, index 2 gives 2 < 2, which is false.
					if (material != null) return material.GetSiblingItemIndex(true) > 0;
					break;
				}
				case "CmdMoveDown":
				{
					CMatMaterial material = MvcContext.Selected.SelectSingle<CMatMaterial>();
					if (material != null) return material.GetSiblingItemIndex(true) < material.GetSiblingItemsCount(true) - 1;
					break;
				}
				default: return false;
			}
			return false;
		}

		protected override void DoExecute()
		{
			switch (Key)
			{
				case "CmdNew":
					MvcContext.Select(ProjectContext.MetaSession.InsertReferenceInstance<CMatMaterial>(ProjectContext.Project), true);
					break;
				case "CmdDelete":
					// The selection is copied with ToList first, so the loop does not enumerate
					// the selection while deletions run.
					foreach (CMatMaterial toDelete in MvcContext.Selected.Select<CMatMaterial>().ToList()) toDelete.Delete();
					break;
				case "CmdMoveUp": MvcContext.Selected.SelectSingle<CMatMaterial>().MoveInSiblingItemList(-1); break;
				case "CmdMoveDown": MvcContext.Selected.SelectSingle<CMatMaterial>().MoveInSiblingItemList(1); break;
			}
		}
	}
}
