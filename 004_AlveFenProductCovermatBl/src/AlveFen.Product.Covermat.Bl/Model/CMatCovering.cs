/*
 * Base class for a covering laid on a plot object. It holds the attached object, the barrier
 * objects cut out of it and the segments it produces. DoCompute drops the old segments and asks
 * the subclass's ComputeSegments for new ones while the covering and its layer are active, then
 * recomputes the parent project. Deactivation also drops the segments and recomputes the project.
 * Barrier changes go through SetBarrierStatus, which records an undo step and triggers a
 * recompute.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AlveFen.Common.App;
using AlveFen.Common.Geometry;
using AlveFen.Common.Objects;
using AlveFen.FFrx.Common;
using AlveFen.FFrx.Common.Attributes;
using AlveFen.FFrx.Common.Objects;
using AlveFen.FFrx.Diagnostics;
using AlveFen.FFrx.Mvc;

namespace AlveFen.Product.Covermat.Model
{
    [DiscriminatorColumn("Type"), XmlAttribute()]
    public abstract class CMatCovering
        : DataObject
    {
        /// <summary>
        /// Set by DoCompute to the running execution's progress so that subclass ComputeSegments
        /// can check for cancellation; it only has meaning during a compute.
        /// </summary>
        protected Progress progress;

        abstract internal bool   ContainsMaterial(CMatMaterial  material);
        abstract internal void   RefreshMaterial (CMatMaterial  material);

        abstract protected IEnumerable<CMatSegment> ComputeSegments();

        #region PersistedProperties

        [Column(IsReadOnly = true)]
        public bool IsValid
        {
            get
            {
                return true;
            }
        }

        [ManyToOne(IsReadOnly = true)]
        public CMatPlotLayer ParentLayer
        {
            get
            {
                return this.Parent as CMatPlotLayer;
            }
        }
        [ManyToOne()]
        public CMatPlotObject AttachedObject { get; set; }

        /// <summary>
        /// Reached through AttachedObject and its ParentPlot, so both must be set before this is
        /// read.
        /// </summary>
        public CMatProject ParentProject
        {
            get
            {
                return this.AttachedObject.ParentPlot.ParentProject;
            }
        }

        [OneToMany]
        public IEnumerable<CMatPlotObject> BarrierObjects { get; protected set; }

        [OneToMany(IsReadOnly = true)]
        public IEnumerable<CMatSegment> Segments { get; private set; }
 
        #endregion

        #region Backend


        public bool GetBarrierStatus(CMatPlotObject barrier)
        {
            return BarrierObjects.Contains(barrier);
        }

        /// <summary>
        /// Returns the barrier status after the call, not whether anything changed. Adding a
        /// barrier that is already present, adding the attached object itself, or removing a
        /// barrier that is not present changes nothing, so no undo step is recorded and no
        /// recompute runs.
        /// </summary>
        public bool SetBarrierStatus(CMatPlotObject barrier, bool status)
        {
            bool change = false;
            if (status == true)
            {
                // Set new barrier:
                if (GetBarrierStatus(barrier) == false && barrier != AttachedObject)
                {
                    change = true;
                    MetaSession.AddReferenceInstance(this, barrier, -1, "BarrierObjects", MetaUsage.Persistent);
                }
            }
            else
            {
                // Remove barrier:
                if (MetaSession.RemoveReferenceInstance(this, barrier, "BarrierObjects", MetaUsage.Persistent) == true)
                {
                    change = true;
                }
            }
            if (change == true)
            {
                // Support undo:
                this.TryAddUndoStep(u => { this.SetBarrierStatus(barrier, !status); });
                // Recompute:
                this.Compute();
            }
            return this.GetBarrierStatus(barrier);
        }

        #endregion

        #region Events

        internal void OnRemoveObject()
        {
            if (IsActive == true)
            {
                this.Delete();
            }
        }

        #endregion

        #region Protected

        protected override void DoActiveChanged(bool isNew)
        {
            base.DoActiveChanged(isNew);

            if (IsActive == false)
            {
                this.RemoveSegments();
                this.ParentProject.Compute();
            }
        }

        protected override void DoCompute()
        {
            base.DoCompute();
            // In that case the existing segments are kept as they are and the project is not
            // recomputed.
            if (ContainsChangeUsage(MetaUsage.Persistent) == true)
            {
                return;
            }

            using (var execution = new ProgressExecution("Progress_ComputeCovering", new string[] { AttachedObject.Name }, 0, true, true, true)) 
            {
                this.progress = execution.Progress;

                this.RemoveSegments();
                if (this.IsActive && this.ParentLayer.IsActive == true) // a deleted covering has no segments
                {
                    this.Segments = this.ComputeSegments();
                }

                // The project is recomputed even when no new segments were made, so it also sees
                // their removal.
                this.ParentProject.Compute();
            }
        }

        /// <summary>
        /// Always leaves Segments as an empty array rather than null, so callers can enumerate it
        /// without a check.
        /// </summary>
        private void RemoveSegments()
        {
            if (this.Segments != null)
            {
                foreach (CMatSegment segment in this.Segments)
                {
                    segment.Remove();
                }
            }
            this.Segments = new CMatSegment[] { };
        }

        #endregion
    }
}
