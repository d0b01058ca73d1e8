/*
 * Builds DataGrid columns from a bound collection, one column per item, and keeps them in step
 * with that collection's change notifications. Setting ColumnsSource on a DataGrid rebuilds its
 * columns. The other attached properties set on the same grid name the item members that give each
 * column's header, width and cell content, plus an optional cell template. A static table maps
 * each collection view to weak references to the grids that use it, so one CollectionChanged
 * handler per view can update every live grid.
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
    /// Автоматическое создание колонок в DataGrid
    /// </summary>
    public static class DataGridColumnsAttachment
    {
    #region Свойства
        #region ColumnsSource
        /// <summary>
        /// Holds the collection whose items describe the columns; it is typed object so any source
        /// can be bound, and every change runs ColumnsSourceChanged.
        /// </summary>
        public static readonly DependencyProperty ColumnsSourceProperty =
            DependencyProperty.RegisterAttached(
                "ColumnsSource",
                typeof(object),
                typeof(DataGridColumnsAttachment),
                new UIPropertyMetadata(null, ColumnsSourceChanged));

        [AttachedPropertyBrowsableForType(typeof(DataGrid))]
        public static object GetColumnsSource(DependencyObject obj)
        {
            return obj.GetValue(ColumnsSourceProperty);
        }

        public static void SetColumnsSource(DependencyObject obj, object value)
        {
            obj.SetValue(ColumnsSourceProperty, value);
        }

        /// <summary>
        /// Rebuilds the grid's columns whenever the source is replaced, and ignores objects other
        /// than DataGrid. The old view is unhooked before the new one is hooked. Columns are
        /// created in the view's enumeration order so that column index i matches item i, which the
        /// change handler relies on.
        /// </summary>
        static void ColumnsSourceChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            if (obj is DataGrid dataGrid)
            {
                // Turned off so the grid does not add its own columns from ItemsSource next to the
                // ones built here.
                dataGrid.AutoGenerateColumns = false;
                dataGrid.Columns.Clear();
                if (e.OldValue != null)
                {
                    // GetDefaultView returns the view WPF shares for a given collection, so this
                    // finds the same object that AddHandlers stored as a dictionary key when this
                    // source was attached.
                    var columnsSource = CollectionViewSource.GetDefaultView(e.OldValue);
                    if (columnsSource != null)
                    {
                        RemoveHandlers(dataGrid, columnsSource);
                    }
                }

                if (e.NewValue != null)
                {
                    var columnsSource = CollectionViewSource.GetDefaultView(e.NewValue);
                    if (columnsSource != null)
                    {
                       // Registration comes first, then the initial columns are built from the
                       // view's current contents; an empty source leaves the grid with no columns.
                       AddHandlers(dataGrid, columnsSource);
                        foreach (var item in columnsSource)
                        {
                            dataGrid.Columns.Add(new DataGridColumn(dataGrid, item));
                        }
                    }
                }
            }
        }
        #endregion

        #region HeaderMember
        /// <summary>
        /// Name of the item member whose value becomes the column header; when it is unset or
        /// empty, Header stays null.
        /// </summary>
        public static readonly DependencyProperty HeaderMemberProperty =
            DependencyProperty.RegisterAttached(
                "HeaderMember",
                typeof(string),
                typeof(DataGridColumnsAttachment),
                new UIPropertyMetadata(null));

        [AttachedPropertyBrowsableForType(typeof(DataGrid))]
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
        /// Name of the item member holding the width; its value is turned into text and parsed as a
        /// double in the current culture, so both numbers and numeric strings work.
        /// </summary>
        public static readonly DependencyProperty WidthMemberProperty =
            DependencyProperty.RegisterAttached(
                "WidthMember",
                typeof(string),
                typeof(DataGridColumnsAttachment),
                new UIPropertyMetadata(null));

        [AttachedPropertyBrowsableForType(typeof(DataGrid))]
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
        /// Name of the item member whose string value becomes the binding path for each cell; a
        /// member value that is not a string gives a null path.
        /// </summary>
        public static readonly DependencyProperty CellMemberProperty =
            DependencyProperty.RegisterAttached(
                "CellMember",
                typeof(string),
                typeof(DataGridColumnsAttachment),
                new UIPropertyMetadata(null));

        [AttachedPropertyBrowsableForType(typeof(DataGrid))]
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
        /// Optional composite format applied to that string, passed as {0}, before it is used as a
        /// path.
        /// </summary>
        public static readonly DependencyProperty CellMemberFormatProperty =
            DependencyProperty.RegisterAttached(
                "CellMemberFormat",
                typeof(string),
                typeof(DataGridColumnsAttachment),
                new UIPropertyMetadata(null));

        [AttachedPropertyBrowsableForType(typeof(DataGrid))]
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
        /// Optional template shown in each cell; by default it receives the row item.
        /// </summary>
        public static readonly DependencyProperty CellTemplateProperty =
            DependencyProperty.RegisterAttached(
                "CellTemplate",
                typeof(DataTemplate),
                typeof(DataGridColumnsAttachment),
                new UIPropertyMetadata(null));

        [AttachedPropertyBrowsableForType(typeof(DataGrid))]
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
        /// Column built from one source item. It keeps its owning grid so Update can read the
        /// attached settings set on that grid. Those settings are read only in the constructor, so
        /// changing them later does not affect columns already built.
        /// </summary>
        class DataGridColumn: DataGridTemplateColumn
        {
            public DataGridColumn(DataGrid dataGrid, object dataContext)
            {
                DataGrid = dataGrid;
                Update(dataContext);
            }

            public DataGrid DataGrid { get; }

            private void Update(object dataContext)
            {
                var headerMember = GetHeaderMember(DataGrid);
                var widthMember = GetWidthMember(DataGrid);
                var cellMember = GetCellMember(DataGrid);
                var cellMemberFormat = GetCellMemberFormat(DataGrid);

                Header = GetPropertyValue(dataContext, headerMember);

                // Width keeps the column default when the member is unset, missing or not numeric;
                // for example a value of 120 or "120" gives a width of 120, while "wide" leaves it
                // unchanged.
                double width;
                if (Double.TryParse(GetPropertyValue(dataContext, widthMember)?.ToString(), out width))
                {
                    Width = width;
                }

                var cellTemplate = GetCellTemplate(DataGrid);
                if (cellTemplate != null)
                {
                    // The user template is wrapped in a ContentPresenter whose Content is bound to
                    // its DataContext (an empty Binding) and whose ContentTemplate is the attached
                    // template. The template therefore renders the row item, unless the
                    // DataContext binding added below for CellMember points it elsewhere.
                    var c = new FrameworkElementFactory(typeof(ContentPresenter));
                    c.SetBinding(ContentPresenter.ContentProperty, new Binding());
                    c.SetValue(ContentPresenter.ContentTemplateProperty, cellTemplate);
                    CellTemplate = new DataTemplate() { VisualTree = c };
                }
                // With CellMember set, the member value is turned into a binding path that is
                // evaluated against each row. Example: the member holds "Name" and
                // CellMemberFormat is "Values[{0}]", so the path becomes Values[Name] and each
                // cell shows that value of its row.
                if (!string.IsNullOrEmpty(cellMember))
                {
                    var text = GetPropertyValue(dataContext, cellMember) as string;
                    if (!string.IsNullOrEmpty(cellMemberFormat))
                    {
                        text = string.Format(cellMemberFormat, text);
                    }
                    // With a template, the path sets the ContentPresenter's DataContext, so the
                    // template gets the value at that path instead of the whole row.
                    if (CellTemplate != null)
                    {
                        CellTemplate.VisualTree.SetBinding(FrameworkElement.DataContextProperty, new Binding(text));
                    }
                    else
                    {
                        // Without a template, a TextBlock shows the value at that path as text.
                        var textBlock = new FrameworkElementFactory(typeof(TextBlock));
                        textBlock.SetBinding(TextBlock.TextProperty, new Binding(text));
                        CellTemplate = new DataTemplate() { VisualTree = textBlock };
                    }
                }
            }

            /// <summary>
            /// Reads a named member from a column item. MvcViewModel items are read through their
            /// string indexer, and any other object through a public property found by reflection.
            /// A null item, an empty name or an unknown property gives null. Any exception is
            /// written to standard error and also gives null, so a bad member name does not stop
            /// column creation.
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
        /// Keyed by the shared collection view. Each list holds weak references to the grids using
        /// that view, so the table does not keep a closed grid alive. The views themselves are held
        /// strongly until their list becomes empty.
        /// </summary>
        static IDictionary<ICollectionView, List<WeakReference>> dataGridsByColumnsSource =
            new Dictionary<ICollectionView, List<WeakReference>>();
        /// <summary>
        /// Returns the list for a view. A missing list is created and stored, unless
        /// createIfNotExist is false, in which case null is returned.
        /// </summary>
        static List<WeakReference> GetDataGridsForColumnSource(ICollectionView columnSource, bool createIfNotExist = true)
        {

            if (!dataGridsByColumnsSource.TryGetValue(columnSource, out var list))
            {
                if (!createIfNotExist)
                {
                    return null;
                }
                list = new List<WeakReference>();
                dataGridsByColumnsSource.Add(columnSource, list);
            }
            return list;
        }

        /// <summary>
        /// Subscribes to the view only while its list is empty, so one handler serves every grid
        /// that shares the view. It then records the grid and prunes dead references; the new, live
        /// reference survives that pruning.
        /// </summary>
        static void AddHandlers(DataGrid dataGrid, ICollectionView view)
        {
            var dataGrids = GetDataGridsForColumnSource(view);
            if (!dataGrids.Any())
            {
                view.CollectionChanged += ColumnsSource_CollectionChanged;
            }
            dataGrids.Add(new WeakReference(dataGrid));
            CleanHandlers();
        }

        /// <summary>
        /// Drops the references whose target equals dataGrid; passing null matches only references
        /// whose grid has been collected. When the list ends up empty, the view is removed from the
        /// table and unsubscribed, so notifications stop once no grid uses it.
        /// </summary>
        static void RemoveHandlers(DataGrid dataGrid, ICollectionView view)
        {
            var dataGrids = GetDataGridsForColumnSource(view, false);
            if (dataGrids != null)
            {
                // The matches are copied first because removing from the list while enumerating it
                // would throw.
                foreach (var wr in dataGrids
                    .Where(r => r.Target == dataGrid)
                    .ToArray())
                {
                    dataGrids.Remove(wr);
                }
                if (!dataGrids.Any())
                {
                    dataGridsByColumnsSource.Remove(view);
                    view.CollectionChanged -= ColumnsSource_CollectionChanged;
                }
            }
        }

        /// <summary>
        /// Walks a copy of the keys, because RemoveHandlers may remove entries from the dictionary
        /// during the loop.
        /// </summary>
        static void CleanHandlers()
        {
            foreach (var columnsSource in dataGridsByColumnsSource.Keys
                .ToArray())
            {
                RemoveHandlers(null, columnsSource);
            }
        }

        /// <summary>
        /// Applies one change of the source to every live grid. Column positions follow the event's
        /// indexes directly, so the mapping holds only while each grid's columns are exactly the
        /// ones built from this source, in source order.
        /// </summary>
        static void ColumnsSource_CollectionChanged(object sender,
            System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Collected grids give null targets, which OfType drops; if no grid is left, nothing
            // is done.
            var dataGrids = GetDataGridsForColumnSource(sender as ICollectionView)?
                .Select(r => r.Target)
                .OfType<DataGrid>()
                .ToArray();

            if (dataGrids == null || !dataGrids.Any())
            {
                return;
            }

            switch (e.Action)
            {
                // Add: new items are inserted in order from NewStartingIndex, so two items at
                // index 1 become columns 1 and 2, and the earlier columns from index 1 on move up
                // by two.
                case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                    foreach (var dataGrid in dataGrids)
                    {
                        for (int i = 0; i < e.NewItems.Count; i++)
                        {
                            var column = new DataGridColumn(dataGrid, e.NewItems[i]);
                            dataGrid.Columns.Insert(e.NewStartingIndex + i, column);
                        }
                    }
                    break;
                // Move: the moved columns are lifted out one by one at OldStartingIndex, where
                // each removal refills that slot. The same column objects are then reinserted at
                // NewStartingIndex. For columns A,B,C,D, moving one item from 0 to 2 gives
                // B,C,A,D.
                case System.Collections.Specialized.NotifyCollectionChangedAction.Move:
                    foreach (var dataGrid in dataGrids)
                    {
                        var ls = new List<DataGridColumn>();
                        for (int i = 0; i < e.OldItems.Count; i++)
                        {
                            // The cast requires the column at that index to be one built by this
                            // class.
                            var column = (DataGridColumn)dataGrid.Columns[e.OldStartingIndex];
                            ls.Add(column);
                            dataGrid.Columns.RemoveAt(e.OldStartingIndex);
                        }
                        for (int i = 0; i < e.NewItems.Count; i++)
                        {
                            var column = ls[i];
                            dataGrid.Columns.Insert(e.NewStartingIndex + i, column);
                        }
                    }
                    break;

                // Remove: the same index is removed repeatedly because later columns slide down,
                // so removing two items at 1 from A,B,C,D removes B and then C.
                case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                    foreach (var dataGrid in dataGrids)
                    {
                        for (int i = 0; i < e.OldItems.Count; i++)
                        {
                            dataGrid.Columns.RemoveAt(e.OldStartingIndex);
                        }
                    }
                    break;

                // Replace: each affected column is swapped for a freshly built one, so its
                // settings are read again from the grid.
                case System.Collections.Specialized.NotifyCollectionChangedAction.Replace:
                    foreach (var dataGrid in dataGrids)
                    {
                        for (int i = 0; i < e.NewItems.Count; i++)
                        {
                            dataGrid.Columns[e.NewStartingIndex + i] = new DataGridColumn(dataGrid, e.NewItems[i]);
                        }
                    }
                    break;

                // Reset: every column is discarded and rebuilt from the view's current contents.
                case System.Collections.Specialized.NotifyCollectionChangedAction.Reset:
                    foreach (var dataGrid in dataGrids)
                    {
                        dataGrid.Columns.Clear();
                        foreach (var item in sender as ICollectionView)
                        {
                            dataGrid.Columns.Add(new DataGridColumn(dataGrid, item));
                        }
                    }
                    break;
            }
        }

    #endregion
    }
}
