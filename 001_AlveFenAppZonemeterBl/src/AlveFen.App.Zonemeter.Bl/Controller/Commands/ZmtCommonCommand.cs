/*
 * Handles the application-wide commands: closing a page, undo, redo, apply, help and exit. Help
 * and exit are always enabled. Page close needs a view model as its target. Undo, redo and apply
 * need a project context. Undo and redo act on the project context's undo manager and then refresh
 * all UI through the app controller. None of the registered keys exposes an undo manager of its
 * own.
 */
using System.Linq;

using AlveFen.FFrx.Mvc;

using AlveFen.App.Zonemeter.ViewModel;

namespace AlveFen.App.Zonemeter.Controller
{
	public class ZmtCommonCommand : ZmtBaseCommand
	{
		public const string CmdPageClose = "CmdPageClose";

		public ZmtCommonCommand(string key)
			: base(key)
		{
		}

		public MvcViewModel Page
		{
			get
			{
				return this.TargetObject as MvcViewModel;
			}
		}

		/// <summary>
		/// The keys listed here report no undo manager; any other key falls back to the base one.
		/// </summary>
		public override UndoManager UndoManager
		{
			get
			{
				switch (this.Key)
				{
					case CmdPageClose:
					case "CmdUndo":
					case "CmdRedo":
					case "CmdApply":
					case "CmdHelp":
					case "CmdExit":
						return null;
				}
				return base.UndoManager;
			}
		}

		public MvcViewModelNavigation Navigation
		{
			get
			{
				if (this.MvcContext != null)
				{
					// SingleOrDefault throws if more than one ZmtProjectViewModel observes the
					// context, and gives null when there is none.
					var vm = this.MvcContext.Observers.OfType<ZmtProjectViewModel>().SingleOrDefault();

					if (vm != null)
					{
						return vm.Navigation;
					}
				}
				return null;
			}
		}

		public static void Register(MvcCommandSet commandSet)
		{
			commandSet.Add(new ZmtCommonCommand(ZmtCommonCommand.CmdPageClose));
			commandSet.Add(new ZmtCommonCommand("CmdUndo"));
			commandSet.Add(new ZmtCommonCommand("CmdRedo"));
			commandSet.Add(new ZmtCommonCommand("CmdApply"));
			commandSet.Add(new ZmtCommonCommand("CmdHelp"));
			commandSet.Add(new ZmtCommonCommand("CmdExit"));
		}

		protected override bool DoCanExecute()
		{
			switch (this.Key)
			{
				case "CmdHelp":
				case "CmdExit":
					return true;
			}
			// Page close is checked before the project context, so a page can close even when no
			// project is open.
			if (this.Key == CmdPageClose)
			{
				return (this.TargetObject as MvcViewModel != null);
			}

			// Undo, redo and apply all need a project context; any other unlisted key ends up
			// disabled.
			if (this.ProjectContext == null)
			{
				return false;
			}
			switch (this.Key)
			{
				case "CmdUndo":
					return this.ProjectContext.UndoManager.HaveUndo();
				case "CmdRedo":
					return this.ProjectContext.UndoManager.HaveRedo();
				case "CmdApply":
					return true;
			}
			return false;
		}

		protected override void DoExecute()
		{
			switch (this.Key)
			{
				case CmdPageClose:
					// The target view model is handed to the main view model's ClosePage through
					// DispatchUI.
					DispatchUI(() => ZmtMainViewModel.GetInstance().ClosePage(this.TargetObject as MvcViewModel));
					break;
				case "CmdUndo":
					this.ProjectContext.UndoManager.ExecuteUndo();
					// After the undo manager changes the model, every view is refreshed so it
					// shows the restored state.
					ZmtAppController.GetInstance().UIMediator.RefreshAll();
					break;
				case "CmdRedo":
					this.ProjectContext.UndoManager.ExecuteRedo();
					ZmtAppController.GetInstance().UIMediator.RefreshAll();
					break;
				case "CmdHelp":
					this.UIMediator.ShowHelp();
					break;
				case "CmdExit":
					this.UIMediator.ApplicationExit();
					break;
				case "CmdApply":
					break;
			}
		}
	}
}
