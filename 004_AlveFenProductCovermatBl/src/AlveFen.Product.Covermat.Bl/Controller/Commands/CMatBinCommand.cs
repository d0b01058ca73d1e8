/*
 * Implements New, Delete, MoveUp and MoveDown for bins of the current project. Every command needs
 * a project context. A new bin is inserted into the project and selected.
 */
using System.Linq;

using AlveFen.FFrx.Mvc;

using AlveFen.Product.Covermat.Common;
using AlveFen.Product.Covermat.Model;


namespace AlveFen.Product.Covermat.Controller
{
  public class CMatBinCommand :
    CMatBaseCommand
  {
    public CMatBinCommand(string key) :
      base(key)
    {
    }

    public static void Register(MvcCommandSet commandSet)
    {
      commandSet.Add(new CMatBinCommand(Cmd.New));
      commandSet.Add(new CMatBinCommand(Cmd.Delete));

      commandSet.Add(new CMatBinCommand(Cmd.MoveUp));
      commandSet.Add(new CMatBinCommand(Cmd.MoveDown));
    }

    protected override bool DoCanExecute()
    {
      if (this.ProjectContext == null)
        return false;

      switch (this.Key)
      {
        case Cmd.New:
          return true;

        case Cmd.Delete:
          // Enabled as soon as any bin is selected; all selected bins are deleted.
          return !this.MvcContext.Selected.IsEmpty<CMatBin>();

        case Cmd.MoveUp:
          {
            // Enabled only if SelectSingle yields a bin that is not already first among its
            // siblings; a bin at index 0 is disabled.
            var bin = this.MvcContext.Selected.SelectSingle<CMatBin>();
            if (bin != null)
              return bin.GetSiblingItemIndex() > 0;
          }
          break;

        case Cmd.MoveDown:
          {
            var bin = this.MvcContext.Selected.SelectSingle<CMatBin>();
            // With three siblings, the bin at index 2 is disabled, since 2 < 3 - 1 fails.
            if (bin != null)
              return bin.GetSiblingItemIndex() < bin.GetSiblingItemsCount() - 1;
          }
          break;
      }

      return false;
    }

    protected override void DoExecute()
    {
      switch (this.Key)
      {
        case Cmd.New:
          {
            var bin = this.ProjectContext.MetaSession.InsertReferenceInstance<CMatBin>(this.ProjectContext.Project);
            this.MvcContext.Select(bin);
          }
          break;

        case Cmd.Delete:
          // Copied to a list first, because deleting bins changes the selection being enumerated.
          foreach (var bin in this.MvcContext.Selected.Select<CMatBin>().ToList())
            bin.Delete();
          break;

        case Cmd.MoveUp:
          // Relies on DoCanExecute having confirmed there is a bin to move.
          this.MvcContext.Selected.SelectSingle<CMatBin>().MoveInSiblingItemList(-1);
          break;

        case Cmd.MoveDown:
          this.MvcContext.Selected.SelectSingle<CMatBin>().MoveInSiblingItemList(+1);
          break;
      }
    }
  }
}
