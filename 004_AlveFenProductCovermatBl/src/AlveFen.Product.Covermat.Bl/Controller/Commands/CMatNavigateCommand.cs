/*
 * Provides nine navigation commands, each mapping its Key to a view-model type through
 * NavigationType. Navigation is taken from the single CMatProjectViewModel among MvcContext's
 * observers. IsChecked and DoCanExecute compare the current page's exact type with the target. The
 * command for the page already shown is therefore checked and disabled, while the others navigate
 * to their target as a child. The back command is never checked and is enabled only while
 * navigation can go back. The cutting and bins commands report the cutting activation feature
 * instead of the base one.
 */
using System;
using System.Linq;
using AlveFen.FFrx.Mvc;
using AlveFen.Product.Covermat.Model;
using AlveFen.Product.Covermat.ViewModel;

namespace AlveFen.Product.Covermat.Controller
{
	public class CMatNavigateCommand : CMatBaseCommand
	{
		#region Command-Key
		public const string CmdNavigateToPrintPreview = "CmdNavigateToPrintPreview";
		public const string CmdNavigateToMaterials = "CmdNavigateToMaterials";
		public const string CmdNavigateToMaterialsEdit = "CmdNavigateToMaterialsEdit";
		public const string CmdNavigateToBins = "CmdNavigateToBins";
		public const string CmdNavigateToBinsEdit = "CmdNavigateToBinsEdit";
		public const string CmdNavigateToPlots = "CmdNavigateToPlots";
		public const string CmdNavigateToSegments = "CmdNavigateToSegments";
		public const string CmdNavigateToCutting = "CmdNavigateToCutting";
		public const string CmdNavigateBack = "CmdNavigateBack";
		#endregion

		public CMatNavigateCommand(string key) : base(key) { }

		/// <summary>
		/// Null is returned only for the back command. Any key not listed throws
		/// InvalidOperationException, so every registered key needs a case here.
		/// </summary>
		public Type NavigationType
		{
			get
			{
				switch (Key)
				{
					case CmdNavigateToPrintPreview: return typeof(CMatPrintViewModel);
					case CmdNavigateToMaterials: return typeof(CMatMaterialsViewModel);
					case CmdNavigateToMaterialsEdit: return typeof(CMatMaterialsViewModel.EditViewModel);
					case CmdNavigateToBins: return typeof(CMatBinsViewModel);
					case CmdNavigateToBinsEdit: return typeof(CMatBinsViewModel.EditViewModel);
					case CmdNavigateToPlots: return typeof(CMatPlotViewModel);
					case CmdNavigateToSegments: return typeof(CMatSegmentVariantsViewModel);
					case CmdNavigateToCutting: return typeof(CMatCuttingViewModel);
					case CmdNavigateBack: return null;
					default: throw new InvalidOperationException(string.Format("Unknown Command {0}!", Key));
				}
			}
		}

		public MvcViewModelNavigation Navigation
		{
			get
			{
				if (MvcContext != null)
				{
					// SingleOrDefault yields null when no project view model observes the context,
					// and throws if more than one does.
					CMatProjectViewModel projectViewModel = MvcContext.Observers.OfType<CMatProjectViewModel>().SingleOrDefault();

					if (projectViewModel != null) return projectViewModel.Navigation;
				}
				return null;
			}
		}

		public override bool IsChecked
		{
			get
			{
				switch (Key)
				{
					case CmdNavigateBack: return false;
					// The exact type is compared with GetType, so a page whose type derives from
					// the target does not count as checked.
					default: return Navigation != null && Navigation.Current.GetType() == NavigationType;
				}
			}
		}

		protected override string ActivationFeature
		{
			get
			{
				switch (Key)
				{
					case CmdNavigateToCutting:
					case CmdNavigateToBins:
						return CMatAppController.ActivationFeature_Cutting;
					default:
						return base.ActivationFeature;
				}
			}
		}
		
		public static void Register(MvcCommandSet commandSet)
		{
			commandSet.Add(new CMatNavigateCommand(CmdNavigateToPrintPreview));
			commandSet.Add(new CMatNavigateCommand(CmdNavigateToMaterials));
			commandSet.Add(new CMatNavigateCommand(CmdNavigateToMaterialsEdit));
			commandSet.Add(new CMatNavigateCommand(CmdNavigateToBins));
			commandSet.Add(new CMatNavigateCommand(CmdNavigateToBinsEdit));
			commandSet.Add(new CMatNavigateCommand(CmdNavigateToPlots));
			commandSet.Add(new CMatNavigateCommand(CmdNavigateToSegments));
			commandSet.Add(new CMatNavigateCommand(CmdNavigateToCutting));
			commandSet.Add(new CMatNavigateCommand(CmdNavigateBack));
		}

		protected override bool DoCanExecute()
		{
			switch (Key)
			{
				// Without Navigation, this falls through the break to the final return false.
				case CmdNavigateBack: if (Navigation != null) return Navigation.CanNavigateBack(); break;
				// The edit commands ignore the current page. They need only a non-empty selection
				// of the matching item type.
				case CmdNavigateToMaterialsEdit: return MvcContext != null ? !MvcContext.Selected.IsEmpty<CMatMaterial>() : false;
				case CmdNavigateToBinsEdit: return MvcContext != null ? !MvcContext.Selected.IsEmpty<CMatBin>() : false;
				// This is disabled when the target page is already current or no navigation
				// exists. For example, while the plot page is shown, CmdNavigateToPlots is off.
				default: return Navigation != null ? Navigation.Current.GetType() != NavigationType : false;
			}
			return false;
		}

		protected override void DoExecute()
		{
			switch (Key)
			{
				case CmdNavigateBack: Navigation.NavigateBack(); break;
				default: Navigation.NavigateChild(NavigationType, true); break; // the edit pages are children of the list pages
			}
		}
	}
}
