using System;
using AlveFen.Common.Mvc;
using AlveFen.FFrx.Mvc;
using AlveFen.Product.Covermat.Model;

namespace AlveFen.Product.Covermat.ViewModel {
	public class CMatPlotLayerViewModel: RichViewModel,
										 IMvcObserver<CMatPlotLayer>,
										 IMvcObserver<CMatCovering> {

		#region IMvcObserver interface
		void IMvcObserver<CMatPlotLayer>.Update(CMatPlotLayer observable,
			MvcObservableStatus status, object details) {
			// Alle observables müssen im Moment noch auf jeden Fall den ViewModels
			// aller anderen Container bekannt gemacht werden (im CreateRoot())!
			if(observable == Observable && status == MvcObservableStatus.Refresh) {
				UpdateFields();
			}
		}

		/// <summary>
		/// Only coverings of this layer are shown. Each kind needs its own view model, and any
		/// other covering type throws, so a new covering subclass needs a branch here.
		/// </summary>
		void IMvcObserver<CMatCovering>.Update(CMatCovering observable,
			MvcObservableStatus status, object details) {
			if(observable.ParentLayer == Observable) {
				if(observable is CMatFlooring) {
					UpdateWithSelection<CMatFlooringViewModel>("Coverings", "SelectedCoverings",
						observable, status, details);
				} else if(observable is CMatSubStructure) {
					UpdateWithSelection<CMatSubStructureViewModel>("Coverings", "SelectedCoverings",
						observable, status, details);
				} else {
					throw new NotImplementedException("View Model for " + observable.GetType().Name + " expected!");
				}
				// The fields are re-notified so that SelectedCovering is evaluated again after the
				// coverings change.
				NotifyFields();
			}
		}
		#endregion

		protected override void OnCreate() {
			base.OnCreate();
			// This placeholder page has no observable and stands in when no covering is selected.
			var noCoveringVM = UpdateSingle<CMatNoCoveringViewModel>("NoCovering", null, 0, null);

			RegisterSingleSelectInjection("SelectedCovering_Internal", "SelectedCoverings");
			// SelectedCovering is never null: it falls back to the placeholder page.
			RegisterValueInjection("SelectedCovering", (p, v) => {
				// With value injection primarily the UI can be controlled. But not all
				// views support UI injection, e.g. WPF TabletView. ViewModel injection
				// can be used here to create a fallback for a happening injection,
				// or maybe to create a fallback if no injected properties are possible.
				// Perhaps the ViewModel could also look up its properties by itself,
				// if they are injected or not.
				return p.SelectedCovering_Internal != null ? p.SelectedCovering_Internal : noCoveringVM;
			});
		}
	}
}
