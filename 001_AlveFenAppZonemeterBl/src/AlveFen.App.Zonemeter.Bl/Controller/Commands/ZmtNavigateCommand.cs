/*
 * Switches the project view between the print preview and plots pages, or goes back.
 * NavigationType maps each key to a view model type. Navigation comes from the single project view
 * model observing the MVC context. A navigate command is enabled when the current page's type
 * differs from its target and checked when they match. Back is never checked and is enabled only
 * when navigation allows going back.
 */
using System;
using System.Linq;

using AlveFen.FFrx.Common;
using AlveFen.FFrx.Mvc;

using AlveFen.Common;
using AlveFen.Common.Mvc;

using AlveFen.App.Zonemeter.ViewModel;
using AlveFen.App.Zonemeter.Model;

namespace AlveFen.App.Zonemeter.Controller
{
	public class ZmtNavigateCommand : ZmtBaseCommand
	{
		public const string CmdNavigateToPrintPreview = "CmdNavigateToPrintPreview";
		public const string CmdNavigateToPlots = "CmdNavigateToPlots";

		public const string CmdNavigateBack = "CmdNavigateBack";

		public ZmtNavigateCommand(string key)
			: base(key)
		{
		}

		public Type NavigationType
		{
			get
			{
				switch (this.Key)
				{
					case CmdNavigateToPrintPreview:
						return typeof(ZmtPrintViewModel);
					case CmdNavigateToPlots:
						return typeof(ZmtPlotViewModel);
					case CmdNavigateBack:
						return null;
				}
				// An unknown key throws here, and so does any IsChecked or DoCanExecute call that
				// reaches this property.
				throw new InvalidOperationException(String.Format("Unknown Command {0}!", this.Key));
			}
		}

		public MvcViewModelNavigation Navigation
		{
			get
			{
				if (this.MvcContext != null)
				{
					var vm = this.MvcContext.Observers.OfType<ZmtProjectViewModel>().SingleOrDefault();

					if (vm != null)
					{
						return vm.Navigation;
					}
				}
				return null;
			}
		}

		public override bool IsChecked
		{
			get
			{
				switch (this.Key)
				{
					case CmdNavigateBack:
						return false;
				}

				// Example: while the plots page is current, CmdNavigateToPlots is checked and
				// disabled, and CmdNavigateToPrintPreview is enabled.
				return (this.Navigation != null && this.Navigation.Current.GetType() == this.NavigationType);
			}
		}

		public static void Register(MvcCommandSet commandSet)
		{
			commandSet.Add(new ZmtNavigateCommand(ZmtNavigateCommand.CmdNavigateToPrintPreview));
			commandSet.Add(new ZmtNavigateCommand(ZmtNavigateCommand.CmdNavigateToPlots));
			commandSet.Add(new ZmtNavigateCommand(ZmtNavigateCommand.CmdNavigateBack));
		}

		protected override bool DoCanExecute()
		{
			switch (this.Key)
			{
				case CmdNavigateBack:
					return this.Navigation != null && this.Navigation.CanNavigateBack();
			}

			return this.Navigation != null && this.Navigation.Current.GetType() != this.NavigationType;
		}

		protected override void DoExecute()
		{
			switch (this.Key)
			{
				case CmdNavigateBack:
					this.Navigation.NavigateBack();
					break;
				default:
					// Every key other than back navigates to the type from NavigationType.
					this.Navigation.NavigateChild(this.NavigationType, false);
					break;
			}
		}
	}
}
