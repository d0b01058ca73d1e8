/*
 * Defines the document-level commands (new, new tab, open, close, close all, save, save as, save
 * all, print) as one class that branches on its key string. Register adds one instance per key to
 * a command set. DoCanExecute decides whether a command is available and DoExecute runs it, both
 * switching on the same key strings, so a new key must be added in all three places to be usable.
 * Most cases act on the current ProjectContext. Close-all and save-all go through static
 * CMatProjectContext members, and print forwards to the print-preview command in the Navigate set.
 */
using System;
using System.Linq;

using AlveFen.FFrx.Mvc;

namespace AlveFen.Product.Covermat.Controller
{
	public class CMatProjectCommand : CMatBaseCommand
	{
		public CMatProjectCommand(string key)
			: base(key)
		{
		}

		/// <summary>
		/// Only the three save keys report that a licence is required; every other key, print
		/// included, returns false.
		/// </summary>
		protected override bool LicenceRequired
		{
			get
			{
				switch (Key)
				{
					case "CmdDocumentSave":
					case "CmdDocumentSaveAs":
					case "CmdDocumentSaveAll":
						return true;
					default:
						return false;
				}
			}
		}

		public static void Register(MvcCommandSet commandSet)
		{
			commandSet.Add(new CMatProjectCommand("CmdDocumentNew")); //$NON-NLS-1$
			commandSet.Add(new CMatProjectCommand("CmdDocumentNewTab")); //$NON-NLS-1$
			commandSet.Add(new CMatProjectCommand("CmdDocumentOpen")); //$NON-NLS-1$
			commandSet.Add(new CMatProjectCommand("CmdDocumentClose")); //$NON-NLS-1$
			commandSet.Add(new CMatProjectCommand("CmdDocumentCloseAll")); //$NON-NLS-1$
			commandSet.Add(new CMatProjectCommand("CmdDocumentSave")); //$NON-NLS-1$
			commandSet.Add(new CMatProjectCommand("CmdDocumentSaveAs")); //$NON-NLS-1$
			commandSet.Add(new CMatProjectCommand("CmdDocumentSaveAll")); //$NON-NLS-1$
			commandSet.Add(new CMatProjectCommand("CmdDocumentPrint")); //$NON-NLS-1$
		}

		protected override bool DoCanExecute()
		{
			// Any key other than new, new tab and open is unavailable without a current project
			// context. This guard lets the cases below dereference ProjectContext, and it also
			// applies to close-all and save-all even though they use only the static list.
			if ((Key != "CmdDocumentNew") && (Key != "CmdDocumentNewTab") //$NON-NLS-1$ //$NON-NLS-2$
				&& (Key != "CmdDocumentOpen") && (ProjectContext == null)) //$NON-NLS-1$
			{
				return false;
			}

			switch (Key)
			{
				case "CmdDocumentNew": //$NON-NLS-1$
				case "CmdDocumentNewTab": //$NON-NLS-1$
					return true;

				case "CmdDocumentOpen": //$NON-NLS-1$
					return true;

				case "CmdDocumentClose": //$NON-NLS-1$
					return ProjectContext.IsActive;

				case "CmdDocumentCloseAll": //$NON-NLS-1$
					// Close-all needs more than one open context, so with a single open project it
					// is disabled.
					return (CMatProjectContext.ProjectContexts.Count() > 1);

				case "CmdDocumentSave": //$NON-NLS-1$
					return ProjectContext.HaveChanges;

				case "CmdDocumentSaveAs": //$NON-NLS-1$
					return ProjectContext.IsActive;

				case "CmdDocumentSaveAll": //$NON-NLS-1$
					// Save-all is enabled only if some context has unsaved changes and already has
					// a file path; a project that was never saved does not count.
					return CMatProjectContext.ProjectContexts.Any(ct => ct.HaveChanges && (!string.IsNullOrEmpty(ct.FilePath)));

				case "CmdDocumentPrint": //$NON-NLS-1$
					{
						MvcCommand cmd;
						// Print is available only when the Navigate set holds the print-preview
						// command and that command can execute.
						return (CommandSet != null)
							&& CommandSet.TryFindCommand("Navigate", "CmdNavigateToPrintPreview", out cmd) //$NON-NLS-1$ //$NON-NLS-2$
							&& cmd.CanExecute();
					}

				default:
					return false;
			}
		}

		protected override void DoExecute()
		{
			switch (Key)
			{
				case "CmdDocumentNew": //$NON-NLS-1$
				case "CmdDocumentNewTab": //$NON-NLS-1$
					new CMatProjectContext().New();
					break;

				case "CmdDocumentOpen": //$NON-NLS-1$
					new CMatProjectContext().OpenFromFile();
					break;

				case "CmdDocumentClose": //$NON-NLS-1$
					ProjectContext.Close();
					break;

				case "CmdDocumentCloseAll": //$NON-NLS-1$
					CMatProjectContext.CloseAll();
					break;

				case "CmdDocumentSave": //$NON-NLS-1$
					ProjectContext.Save(true);
					break;

				case "CmdDocumentSaveAs": //$NON-NLS-1$
					ProjectContext.SaveToFile(false);
					break;

				case "CmdDocumentSaveAll": //$NON-NLS-1$
					CMatProjectContext.SaveAll();
					break;

				case "CmdDocumentPrint": //$NON-NLS-1$
					CommandSet["Navigate"]["CmdNavigateToPrintPreview"].Execute(true); //$NON-NLS-1$ //$NON-NLS-2$
					break;
			}
		}
	}
}
