using AlveFen.Common.Geometry;
using AlveFen.FFrx.Mvc;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AlveFen.Common.Graphics
{
    /// <summary>
    /// Base of every graphic: a node of the graphics tree that renders itself into an <see cref="IGphOutput"/>,
    /// can be selected and edited. The object that the viewport drives (<see cref="IGphEditable"/>) is the root of an edit:
    /// it locates the object under the mouse, selects it and passes the moves to it and to its parents.
    /// </summary>
    public abstract class GphObject : IGphEditable, IGphSelectable
    {
        private readonly List<GphObject> parents = new List<GphObject>(); // an object may stand in more than one list
        private bool isSelected;
        private GphObject editTarget;
        private bool isTaken;
        private bool isMoved;

        protected GphObject()
        {
            Visibility = GphVisibility.All;
        }

        public event EventHandler Refreshed;
        public event Action<IGphSelectable> SelectionChanged;
        public event Action<IGphEditable> Editing;
        public event Action<IGphEditable> Edited;

        public object Tag { get; set; }

        public GphVisibility Visibility { get; set; }

        public string SelectionGroup { get; set; }

        public GphEditMode EditMode { get; set; }

        /// <summary>
        /// Whether the object and its children can be found under the mouse.
        /// </summary>
        public virtual bool IsLocateable => true;

        public bool IsEditing { get; private set; }

        /// <summary>
        /// The position of the edit before the current move.
        /// </summary>
        public DoublePoint EditLastPosition { get; private set; }

        public virtual IEnumerable<MvcCommand> Commands => null;

        public virtual IEnumerable<MvcCommand> ChildCommands(GphObject child) => null;

        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                if (isSelected == value)
                    return;
                isSelected = value;
                if (value && SelectionGroup != null)
                    foreach (var other in Root.Descendants().Where(o => o != this && o.SelectionGroup == SelectionGroup).ToList())
                        other.IsSelected = false;
                DoSelectionChanged();
                SelectionChanged?.Invoke(this);
                foreach (var ancestor in Ancestors())
                    ancestor.DoChildSelectionChanged(this);
            }
        }

        #region Tree
        internal virtual IEnumerable<GphObject> Children => Enumerable.Empty<GphObject>();

        /// <summary>
        /// The first parent: the tree that edits, selects and transforms the object.
        /// </summary>
        private GphObject parent => parents.FirstOrDefault();

        private GphObject Root => parent == null ? this : parent.Root;

        public void AssignParent(GphObject parent)
        {
            if (!parents.Contains(parent))
                parents.Add(parent);
        }

        public void RemoveParent(GphObject parent)
        {
            parents.Remove(parent);
        }

        public bool TryFindSomeParent<T>(out T result)
        {
            foreach (var ancestor in Ancestors())
                if (ancestor is T found)
                {
                    result = found;
                    return true;
                }
            result = default(T);
            return false;
        }

        private IEnumerable<GphObject> Ancestors()
        {
            for (var ancestor = parent; ancestor != null; ancestor = ancestor.parent)
                yield return ancestor;
        }

        private IEnumerable<GphObject> Descendants()
        {
            return Children.SelectMany(c => c.AsSingle().Concat(c.Descendants()));
        }

        /// <summary>
        /// Unselects every object below this one except the given one and its parents.
        /// </summary>
        public void UnSelectChildren(GphObject except = null)
        {
            foreach (var child in Children.ToList())
            {
                child.UnSelectChildren(except);
                if (child != except && (except == null || !except.Ancestors().Contains(child)))
                    child.IsSelected = false;
            }
        }
        #endregion

        #region Rendering
        public void Render(IGphOutput output)
        {
            if ((Visibility & output.Visibility) != 0)
                DoRender(output);
        }

        /// <summary>
        /// Tells the viewports (listening at the roots) that the graphics changed.
        /// </summary>
        public void Refresh()
        {
            Refreshed?.Invoke(this, EventArgs.Empty);
            foreach (var parent in parents.ToList())
                parent.Refresh();
        }

        protected virtual void DoRender(IGphOutput output)
        {
        }
        #endregion

        #region IGphEditable
        public bool HandleCommands(DoublePoint position, GphScale scale, out IEnumerable<MvcCommand> commands)
        {
            var target = Locate(position, scale);
            if (target != null)
                Select(target);
            target = target ?? this;
            commands = target.Commands;
            foreach (var ancestor in target.Ancestors())
                commands = commands ?? ancestor.ChildCommands(target);
            return commands != null && commands.Any();
        }

        public void HandleTake(DoublePoint position, GphScale scale)
        {
            isTaken = true;
            if (DoHandleTake(position, scale))
                Refresh();
        }

        public void HandleTakeRelease(DoublePoint position, GphScale scale)
        {
            isTaken = false;
            if (editTarget != null && editTarget.EditMode != GphEditMode.ClickSeries)
            {
                EndEdit();
                Refresh();
            }
        }

        public void HandleMove(DoublePoint position, GphScale scale)
        {
            if (DoHandleMove(position, scale))
                Refresh();
        }

        public void HandleComplete(DoublePoint position, GphScale scale)
        {
            if (editTarget != null && editTarget.EditMode == GphEditMode.ClickSeries)
            {
                editTarget.DoFinalizeEdit(scale);
                EndEdit();
                Refresh();
            }
        }

        /// <summary>
        /// Starts or continues an edit: a click series that permits it takes every click, otherwise the located object is selected and, if permitted, dragged.
        /// </summary>
        protected virtual bool DoHandleTake(DoublePoint position, GphScale scale)
        {
            // a click series is asked on every click: it may select itself again
            var target = this.AsSingle().Concat(Descendants()).FirstOrDefault(o => o.EditMode == GphEditMode.ClickSeries && o.PermitsEdit()) ?? editTarget;
            if (target == null)
            {
                target = Locate(position, scale);
                if (target == null)
                    return false;
                Select(target);
                if (!target.PermitsEdit())
                    return true;
            }
            var transformed = target.DoTransformPosition(position, true);
            if (editTarget == null)
                BeginEdit(target);
            if (target.EditMode == GphEditMode.ClickSeries)
            {
                target.DoProcessEdit(transformed, scale);
                isMoved = true;
            }
            target.EditLastPosition = transformed;
            return true;
        }

        /// <summary>
        /// Whether some object below this one lies under the position.
        /// </summary>
        protected virtual bool DoHandleLocate(DoublePoint position, GphScale scale)
        {
            return Locate(position, scale) != null;
        }

        protected virtual bool DoHandleMove(DoublePoint position, GphScale scale)
        {
            var target = editTarget;
            if (target == null || !isTaken)
                return false;
            var transformed = target.DoTransformPosition(position, true);
            if (transformed == target.EditLastPosition)
                return false;
            if (target.EditMode == GphEditMode.ClickSeries)
                target.DoContinueProcessEdit(transformed, scale);
            else
            {
                target.DoProcessEdit(transformed, scale);
                foreach (var ancestor in target.Ancestors())
                    ancestor.DoProcessChildEdit(target, transformed);
            }
            target.EditLastPosition = transformed;
            isMoved = true;
            return true;
        }

        private GphObject Locate(DoublePoint position, GphScale scale)
        {
            if (Visibility == GphVisibility.None || !IsLocateable)
                return null;
            foreach (var child in Children.Reverse())
            {
                var found = child.Locate(position, scale);
                if (found != null)
                    return found;
            }
            return DoLocateEdit(DoTransformPosition(position, false), scale) ? this : null;
        }

        private void Select(GphObject target)
        {
            UnSelectChildren(target);
            target.IsSelected = true;
        }

        private bool PermitsEdit()
        {
            return DoPermitEdit() && Ancestors().All(a => a.DoPermitChildEdit(this));
        }

        private void BeginEdit(GphObject target)
        {
            editTarget = target;
            isMoved = false;
            foreach (var edited in target.AsSingle().Concat(target.Ancestors()))
            {
                edited.IsEditing = true;
                edited.Editing?.Invoke(edited);
            }
        }

        private void EndEdit()
        {
            var target = editTarget;
            editTarget = null;
            foreach (var edited in target.AsSingle().Concat(target.Ancestors()))
            {
                edited.IsEditing = false;
                edited.DoEdited(isMoved);
            }
        }
        #endregion

        #region Hooks
        protected virtual void DoSelectionChanged()
        {
        }

        /// <summary>
        /// A descendant (not only a direct child) changed its selection.
        /// </summary>
        protected virtual void DoChildSelectionChanged(GphObject child)
        {
        }

        protected virtual bool DoLocateEdit(DoublePoint position, GphScale scale)
        {
            return false;
        }

        protected virtual bool DoPermitEdit()
        {
            return EditMode != GphEditMode.None && IsSelected;
        }

        protected virtual bool DoPermitChildEdit(GphObject child)
        {
            return true;
        }

        /// <summary>
        /// Maps a mouse position into the object's coordinates (e.g. onto its raster); the parents decide by default.
        /// </summary>
        protected virtual DoublePoint DoTransformPosition(DoublePoint position, bool applyraster)
        {
            return parent != null ? parent.DoTransformPosition(position, applyraster) : position;
        }

        /// <summary>
        /// Moves the object to the position (Move) or places the next point (ClickSeries).
        /// </summary>
        protected virtual void DoProcessEdit(DoublePoint position, GphScale scale)
        {
        }

        /// <summary>
        /// A click series follows the mouse while the button is held.
        /// </summary>
        protected virtual void DoContinueProcessEdit(DoublePoint position, GphScale scale)
        {
        }

        protected virtual void DoFinalizeEdit(GphScale scale)
        {
        }

        /// <summary>
        /// A descendant was moved to the position; its EditLastPosition still holds the position before.
        /// </summary>
        protected virtual void DoProcessChildEdit(GphObject child, DoublePoint position)
        {
        }

        /// <summary>
        /// The edit of this object or of a descendant ended.
        /// </summary>
        protected virtual void DoEdited(bool isMoved)
        {
            Edited?.Invoke(this);
        }
        #endregion
    }
}
