/*
 * Fills the cutting page from a CMatProject: on a refresh it rebuilds the CuttingVariants and
 * UncutSegmentVariants child sets, gives each child a graphic built from its model, and shows the
 * uncut list only when it has entries. OnCreate registers value injections that give children the
 * project page's scale and a rounded length. It then runs one refresh itself and subscribes to the
 * shared scale's Changed event, which OnDestroy unsubscribes. A scale change makes every set
 * update again.
 */
using System;
using AlveFen.Common.Graphics;
using AlveFen.Common.Mvc;
using AlveFen.FFrx.Mvc;
using AlveFen.Product.Covermat.Model;
using AlveFen.Product.Covermat.Graphics;

namespace AlveFen.Product.Covermat.ViewModel
{
    /// <summary>
    /// The cutting page: the cutting variants of the bins and the segment variants left uncut
    /// </summary>
    public class CMatCuttingViewModel : RichViewModel, IMvcObserver<CMatProject>
    {
        void IMvcObserver<CMatProject>.Update(
            CMatProject observable, MvcObservableStatus status, object details)
        {
            // Notices about another project, or with any status but Refresh, are ignored.
            if (Observable == observable && status == MvcObservableStatus.Refresh)
            {
                // The set is replaced first, so the loop below sets graphics on the children that
                // mirror the new list.
                ReplaceSet("CuttingVariants", observable.CuttingVariants);
                foreach (MvcViewModel item in GetChildren("CuttingVariants"))
                {
                    item.AsDynamic.Graphics = new CMatGphCuttingVariant(
                        (CMatCuttingVariant)item.Observable
                        );
                }

                ReplaceSet(
                    "UncutSegmentVariants",
                    observable.UncutSegmentVariants
                    );
                foreach (MvcViewModel item in GetChildren("UncutSegmentVariants"))
                {
                    item.AsDynamic.Graphics = new CMatGphSegment(
                        ((CMatUncutSegmentVariant)item.Observable).SegmentVariant
                        );
                }

                // False for an empty uncut list, which hides that section.
                AsDynamic.UncutSegmentVariantsVisible =
                    !observable.UncutSegmentVariants.IsEmpty();
            }
        }


        #region Scale

        public GphScale Scale
        {
            // Read from the parent project page on every access, so the pages share its one scale
            // object.
            get { return GetSomeParent<CMatProjectViewModel>().Scale; }
        }

        #endregion


        protected override void OnCreate()
        {
            base.OnCreate();

            RegisterValueInjection("CuttingVariants.Scale", (p, v) => Scale);

            // The length comes from the child's segment variant, not the injected value, rounded
            // to two decimals: 12.3456 shows as 12.35.
            RegisterValueInjection(
                "UncutSegmentVariants.Length", (p, v) => Math.Round((double)p.Observable.SegmentVariant.Length, 2)
                );
            RegisterValueInjection(
                "UncutSegmentVariants.Scale", (p, v) => Scale
                );

            ((IMvcObserver<CMatProject>)this).Update(
                (CMatProject)Observable, MvcObservableStatus.Refresh, null
                );

            // Subscribed after the first refresh; OnDestroy must remove the handler from the same
            // scale, or the scale keeps calling this page after it is gone.
            GetSomeParent<CMatProjectViewModel>().Scale.Changed += OnScaleChanged;
        }


        protected override void OnDestroy()
        {
            GetSomeParent<CMatProjectViewModel>().Scale.Changed -= OnScaleChanged;

            base.OnDestroy();
        }


        private void OnScaleChanged(object sender)
        {
            // Updating all sets again supplies the children with the injected Scale anew.
            UpdateAllSets(true);
        }
    }
}
