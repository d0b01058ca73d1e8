/*
 * Keeps a stack of view models visited below a parent view model. Navigate pushes a view model,
 * and NavigateBack pops entries but never removes the last one. Each change raises a "Current"
 * change notification inside a BeginChange/EndChange bracket. FindChild searches the parent's
 * children for an exact runtime type, optionally at any depth, and NavigateChild navigates to the
 * match.
 */
using System;
using System.Collections.Generic;
using AlveFen.FFrx.Binding;
using AlveFen.FFrx.Common;

namespace AlveFen.FFrx.Mvc
{
    public class MvcViewModelNavigation : BindableObject
    {
        /// <summary>
        /// The top of the stack is Current, and an empty stack makes Current null.
        /// </summary>
        private readonly Stack <MvcViewModel> path = new Stack<MvcViewModel>();

        public MvcViewModelNavigation(MvcViewModel parent)
        {
            Parent = parent;
        }

        public MvcViewModel Parent { get; private set; }
        public IEnumerable <MvcViewModel> NavigationPath { get { return path; } }

        public MvcViewModel Current
        {
            get { return path.Count > 0 ? path.Peek() : null; }
        }

        public void Navigate(MvcViewModel viewmodel)
        {
            // The finally block ensures EndChange still runs if a handler of the notification
            // throws.
            BeginChange(MetaUsage.Internal);
            try
            {
                path.Push(viewmodel);
                NotifyPropertyChanged("Current");
            }
            finally
            {
                EndChange();
            }
        }

        public MvcViewModel FindChild(MvcViewModel parent, Type type, bool recursiv = false)
        {
            foreach (var child in parent.GetAllChildren())
            {
                // Only the exact runtime type matches, so a subclass of type does not. Each child
                // is tested before its own children are searched, which makes the search
                // depth-first.
                if (child.GetType() == type)
                    return child;

                if (recursiv)
                {
                    var result = FindChild(child, type, recursiv);
                    if (result != null)
                        return result;
                }
            }

            return null;
        }

        public MvcViewModel FindChild(Type type, bool recursiv = false)
        {
            return FindChild(Parent, type, recursiv);
        }

        public bool NavigateChild(Type type, bool recursiv = false)
        {
            var viewModel = FindChild(type, recursiv);
            if (viewModel != null)
            {
                Navigate(viewModel);
                return true;
            }

            return false;
        }

        public bool CanNavigateBack()
        {
            // At least one entry always stays on the stack, so the first view model navigated to
            // cannot be popped.
            return path.Count > 1;
        }

        public bool NavigateBack(int count = 1)
        {
            if (CanNavigateBack())
            {
                BeginChange(MetaUsage.Internal);
                try
                {
                    path.Pop();
                    NotifyPropertyChanged("Current");

                    // Each recursive call checks CanNavigateBack again. With three entries,
                    // NavigateBack(5) pops two, stops, and returns true.
                    if (count > 1)
                        NavigateBack(--count);

                    return true;
                }
                finally
                {
                    EndChange();
                }
            }

            return false;
        }
    }
}
