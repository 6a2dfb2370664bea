// Stand-in for Syncfusion.UI.Xaml.Grid (SfDataGrid, GridTextColumn, GridNumericColumn,
// SfMultiColumnDropDownControl, their enums and event args) and Syncfusion.UI.Xaml.ScrollAxis
// (RowColumnIndex), written from LANNENIA's callers (ViewModels/MaterialCompositeControl.cs,
// ViewModels/MaterialDropDownEditor.cs). SfDataGrid is WPF's DataGrid with the vendor-style
// properties mapped onto it (the add-new row is WPF's, at the bottom; filter row, edit trigger,
// navigation mode, add-new text and current-cell border are kept but not drawn). The dropdown is a
// ComboBox whose items show the configured columns.
using System.Collections;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Syncfusion.UI.Xaml.ScrollAxis;

namespace Syncfusion.UI.Xaml.ScrollAxis
{
    public struct RowColumnIndex
    {
        public RowColumnIndex(int rowIndex, int columnIndex) { RowIndex = rowIndex; ColumnIndex = columnIndex; }
        public int RowIndex { get; }
        public int ColumnIndex { get; }
    }
}

namespace Syncfusion.UI.Xaml.Grid
{
    public enum FilterRowPosition { None, FixedTop }
    public enum GridSelectionMode { None, Single, Multiple }
    public enum NavigationMode { Row, Cell }
    public enum GridLengthUnitType { None, Auto, Star }
    public enum EditTrigger { OnDoubleTap, OnTap }
    public enum AddNewRowPosition { None, FixedTop }
    public enum GridCopyOption { None, CopyData }

    public class AddNewRowInitiatingEventArgs : EventArgs
    {
        internal AddNewRowInitiatingEventArgs(object newObject) => NewObject = newObject;
        public object NewObject { get; }
    }

    public class RowValidatedEventArgs : EventArgs
    {
        internal RowValidatedEventArgs(object rowData) => RowData = rowData;
        public object RowData { get; }
    }

    public class RecordDeletingEventArgs : EventArgs
    {
        internal RecordDeletingEventArgs(IList items) => Items = items;
        public IList Items { get; }
        public bool Cancel { get; set; }
    }

    public class CurrentCellEndEditEventArgs : EventArgs { }

    /// <summary>A text column bound to the item property named by MappingName.</summary>
    public class GridTextColumn : DataGridTextColumn
    {
        private string _mappingName;
        private TextAlignment _alignment = TextAlignment.Left;

        public string MappingName
        {
            get => _mappingName;
            set { _mappingName = value; SortMemberPath = value; Binding = CreateBinding(); }
        }

        public string HeaderText { get => Header as string; set => Header = value; }
        public bool AllowEditing { get => !IsReadOnly; set => IsReadOnly = !value; }
        public bool AllowSorting { get => CanUserSort; set => CanUserSort = value; }

        public TextAlignment TextAlignment
        {
            get => _alignment;
            set
            {
                _alignment = value;
                var style = new Style(typeof(TextBlock));
                style.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, value));
                ElementStyle = style;
            }
        }

        internal virtual Binding CreateBinding() => new Binding(_mappingName) { Mode = BindingMode.TwoWay };
    }

    /// <summary>A text column that formats its number with NumberDecimalDigits decimals.</summary>
    public class GridNumericColumn : GridTextColumn
    {
        private int _digits = 2;

        public GridNumericColumn() => TextAlignment = TextAlignment.Right;

        public int NumberDecimalDigits
        {
            get => _digits;
            set { _digits = value; if (MappingName != null) Binding = CreateBinding(); }
        }

        internal override Binding CreateBinding()
        {
            var b = base.CreateBinding();
            b.StringFormat = "F" + _digits;
            return b;
        }
    }

    public class SfDataGrid : DataGrid
    {
        private AddNewRowPosition _addNewRowPosition;
        private GridLengthUnitType _columnSizer;

        public SfDataGrid()
        {
            CanUserAddRows = false;
            InitializingNewItem += (s, e) => AddNewRowInitiating?.Invoke(this, new AddNewRowInitiatingEventArgs(e.NewItem));
            RowEditEnding += (s, e) =>
            {
                if (e.EditAction != DataGridEditAction.Commit) return;
                object row = e.Row.Item;
                // Raised once the row's edit is committed.
                Dispatcher.BeginInvoke(new Action(() => RowValidated?.Invoke(this, new RowValidatedEventArgs(row))),
                    System.Windows.Threading.DispatcherPriority.Background);
            };
            CellEditEnding += (s, e) => CurrentCellEndEdit?.Invoke(this, new CurrentCellEndEditEventArgs());
            CommandManager.AddPreviewExecutedHandler(this, (s, e) =>
            {
                if (e.Command != DataGrid.DeleteCommand || SelectedItems.Count == 0) return;
                var args = new RecordDeletingEventArgs(SelectedItems.Cast<object>().Where(i => i != CollectionView.NewItemPlaceholder).ToList());
                RecordDeleting?.Invoke(this, args);
                if (args.Cancel) e.Handled = true;
            });
        }

        public event EventHandler<AddNewRowInitiatingEventArgs> AddNewRowInitiating;
        public event EventHandler<RowValidatedEventArgs> RowValidated;
        public event EventHandler<RecordDeletingEventArgs> RecordDeleting;
        public event EventHandler<CurrentCellEndEditEventArgs> CurrentCellEndEdit;

        public FilterRowPosition FilterRowPosition { get; set; }
        public NavigationMode NavigationMode { get; set; }
        public EditTrigger EditTrigger { get; set; }
        public string AddNewRowText { get; set; }
        public Thickness CurrentCellBorderThickness { get; set; }
        public Brush CurrentCellBorderBrush { get; set; }

        public bool AllowSorting { get => CanUserSortColumns; set => CanUserSortColumns = value; }
        /// <summary>
        /// This maps to WPF's IsReadOnly, which defaults to false, so cells are editable until
        /// AllowEditing is set to false. SfDataGrid's AllowEditing defaults to false.
        /// </summary>
        public bool AllowEditing { get => !IsReadOnly; set => IsReadOnly = !value; }
        public bool AllowDeleting { get => CanUserDeleteRows; set => CanUserDeleteRows = value; }
        public bool ShowRowHeader
        {
            get => HeadersVisibility.HasFlag(DataGridHeadersVisibility.Row);
            set => HeadersVisibility = value ? DataGridHeadersVisibility.All : DataGridHeadersVisibility.Column;
        }
        public double HeaderRowHeight { get => ColumnHeaderHeight; set => ColumnHeaderHeight = value; }

        private Style _alternatingRowStyle;

        /// <summary>Setters applied to every second row; null turns alternation off.</summary>
        public Style AlternatingRowStyle
        {
            get => _alternatingRowStyle;
            set
            {
                _alternatingRowStyle = value;
                AlternationCount = value == null ? 0 : 2;
                if (value == null) { AlternatingRowBackground = null; return; }
                var trigger = new Trigger { Property = ItemsControl.AlternationIndexProperty, Value = 1 };
                foreach (var setter in value.Setters) trigger.Setters.Add(setter);
                RowStyle = new Style(typeof(DataGridRow), RowStyle) { Triggers = { trigger } };
            }
        }

        /// <summary>
        /// Setting GridSelectionMode.None gives single selection, and the getter never returns
        /// None. In SfDataGrid, None turns row selection off.
        /// </summary>
        public new GridSelectionMode SelectionMode
        {
            get => base.SelectionMode == DataGridSelectionMode.Single ? GridSelectionMode.Single : GridSelectionMode.Multiple;
            set => base.SelectionMode = value == GridSelectionMode.Multiple ? DataGridSelectionMode.Extended : DataGridSelectionMode.Single;
        }

        /// <summary>
        /// None falls through to auto width here. In SfDataGrid, None leaves each column at its own
        /// width.
        /// </summary>
        public GridLengthUnitType ColumnSizer
        {
            get => _columnSizer;
            set
            {
                _columnSizer = value;
                ColumnWidth = value switch
                {
                    GridLengthUnitType.Star => new DataGridLength(1, DataGridLengthUnitType.Star),
                    _ => DataGridLength.Auto
                };
            }
        }

        /// <summary>Any position other than None enables WPF's add-new row (shown at the bottom).</summary>
        public AddNewRowPosition AddNewRowPosition
        {
            get => _addNewRowPosition;
            set { _addNewRowPosition = value; CanUserAddRows = value != AddNewRowPosition.None; }
        }

        public GridCopyOption GridCopyOption
        {
            get => ClipboardCopyMode == DataGridClipboardCopyMode.None ? GridCopyOption.None : GridCopyOption.CopyData;
            set => ClipboardCopyMode = value == GridCopyOption.None ? DataGridClipboardCopyMode.None : DataGridClipboardCopyMode.ExcludeHeader;
        }

        /// <summary>Row index 0 is the header row, so data row i is RowIndex i + 1.</summary>
        public void ScrollInView(RowColumnIndex rowColumnIndex)
        {
            // Only the header row is subtracted. In SfDataGrid, a top filter row and a top add-new
            // row also take row indices, and a shown row header takes a column index, so indices
            // from such a grid land on a different row or column here.
            int i = rowColumnIndex.RowIndex - 1;
            if (i < 0 || i >= Items.Count) return;
            int c = rowColumnIndex.ColumnIndex;
            if (c >= 0 && c < Columns.Count) ScrollIntoView(Items[i], Columns[c]);
            else ScrollIntoView(Items[i]);
        }
    }

    /// <summary>A ComboBox whose dropdown rows show the configured columns; SelectedValue is the DisplayMember.</summary>
    public class SfMultiColumnDropDownControl : ComboBox
    {
        private string _displayMember;

        public SfMultiColumnDropDownControl()
        {
            Columns.CollectionChanged += (s, e) => ItemTemplate = BuildTemplate();
        }

        public ObservableCollection<GridTextColumn> Columns { get; } = new ObservableCollection<GridTextColumn>();

        public string DisplayMember
        {
            get => _displayMember;
            set { _displayMember = value; TextSearch.SetTextPath(this, value); }
        }

        public string ValueMember { get => SelectedValuePath; set => SelectedValuePath = value; }

        public bool AllowAutoComplete { get => IsEditable; set => IsEditable = value; }
        /// <summary>
        /// This maps to WPF text search, which selects the first matching item but hides no rows.
        /// SfMultiColumnDropDownControl instead filters its dropdown rows as text is typed.
        /// </summary>
        public bool AllowIncrementalFiltering { get => IsTextSearchEnabled; set => IsTextSearchEnabled = value; }
        public bool AllowCaseSensitiveFiltering { get => IsTextSearchCaseSensitive; set => IsTextSearchCaseSensitive = value; }
        public double PopupHeight { get => MaxDropDownHeight; set => MaxDropDownHeight = value; }
        public double PopupWidth { get; set; } = double.NaN;

        protected override void OnDropDownOpened(EventArgs e)
        {
            base.OnDropDownOpened(e);
            if (!double.IsNaN(PopupWidth) && GetTemplateChild("PART_Popup") is System.Windows.Controls.Primitives.Popup p
                && p.Child is FrameworkElement child)
                child.MinWidth = PopupWidth;
        }

        /// <summary>
        /// The rows built here have no column header line, and HeaderText is never read. The vendor
        /// control's dropdown is a grid with column headers.
        /// </summary>
        private DataTemplate BuildTemplate()
        {
            var row = new FrameworkElementFactory(typeof(StackPanel));
            row.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            foreach (var col in Columns)
            {
                var cell = new FrameworkElementFactory(typeof(TextBlock));
                cell.SetBinding(TextBlock.TextProperty, new Binding(col.MappingName));
                cell.SetValue(TextBlock.TextAlignmentProperty, col.TextAlignment);
                cell.SetValue(FrameworkElement.MarginProperty, new Thickness(2, 0, 6, 0));
                if (col.Width.IsAbsolute) cell.SetValue(FrameworkElement.WidthProperty, col.Width.Value);
                row.AppendChild(cell);
            }
            return new DataTemplate { VisualTree = row };
        }
    }
}
