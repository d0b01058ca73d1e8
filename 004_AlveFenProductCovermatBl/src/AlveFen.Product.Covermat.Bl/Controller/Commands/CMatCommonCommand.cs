/*
 * Provides page close, undo, redo, apply, help and exit, shared across views. Help and exit are
 * always executable, page close needs a view model target, and the rest need a project context.
 * Undo and redo go through the project context's undo manager and then refresh the whole UI.
 */
using System.Linq;

using AlveFen.Common;
using AlveFen.FFrx;
using AlveFen.FFrx.Mvc;

using AlveFen.Product.Covermat.ViewModel;
using AlveFen.Product.Covermat.Common;


namespace AlveFen.Product.Covermat.Controller
{
  public class CMatCommonCommand :
    CMatBaseCommand
  {
    public const string CmdPageClose = "CmdPageClose";

    public CMatCommonCommand(string key) :
      base(key)
    {
    }

    public MvcViewModel Page
    {
      get
      {
        return this.TargetObject as MvcViewModel;
      }
    }

    public override UndoManager UndoManager
    {
      get
      {
        // Null for every key this class registers, so none of these commands supplies an undo
        // manager; any other key falls back to the base.
        switch (this.Key)
        {
          case CmdPageClose:
          case Cmd.Undo:
          case Cmd.Redo:
          case Cmd.Apply:
          case Cmd.Help:
          case Cmd.Exit:
            return null;

          default:
            return base.UndoManager;
        }
      }
    }

    public MvcViewModelNavigation Navigation
    {
      get
      {
        if (this.MvcContext != null)
        {
          // The navigation of the context's single project view model; null without a context or
          // without such a view model, and SingleOrDefault throws if there are several.
          var projectViewModel = this.MvcContext.Observers.OfType<CMatProjectViewModel>().SingleOrDefault();
          if (projectViewModel != null)
            return projectViewModel.Navigation;
        }

        return null;
      }
    }

    public override bool IsVisible
    {
      get
      {
        // Hidden while the target is the welcome page.
        if (this.TargetObject is CMatWelcomeViewModel)
          return false;

        return true;
      }
    }

    public static void Register(MvcCommandSet commandSet)
    {
      commandSet.Add(new CMatCommonCommand(CmdPageClose));

      commandSet.Add(new CMatCommonCommand(Cmd.Undo));
      commandSet.Add(new CMatCommonCommand(Cmd.Redo));
      commandSet.Add(new CMatCommonCommand(Cmd.Apply));

      commandSet.Add(new CMatCommonCommand(Cmd.Help));
      commandSet.Add(new CMatCommonCommand(Cmd.Exit));
    }

    protected override bool DoCanExecute()
    {
      // immer verfügbar
      switch (this.Key)
      {
        case Cmd.Help:
        case Cmd.Exit:
          return true;
      }

      switch (this.Key)
      {
        case CmdPageClose:
          // Page close depends only on having a view model target, not on any project.
          return this.TargetObject is MvcViewModel;
      }

      // Undo, redo and apply need a project context; undo and redo also need history in its undo
      // manager.
      if (this.ProjectContext == null)
        return false;

      switch (this.Key)
      {
        case Cmd.Undo:
          return this.ProjectContext.UndoManager.HaveUndo();

        case Cmd.Redo:
          return this.ProjectContext.UndoManager.HaveRedo();

        case Cmd.Apply:
          return true;

        default:
          return false;
      }
    }

    protected override void DoExecute()
    {
      switch (this.Key)
      {
        case CmdPageClose:
          CMatMainViewModel.GetInstance().ClosePage(this.TargetObject as MvcViewModel);
          break;

        case Cmd.Undo:
          this.ProjectContext.UndoManager.ExecuteUndo();
          // Refreshes every view after undo and redo so they show the restored state.
          CMatAppController.GetInstance().UIMediator.RefreshAll();
          break;

        case Cmd.Redo:
          this.ProjectContext.UndoManager.ExecuteRedo();
          CMatAppController.GetInstance().UIMediator.RefreshAll();
          break;

        case Cmd.Help:
          this.UIMediator.ShowHelp();
          break;

        case Cmd.Exit:
          this.UIMediator.ApplicationExit();
          break;

        case Cmd.Apply:
          break;
      }
    }
  }
}
