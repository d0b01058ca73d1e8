/*
 * Mirrors observed material changes into a Materials list with selection, and on creation adds an
 * Edit child and injects the selected material and a flag for it.
 */
using AlveFen.Common.Mvc;
using AlveFen.FFrx.Mvc;
using AlveFen.Product.Covermat.Model;

namespace AlveFen.Product.Covermat.ViewModel {
	public class CMatMaterialsViewModel: RichViewModel,
									     IMvcObserver<CMatMaterial> {

		#region IMvcObserver interface
		void IMvcObserver<CMatMaterial>.Update(CMatMaterial observable,
			MvcObservableStatus status, object details) {
			// The comparer subtracts positions, so positions 1 and 3 give -2, placing the lower
			// Position first.
			UpdateWithSelection("Materials", "SelectedMaterials",
				observable, status, details, (x, y) => x.Position - y.Position);
		}
		#endregion

		protected override void OnCreate() {
			base.OnCreate();
			UpdateSingle<EditViewModel>("Edit", Observable, 0, null);

			RegisterSingleSelectInjection("SelectedMaterial", "SelectedMaterials");
			RegisterValueInjection("IsSelectedMaterial",
				(p, v) => p.SelectedMaterial != null);
		}

		public class EditViewModel: RichViewModel {
		}
	}
}
