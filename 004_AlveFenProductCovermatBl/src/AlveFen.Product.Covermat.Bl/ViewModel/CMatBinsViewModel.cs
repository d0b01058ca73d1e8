/*
 * Serves a list of bins to a view: on creation it registers named values and selection wiring, and
 * as a CMatBin observer it hands each change to Bins and SelectedBins.
 */
using AlveFen.Common.Mvc;
using AlveFen.FFrx.Mvc;
using AlveFen.Product.Covermat.Model;

namespace AlveFen.Product.Covermat.ViewModel {
	public class CMatBinsViewModel : RichViewModel, IMvcObserver<CMatBin> {
		protected override void OnCreate() {
			base.OnCreate();
			UpdateSingle<EditViewModel>("Edit", Observable);
			// Materials are read from a CMatProjectViewModel parent's Materials.Materials, so this
			// view model relies on sitting under one.
			RegisterValueInjection("Materials", (p, v) => GetSomeParent<CMatProjectViewModel>().AsDynamic.Materials.Materials);
			RegisterValueInjection("Bins.Materials", (p, v) => AsDynamic.Materials);
			RegisterReferenceInjection("Bins.Material", "Materials", true);
			RegisterSingleSelectInjection("SelectedBin", "SelectedBins");
			RegisterValueInjection("IsSelectedBin", (p, v) => p.SelectedBin != null);

		}
		/// <summary>
		/// The comparer subtracts positions: bins at 3 and 5 give -2, so the bin at 3 ranks first.
		/// </summary>
		void IMvcObserver<CMatBin>.Update(CMatBin observable, MvcObservableStatus status, object details) =>
			UpdateWithSelection("Bins", "SelectedBins", observable, status, details, (x, y) => x.Position - y.Position);

		public class EditViewModel : RichViewModel {
		}
	}
}
