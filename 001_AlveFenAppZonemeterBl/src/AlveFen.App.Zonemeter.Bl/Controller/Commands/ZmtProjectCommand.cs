/*
 * Defines the document-level commands (new, open, close, close all, save, save as, save all and
 * print) as one command class that switches on its key. Register adds one instance per key to a
 * command set. DoCanExecute decides whether a command is available from the current project
 * context or from all open contexts. DoExecute forwards to ZmtProjectContext or, for print, to the
 * print-preview navigate command in the same command set.
 */
using System;
using System.Linq;

using AlveFen.FFrx.Common.Objects;
using AlveFen.FFrx.Mvc;

using AlveFen.Common;
using AlveFen.Common.Mvc;
using AlveFen.App.Zonemeter.ViewModel;
using AlveFen.App.Zonemeter.Model;

namespace AlveFen.App.Zonemeter.Controller
{
	public class ZmtProjectCommand : ZmtBaseCommand
	{
		public ZmtProjectCommand(string key)
			: base(key)
		{
		}

		/// <summary>
		/// Each key becomes its own instance, so these strings must match the cases in
		/// LicenceRequired, DoCanExecute and DoExecute; a key absent from DoCanExecute is never
		/// enabled.
		/// </summary>
		public static void Register(MvcCommandSet commandSet)
		{
			commandSet.Add(new ZmtProjectCommand("CmdDocumentNew"));
			commandSet.Add(new ZmtProjectCommand("CmdDocumentOpen"));
			commandSet.Add(new ZmtProjectCommand("CmdDocumentClose"));
			commandSet.Add(new ZmtProjectCommand("CmdDocumentCloseAll"));
			commandSet.Add(new ZmtProjectCommand("CmdDocumentSave"));
			commandSet.Add(new ZmtProjectCommand("CmdDocumentSaveAs"));
			commandSet.Add(new ZmtProjectCommand("CmdDocumentSaveAll"));
			commandSet.Add(new ZmtProjectCommand("CmdDocumentPrint"));
		}

		/// <summary>
		/// Only the three save keys need a licence; creating, opening, closing and printing do not.
		/// </summary>
		protected override bool LicenceRequired
		{
			get
			{
				switch (this.Key)
				{
					case "CmdDocumentSave":
					case "CmdDocumentSaveAs":
					case "CmdDocumentSaveAll":
						return true;
				}
				return false;
			}
		}

		protected override bool DoCanExecute()
		{
			// New and Open work without a current project, but every other key needs one, so this
			// guard keeps the switch below from dereferencing a null ProjectContext.
			if (this.Key != "CmdDocumentNew" && this.Key != "CmdDocumentOpen" && this.ProjectContext == null)
			{
				return false;
			}

			switch (this.Key)
			{
				case "CmdDocumentNew":
					return true;
				case "CmdDocumentOpen":
					return true;
				case "CmdDocumentClose":
					return this.ProjectContext.IsActive;
				case "CmdDocumentCloseAll":
					// Enabled only when more than one project context is open; with one open
					// project the count is 1 and the command stays disabled.
					return ZmtProjectContext.ProjectContexts.Count() > 1;
				case "CmdDocumentSave":
					return ProjectContext.HaveChanges;
				case "CmdDocumentSaveAs":
					return this.ProjectContext.IsActive;
				case "CmdDocumentSaveAll":
					// Enabled when at least one context has unsaved changes and a file path; a
					// changed project that was never saved to a file does not count.
					return ZmtProjectContext.ProjectContexts.Where(ct => ct.HaveChanges && !String.IsNullOrEmpty(ct.FilePath)).Count() > 0;
				case "CmdDocumentPrint":
					MvcCommand navigateToPrintCmd;
					// Print availability mirrors the print-preview navigate command; with no
					// command set or no such command, the break falls through to false.
					if (this.CommandSet != null && this.CommandSet.TryFindCommand("Navigate", ZmtNavigateCommand.CmdNavigateToPrintPreview, out navigateToPrintCmd))
					{
						return navigateToPrintCmd.CanExecute();
					}
					break;
			}

			return false;
		}

		protected override void DoExecute()
		{
			switch (this.Key)
			{
				case "CmdDocumentNew":
					// New and Open each start from a fresh context rather than reusing the current
					// one.
					new ZmtProjectContext().New();
					break;
				case "CmdDocumentOpen":
					new ZmtProjectContext().OpenFromFile();
					break;
				case "CmdDocumentClose":
					this.ProjectContext.Close();
					break;
				case "CmdDocumentCloseAll":
					ZmtProjectContext.CloseAll();
					break;
				case "CmdDocumentSave":
					this.ProjectContext.Save(true);
					break;
				case "CmdDocumentSaveAs":
					this.ProjectContext.SaveToFile(false);
					break;
				case "CmdDocumentSaveAll":
					ZmtProjectContext.SaveAll();
					break;
				case "CmdDocumentPrint":
					this.CommandSet["Navigate"][ZmtNavigateCommand.CmdNavigateToPrintPreview].Execute();
					break;
			}
		}
	}
}
