/*
 * Creates the columns of a WPF GridView from a bound collection, one column per item, and follows
 * that collection's changes afterwards. Assigning ColumnsSource on a GridView rebuilds its
 * columns. The sibling attached properties set on the same GridView choose which item members give
 * the header, width and displayed value, plus an optional cell template. A static table keyed by
 * collection view holds weak references to the GridViews using that view, and a single
 * CollectionChanged handler per view replays each change on all of them. The steps match
 * DataGridColumnsAttachment, except that text-only cells use DisplayMemberBinding.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using AlveFen.FFrx.Mvc;

namespace AlveFen.Wpf.Common
{
    /// <summary>
    /// Автоматическое создание колонок в GridView
    /// </summary>
    public static class GridViewColumnsAttachment
    {
        #region Свойства
        #region ColumnsSource
        /// <summary>
        /// Source collection whose items each describe one column; every new value triggers
        /// ColumnsSourceChanged, which ignores objects other than GridView.
        /// </summary>
        public static readonly DependencyProperty ColumnsSourceProperty =
            DependencyProperty.RegisterAttached(
                "ColumnsSource",
                typeof(object),
                typeof(GridViewColumnsAttachment),
                new UIPropertyMetadata(null, ColumnsSourceChanged));

        [AttachedPropertyBrowsableForType(typeof(GridView))]
        public static object GetColumnsSource(DependencyObject obj)
        {
            return obj.GetValue(ColumnsSourceProperty);
        }

        public static void SetColumnsSource(DependencyObject obj, object value)
        {
            obj.SetValue(ColumnsSourceProperty, value);
        }

        /// <summary>
        /// Clears the columns, unhooks the view of the previous source, hooks the view of the new
        /// one, then adds a column per item in view order so that column index i stays tied to item
        /// i. Setting the property to null leaves the GridView empty and unregistered.
        /// </summary>
        static void ColumnsSourceChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            if (obj is GridView gridView)
            {
                gridView.Columns.Clear();
                if (e.OldValue != null)
                {
                    // The default view of a collection is shared, so this yields the same key that
                    // AddHandlers stored when the old source was attached.
                    var columnsSource = CollectionViewSource.GetDefaultView(e.OldValue);
                    if (columnsSource != null)
                    {
                        RemoveHandlers(gridView, columnsSource);
                    }
                }

                if (e.NewValue != null)
                {
                    var columnsSource = CollectionViewSource.GetDefaultView(e.NewValue);
                    if (columnsSource != null)
                    {
                        AddHandlers(gridView, columnsSource);
                        foreach (var item in columnsSource)
                        {
                            gridView.Columns.Add(new GridViewColumn(gridView, item));
                        }
                    }
                }
            }

        }
        #endregion

        #region HeaderMember
        /// <summary>
        /// Item member read for the column header; when it is unset, Header stays null.
        /// </summary>
        public static readonly DependencyProperty HeaderMemberProperty =
            DependencyProperty.RegisterAttached(
                "HeaderMember",
                typeof(string),
                typeof(GridViewColumnsAttachment),
                new UIPropertyMetadata(null));

        [AttachedPropertyBrowsableForType(typeof(GridView))]
        public static string GetHeaderMember(DependencyObject obj)
        {
            return (string)obj.GetValue(HeaderMemberProperty);
        }

        public static void SetHeaderMember(DependencyObject obj, string value)
        {
            obj.SetValue(HeaderMemberProperty, value);
        }
        #endregion

        #region WidthMember
        /// <summary>
        /// Item member holding the width; the text of its value is parsed as a double in the
        /// current culture, and a value that fails to parse keeps the default width.
        /// </summary>
        public static readonly DependencyProperty WidthMemberProperty =
            DependencyProperty.RegisterAttached(
                "WidthMember",
                typeof(string),
                typeof(GridViewColumnsAttachment),
                new UIPropertyMetadata(null));

        [AttachedPropertyBrowsableForType(typeof(GridView))]
        public static string GetWidthMember(DependencyObject obj)
        {
            return (string)obj.GetValue(WidthMemberProperty);
        }

        public static void SetWidthMember(DependencyObject obj, string value)
        {
            obj.SetValue(WidthMemberProperty, value);
        }
        #endregion

        #region CellMember
        /// <summary>
        /// Item member whose string value is used as a binding path into each row.
        /// </summary>
        public static readonly DependencyProperty CellMemberProperty =
            DependencyProperty.RegisterAttached(
                "CellMember",
                typeof(string),
                typeof(GridViewColumnsAttachment),
                new UIPropertyMetadata(null));

        [AttachedPropertyBrowsableForType(typeof(GridView))]
        public static string GetCellMember(DependencyObject obj)
        {
            return (string)obj.GetValue(CellMemberProperty);
        }

        public static void SetCellMember(DependencyObject obj, string value)
        {
            obj.SetValue(CellMemberProperty, value);
        }
        #endregion

        #region CellMemberFormat
        /// <summary>
        /// Composite format wrapped around that string, which is passed as {0}, before it becomes
        /// the path.
        /// </summary>
        public static readonly DependencyProperty CellMemberFormatProperty =
            DependencyProperty.RegisterAttached(
                "CellMemberFormat",
                typeof(string),
                typeof(GridViewColumnsAttachment),
                new UIPropertyMetadata(null));

        [AttachedPropertyBrowsableForType(typeof(GridView))]
        public static string GetCellMemberFormat(DependencyObject obj)
        {
            return (string)obj.GetValue(CellMemberFormatProperty);
        }

        public static void SetCellMemberFormat(DependencyObject obj, string value)
        {
            obj.SetValue(CellMemberFormatProperty, value);
        }
        #endregion

        #region CellTemplate
        /// <summary>
        /// Template used for each cell; it receives the row item or, when CellMember is set, the
        /// value at the built path.
        /// </summary>
        public static readonly DependencyProperty CellTemplateProperty =
            DependencyProperty.RegisterAttached(
                "CellTemplate",
                typeof(DataTemplate),
                typeof(GridViewColumnsAttachment),
                new UIPropertyMetadata(null));

        [AttachedPropertyBrowsableForType(typeof(GridView))]
        public static DataTemplate GetCellTemplate(DependencyObject obj)
        {
            return (DataTemplate)obj.GetValue(CellTemplateProperty);
        }

        public static void SetCellTemplate(DependencyObject obj, DataTemplate value)
        {
            obj.SetValue(CellTemplateProperty, value);
        }
        #endregion

        /// <summary>
        /// This nested type shares its name with the WPF base class it derives from, so inside this
        /// class GridViewColumn means the nested type, and the base is named by its full namespace.
        /// Its settings are read from the owning GridView once, at construction.
        /// </summary>
        class GridViewColumn : System.Windows.Controls.GridViewColumn
        {
            public GridViewColumn(GridView gridView, object dataContext)
            {
                GridView = gridView;
                Update(dataContext);
            }

            public GridView GridView { get; }

            private void Update(object dataContext)
            {
                var headerMember = GetHeaderMember(GridView);
                var widthMember = GetWidthMember(GridView);
                var cellMember = GetCellMember(GridView);
                var cellMemberFormat = GetCellMemberFormat(GridView);

                Header = GetPropertyValue(dataContext, headerMember);

                // For example, a width member holding 80.5 sets Width to 80.5; null, or text that
                // does not parse, leaves Width untouched.
                double width;
                if (double.TryParse(GetPropertyValue(dataContext, widthMember)?.ToString(), out width))
                {
                    Width = width;
                }
                var cellTemplate = GetCellTemplate(GridView);
                if (cellTemplate != null)
                {
                    // The attached template is placed inside a ContentPresenter whose Content is
                    // bound to its DataContext, so the template shows the row item, or the value
                    // selected by the DataContext binding added below.
                    var c = new FrameworkElementFactory(typeof(ContentPresenter));
                    c.SetBinding(ContentPresenter.ContentProperty, new Binding());
                    c.SetValue(ContentPresenter.ContentTemplateProperty, cellTemplate);
                    CellTemplate = new DataTemplate() { VisualTree = c };
                }
                if (!string.IsNullOrEmpty(cellMember))
                {
                    // A member value that is not a string gives null; with CellMemberFormat
                    // "[{0}]" and a member value of "Id", the path becomes [Id].
                    var text = GetPropertyValue(dataContext, cellMember) as string;
                    if (!string.IsNullOrEmpty(cellMemberFormat))
                    {
                        text = string.Format(cellMemberFormat, text);
                    }
                    if (CellTemplate != null)
                    {
                        // When a template exists, the path redirects the presenter's DataContext
                        // rather than replacing the template.
                        CellTemplate.VisualTree.SetBinding(FrameworkElement.DataContextProperty, new Binding(text));
                    }
                    else
                    {
                        // Without a template, the column shows the value at the path as text
                        // through DisplayMemberBinding.
                        DisplayMemberBinding = new Binding(text);
                    }
                }
            }

            /// <summary>
            /// Returns a member of a column item, through the MvcViewModel indexer when the item is
            /// one and through a public property found by reflection otherwise. A null item, an
            /// empty name or an unknown property returns null. Exceptions are written to standard
            /// error and also return null.
            /// </summary>
            private object GetPropertyValue(object dataContext, string propertyName)
            {
                if (dataContext == null || string.IsNullOrEmpty(propertyName))
                {
                    return null;
                }

                try
                {
                    if (dataContext is MvcViewModel _dataContext)
                    {
                        return _dataContext[propertyName];
                    }
                    return dataContext.GetType().GetProperty(propertyName)
                        ?.GetValue(dataContext, null);
                }
                catch (Exception error)
                {
                    Console.Error.Write(error);
                }

                return null;
            }
        }

        /// <summary>
        /// Per collection view, weak references to the GridViews built from it. A GridView can be
        /// collected while still listed, and CleanHandlers prunes such dead entries.
        /// </summary>
        static IDictionary<ICollectionView, List<WeakReference>> gridViewsByColumnsSource =
            new Dictionary<ICollectionView, List<WeakReference>>();
        /// <summary>
        /// Looks up the list for a view. A missing list is created and stored, unless
        /// createIfNotExist is false, in which case null is returned.
        /// </summary>
        static List<WeakReference> GetGridViewsForColumnSource(ICollectionView columnSource, bool createIfNotExist = true)
        {

            if (!gridViewsByColumnsSource.TryGetValue(columnSource, out var list))
            {
                if (!createIfNotExist)
                {
                    return null;
                }
                list = new List<WeakReference>();
                gridViewsByColumnsSource.Add(columnSource, list);
            }
            return list;
        }

        /// <summary>
        /// The first GridView registered for a view subscribes the shared handler, and later ones
        /// only join the list. Pruning runs after the add, so the new, live reference survives it.
        /// </summary>
        static void AddHandlers(GridView gridView, ICollectionView view)
        {
            var gridViews = GetGridViewsForColumnSource(view);
            if (!gridViews.Any())
            {
                view.CollectionChanged += ColumnsSource_CollectionChanged;
            }
            gridViews.Add(new WeakReference(gridView));
            CleanHandlers();
        }

        /// <summary>
        /// Removes references to gridView, where null selects references whose target was
        /// collected. An emptied list drops the view and its subscription.
        /// </summary>
        static void RemoveHandlers(GridView gridView, ICollectionView view)
        {
            var gridViews = GetGridViewsForColumnSource(view, false);
            if (gridViews != null)
            {
                // Matching references are copied into an array before removal so the list is not
                // modified mid-enumeration.
                foreach (var wr in gridViews
                    .Where(r => r.Target == gridView)
                    .ToArray())
                {
                    gridViews.Remove(wr);
                }
                if (!gridViews.Any())
                {
                    gridViewsByColumnsSource.Remove(view);
                    view.CollectionChanged -= ColumnsSource_CollectionChanged;
                }
            }
        }

        /// <summary>
        /// Prunes dead references across all views. It iterates over a snapshot of the keys because
        /// emptied entries are removed from the dictionary inside the loop.
        /// </summary>
        static void CleanHandlers()
        {
            foreach (var columnsSource in gridViewsByColumnsSource.Keys
                .ToArray())
            {
                RemoveHandlers(null, columnsSource);
            }
        }

        /// <summary>
        /// Mirrors one source change onto each live GridView, using the event's item indexes as
        /// column indexes.
        /// </summary>
        static void ColumnsSource_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            var gridViews = GetGridViewsForColumnSource(sender as ICollectionView)?
                .Select(r => r.Target)
                .OfType<GridView>()
                .ToArray();

            if (gridViews == null || !gridViews.Any())
            {
                return;
            }

            switch (e.Action)
            {
                // Add: columns for the new items go in from NewStartingIndex onward, so three
                // items at index 0 become columns 0, 1 and 2.
                case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                    foreach (var gridView in gridViews)
                    {
                        for (int i = 0; i < e.NewItems.Count; i++)
                        {
                            var column = new GridViewColumn(gridView, e.NewItems[i]);
                            gridView.Columns.Insert(e.NewStartingIndex + i, column);
                        }
                    }
                    break;
                // Move: columns are removed one at a time from OldStartingIndex, which each
                // removal refills, and the same objects are inserted back from NewStartingIndex.
                // For P,Q,R, moving the item at 2 to 0 gives R,P,Q.
                case System.Collections.Specialized.NotifyCollectionChangedAction.Move:
                    foreach (var gridView in gridViews)
                    {
                        var ls = new List<GridViewColumn>();
                        for (int i = 0; i < e.OldItems.Count; i++)
                        {
                            // The cast throws unless the column at that index was created by this
                            // class.
                            var column = (GridViewColumn)gridView.Columns[e.OldStartingIndex];
                            ls.Add(column);
                            gridView.Columns.RemoveAt(e.OldStartingIndex);
                        }
                        for (int i = 0; i < e.NewItems.Count; i++)
                        {
                            var column = ls[i];
                            gridView.Columns.Insert(e.NewStartingIndex + i, column);
                        }
                    }
                    break;

                // Remove: removing at the fixed OldStartingIndex once per old item deletes a
                // contiguous run, since each removal shifts the following columns down.
                case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                    foreach (var gridView in gridViews)
                    {
                        for (int i = 0; i < e.OldItems.Count; i++)
                        {
                            gridView.Columns.RemoveAt(e.OldStartingIndex);
                        }
                    }
                    break;

                // Replace: the columns at the affected indexes are overwritten with new ones built
                // from the new items.
                case System.Collections.Specialized.NotifyCollectionChangedAction.Replace:
                    foreach (var gridView in gridViews)
                    {
                        for (int i = 0; i < e.NewItems.Count; i++)
                        {
                            gridView.Columns[e.NewStartingIndex + i] = new GridViewColumn(gridView, e.NewItems[i]);
                        }
                    }
                    break;

                // Reset: all columns are rebuilt from whatever the view now enumerates.
                case System.Collections.Specialized.NotifyCollectionChangedAction.Reset:
                    foreach (var gridView in gridViews)
                    {
                        gridView.Columns.Clear();
                        foreach (var item in sender as ICollectionView)
                        {
                            gridView.Columns.Add(new GridViewColumn(gridView, item));
                        }
                    }
                    break;
            }
        }


        #endregion
    }
}
