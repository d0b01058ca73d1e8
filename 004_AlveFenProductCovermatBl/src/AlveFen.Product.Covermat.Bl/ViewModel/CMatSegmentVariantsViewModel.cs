/*
 * Fills the segments page from a CMatProject: on a refresh it replaces the SegmentVariants child
 * set and gives each child a CMatGphSegment graphic of its variant. OnCreate registers injections
 * that round each child's length to two decimals, give it the project page's scale, and turn its
 * geometry into a string of points rounded to two decimals. It then runs one refresh and
 * subscribes to the scale's Changed event, which OnDestroy removes. A scale change updates every
 * set again.
 */
using System.Collections.Generic;
using AlveFen.Common.Geometry;
using AlveFen.Common.Graphics;
using AlveFen.Common.Mvc;
using AlveFen.FFrx.Mvc;
using AlveFen.Product.Covermat.Model;
using static System.Math;
using AlveFen.Product.Covermat.Graphics;

namespace AlveFen.Product.Covermat.ViewModel
{
    /// <summary>
    /// The segments page: the segment variants to cut, each with its graphic in the project's scale
    /// </summary>
    public class CMatSegmentVariantsViewModel : RichViewModel, IMvcObserver<CMatProject>
    {
        void IMvcObserver<CMatProject>.Update(
            CMatProject observable, MvcObservableStatus status, object details)
        {
            // Only a Refresh of this page's own project rebuilds the set.
            if (Observable == observable && status == MvcObservableStatus.Refresh)
            {
                ReplaceSet("SegmentVariants", observable.SegmentVariants);
                foreach (MvcViewModel item in GetChildren("SegmentVariants"))
                {
                    item.AsDynamic.Graphics = new CMatGphSegment(
                        item.Observable as CMatSegmentVariant
                        );
                }
            }
        }


        #region Scale

        public GphScale Scale
        {
            get { return GetSomeParent<CMatProjectViewModel>().Scale; }
        }

        #endregion


        protected override void OnCreate()
        {
            RegisterValueInjection(
                "SegmentVariants.Length"
                , (p, v) => Round((double)v, 2)
                );
            RegisterValueInjection(
                "SegmentVariants.Scale"
                , (p, v) => Scale
                );
            // Each point is rounded to two decimals before ToStringX formats the list, so a
            // coordinate of 3.14159 becomes 3.14.
            RegisterValueInjection(
                "SegmentVariants.Geometry"
                , (p, v) => (p.Observable.Geometry as IEnumerable<DoublePoint>)
                    .RoundPoints(2).ToStringX()
                );

            ((IMvcObserver<CMatProject>)this).Update(
                (CMatProject)Observable, MvcObservableStatus.Refresh, null
                );

            // The parent's scale holds this handler until OnDestroy removes it.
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
