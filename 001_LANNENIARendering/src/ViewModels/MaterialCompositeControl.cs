/*
 * A WPF picker that shows the selected material as an ID cell, a one-line summary and a dropdown
 * arrow. Clicking the summary or the arrow opens a popup with an editable Syncfusion grid of
 * materials and Select and Cancel buttons. SetMaterials supplies the list. The grid's
 * row-validation and deletion handlers keep the host's list in step and raise MaterialAdded,
 * MaterialModified and MaterialDeleted. SelectedMaterialID binds two-way, and a change to it
 * refreshes the summary and tooltip. While the popup is open, a preview mouse handler on the main
 * window closes it on clicks outside it.
 */
using LANNENIA.Core.Models;
using LANNENIA.Core.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Collections.ObjectModel;
using Syncfusion.UI.Xaml.Grid;
using Syncfusion.UI.Xaml.ScrollAxis;
using Syncfusion.Windows.Shared;

namespace LANNENIA.Rendering.ViewModels
{
    /// <summary>
    /// Builds its whole visual tree in code and hosts it through its own Content property and
    /// layout overrides, not through a control template.
    /// </summary>
    public class MaterialCompositeControl : Control
    {
        static MaterialCompositeControl()
        {
            // Makes implicit style lookup use this type as its key instead of the base Control
            // key.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MaterialCompositeControl),
                new FrameworkPropertyMetadata(typeof(MaterialCompositeControl)));
        }

        /// <summary>
        /// Binds two-way by default, so a binding declared without a Mode still pushes an ID picked
        /// with the Select button back to its source.
        /// </summary>
        public static readonly DependencyProperty SelectedMaterialIDProperty =
            DependencyProperty.Register("SelectedMaterialID", typeof(int), typeof(MaterialCompositeControl),
                new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    OnSelectedMaterialIDChanged));

        public int SelectedMaterialID
        {
            get => (int)GetValue(SelectedMaterialIDProperty);
            set => SetValue(SelectedMaterialIDProperty, value);
        }

        /// <summary>
        /// WPF calls this only when the value actually changes. Before SetMaterials runs, the
        /// lookup finds nothing and the placeholder shows; SetMaterials repeats the lookup later.
        /// </summary>
        private static void OnSelectedMaterialIDChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as MaterialCompositeControl;
            control?.UpdateDisplayFromID((int)e.NewValue);
        }

        /// <summary>
        /// Created in BuildVisualTree from the constructor, so these are set before any handler can
        /// run.
        /// </summary>
        private TextBlock _idTextBlock;
        private TextBlock _descriptionTextBlock;
        private Popup _popup;
        private SfDataGrid _dataGrid;
        /// <summary>
        /// Starts empty so ID lookups before SetMaterials find nothing instead of failing.
        /// </summary>
        private ObservableCollection<Material> _materials = new ObservableCollection<Material>();
        /// <summary>
        /// Holds the very list passed to SetMaterials, not a copy, so adding or removing here
        /// changes the caller's list.
        /// </summary>
        private List<Material> _originalMaterials = new List<Material>();
        private Border _dropDownButton;
        private Button _selectButton;
        private Button _cancelButton;
        /// <summary>
        /// Mirrors whether the popup was opened through OpenPopup; TogglePopup reads this flag
        /// rather than the popup itself, and Popup_Closed clears it.
        /// </summary>
        private bool _isPopupOpen = false;

        public MaterialCompositeControl()
        {
            BuildVisualTree();
        }

        /// <summary>
        /// Lays out three columns: a fixed 50-unit ID cell, a star-sized summary that takes the
        /// remaining width, and a fixed 20-unit arrow.
        /// </summary>
        private void BuildVisualTree()
        {
            // Create main container
            var mainGrid = new Grid();
            mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) }); // ID width
            mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20) }); // Dropdown width

            // ID section
            var idBorder = new Border
            {
                Background = new SolidColorBrush(Color.FromRgb(240, 240, 240)),
                BorderBrush = new SolidColorBrush(Color.FromRgb(171, 173, 179)),
                BorderThickness = new Thickness(1, 1, 0, 1),
                Padding = new Thickness(4, 2, 4, 2)
            };

            _idTextBlock = new TextBlock
            {
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Center,
                FontWeight = FontWeights.SemiBold,
                Text = " "
            };
            idBorder.Child = _idTextBlock;
            // The ID and summary borders leave out their right edge, so the next cell's left edge
            // forms the single divider line between cells.
            Grid.SetColumn(idBorder, 0);
            mainGrid.Children.Add(idBorder);

            // Description section
            var descBorder = new Border
            {
                Background = Brushes.White,
                BorderBrush = new SolidColorBrush(Color.FromRgb(171, 173, 179)),
                BorderThickness = new Thickness(1, 1, 0, 1),
                Padding = new Thickness(6, 2, 4, 2),
                Cursor = Cursors.Hand
            };

            // Ellipsis trimming keeps long summaries inside the star-sized column instead of
            // overflowing it.
            _descriptionTextBlock = new TextBlock
            {
                VerticalAlignment = VerticalAlignment.Center,
                TextTrimming = TextTrimming.CharacterEllipsis,
                Text = "Select material..."
            };
            descBorder.Child = _descriptionTextBlock;
            // The summary and the arrow both toggle the popup, so either can open or close it.
            descBorder.MouseLeftButtonUp += DescBorder_MouseLeftButtonUp;
            Grid.SetColumn(descBorder, 1);
            mainGrid.Children.Add(descBorder);

            // Dropdown button
            _dropDownButton = new Border
            {
                Background = new SolidColorBrush(Color.FromRgb(240, 240, 240)),
                BorderBrush = new SolidColorBrush(Color.FromRgb(171, 173, 179)),
                BorderThickness = new Thickness(1),
                Cursor = Cursors.Hand,
                Child = new TextBlock
                {
                    Text = "▼",
                    FontSize = 8,
                    VerticalAlignment = VerticalAlignment.Center,
                    HorizontalAlignment = HorizontalAlignment.Center
                }
            };
            _dropDownButton.MouseLeftButtonUp += DropDownButton_Click;
            // The hover brush is swapped back to the same gray the border starts with when the
            // pointer leaves.
            _dropDownButton.MouseEnter += (s, e) => _dropDownButton.Background = new SolidColorBrush(Color.FromRgb(220, 220, 220));
            _dropDownButton.MouseLeave += (s, e) => _dropDownButton.Background = new SolidColorBrush(Color.FromRgb(240, 240, 240));
            Grid.SetColumn(_dropDownButton, 2);
            mainGrid.Children.Add(_dropDownButton);

            // Create popup
            CreatePopup();
            // The Content setter defined below registers the grid as this control's only visual
            // and logical child.
            Content = mainGrid;
        }

        /// <summary>
        /// Configures an editable grid: filter row and add-new row fixed at the top, editing on a
        /// single tap, deletion allowed, and one selected row at a time. The popup sits below this
        /// control at 550 by 350. StaysOpen is true, so WPF does not close it on outside clicks;
        /// OnPreviewMouseDown does that.
        /// </summary>
        private void CreatePopup()
        {
            // Create DataGrid
            _dataGrid = new SfDataGrid
            {
                AutoGenerateColumns = false,
                FilterRowPosition = Syncfusion.UI.Xaml.Grid.FilterRowPosition.FixedTop,
                AllowSorting = true,
                SelectionMode = GridSelectionMode.Single,
                NavigationMode = Syncfusion.UI.Xaml.Grid.NavigationMode.Cell,
                ColumnSizer = GridLengthUnitType.Star,
                AllowEditing = true,
                IsReadOnly = false,
                EditTrigger =Syncfusion.UI.Xaml.Grid.EditTrigger.OnTap,
                AddNewRowPosition = AddNewRowPosition.FixedTop,
                AddNewRowText = "Click here to add new material...",
                AllowDeleting = true,
                GridCopyOption = GridCopyOption.CopyData,
                ShowRowHeader = true,

                // KEY STYLING PROPERTIES FOR BORDERS AND HIGHLIGHTING
                HeaderRowHeight = 28,
                RowHeight = 26,
                AlternatingRowStyle = null, // Disable alternating row colors

                // Custom styling for cell editing mode
                CurrentCellBorderThickness = new Thickness(1),
                CurrentCellBorderBrush = new SolidColorBrush(Colors.DodgerBlue),
            };


            // Define columns
            _dataGrid.Columns.Add(new GridNumericColumn
            {
                MappingName = "ID",
                HeaderText = "ID",
                TextAlignment=TextAlignment.Center,
                AllowEditing = true,
                NumberDecimalDigits = 0
            });


            _dataGrid.Columns.Add(new GridTextColumn
            {
                MappingName = "MaterialTypeCode",
                HeaderText = "Type",
                TextAlignment = TextAlignment.Center,
                AllowSorting = true,
                AllowEditing = true
            });

            _dataGrid.Columns.Add(new GridTextColumn
            {
                MappingName = "NumberOfElements",
                HeaderText = "# Elem.",
                TextAlignment = TextAlignment.Center,
                AllowSorting = true,
                AllowEditing = true
            });

            // The dimension columns show two decimals, while the ID column uses zero, so IDs
            // display as whole numbers.
            _dataGrid.Columns.Add(new GridNumericColumn
            {
                MappingName = "Height",
                HeaderText = "Height",
                AllowSorting = true,
                AllowEditing = true,
                NumberDecimalDigits = 2
            });

            _dataGrid.Columns.Add(new GridNumericColumn
            {
                MappingName = "Width",
                HeaderText = "Width",
                AllowSorting = true,
                AllowEditing = true,
                NumberDecimalDigits = 2
            });

            _dataGrid.Columns.Add(new GridNumericColumn
            {
                MappingName = "WebThickness",
                HeaderText = "Web",
                AllowSorting = true,
                AllowEditing = true,
                NumberDecimalDigits = 2
            });

            _dataGrid.Columns.Add(new GridNumericColumn
            {
                MappingName = "FlangeThickness",
                HeaderText = "Flange",
                AllowSorting = true,
                AllowEditing = true,
                NumberDecimalDigits = 2
            });

            // Event handlers
            _dataGrid.AddNewRowInitiating += DataGrid_AddNewRowInitiating;
            // Additions and edits reach the host list only after a row passes validation;
            // deletions reach it before the grid removes the rows.
            _dataGrid.RowValidated += DataGrid_RowValidated;
            _dataGrid.RecordDeleting += DataGrid_RecordDeleting;
            _dataGrid.CurrentCellEndEdit += DataGrid_CurrentCellEndEdit;

            // Create buttons
            var buttonPanel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Right,
                Margin = new Thickness(5)
            };

            _selectButton = new Button
            {
                Content = "Select",
                Width = 75,
                Height = 25,
                Margin = new Thickness(0, 0, 5, 0),
                IsDefault = true
            };
            _selectButton.Click += SelectButton_Click;

            _cancelButton = new Button
            {
                Content = "Cancel",
                Width = 75,
                Height = 25,
                IsCancel = true
            };
            _cancelButton.Click += CancelButton_Click;

            buttonPanel.Children.Add(_selectButton);
            buttonPanel.Children.Add(_cancelButton);

            // Create popup content
            var popupContent = new DockPanel();
            // The button panel is docked to the bottom and added first, so the grid, added last,
            // fills the space left above it.
            DockPanel.SetDock(buttonPanel, Dock.Bottom);
            popupContent.Children.Add(buttonPanel);
            popupContent.Children.Add(_dataGrid);

            var popupBorder = new Border
            {
                Background = Brushes.White,
                BorderBrush = new SolidColorBrush(Color.FromRgb(100, 100, 100)),
                BorderThickness = new Thickness(1),
                Child = popupContent,
                Effect = new DropShadowEffect { BlurRadius = 10, ShadowDepth = 3, Opacity = 0.3 }
            };

            // Create popup
            _popup = new Popup
            {
                Child = popupBorder,
                StaysOpen = true,
                Placement = PlacementMode.Bottom,
                PlacementTarget = this,
                Width = 550,
                Height = 350,
                AllowsTransparency = true
            };
            // Opening selects the current material; closing removes the outside-click handler that
            // opening installed.
            _popup.Opened += Popup_Opened;
            _popup.Closed += Popup_Closed;
        }

        /// <summary>
        /// The grid gets a new ObservableCollection over the same Material objects. Cell edits in
        /// the grid therefore change the host's objects directly, while adding or removing grid
        /// rows does not change the host list until the handlers below act. A null list makes the
        /// ObservableCollection constructor throw. Each call replaces both collections and the
        /// grid's ItemsSource.
        /// </summary>
        public void SetMaterials(List<Material> materials)
        {
            _originalMaterials = materials;
            _materials = new ObservableCollection<Material>(materials);
            if (_dataGrid != null)
            {
                _dataGrid.ItemsSource = _materials;
            }
            // Resolves the current ID against the new list, so an ID bound before the materials
            // arrived, such as 7, now shows material 7.
            UpdateDisplayFromID(SelectedMaterialID);
        }

        private void Popup_Opened(object sender, EventArgs e)
        {
            // Deferred to Loaded priority so the grid has laid out its rows before it is focused,
            // selected and scrolled.
            _dataGrid?.Dispatcher.BeginInvoke(new Action(() =>
            {
                _dataGrid?.Focus();

                // Select the current item and scroll it into view
                var selectedMaterial = _materials.FirstOrDefault(m => m.ID == SelectedMaterialID);
                if (selectedMaterial != null)
                {
                    _dataGrid.SelectedItem = selectedMaterial;
                    int index = _materials.IndexOf(selectedMaterial);
                    if (index >= 0)
                    {
                        // Shifts the collection index by one to get a grid row index: the third
                        // material (index 2) is scrolled to row 3.
                        _dataGrid.ScrollInView(new RowColumnIndex(index + 1, 0));
                    }
                }
            }), System.Windows.Threading.DispatcherPriority.Loaded);

            // Paired with the removal in Popup_Closed, so each open adds exactly one handler and
            // each close removes it.
            Mouse.AddPreviewMouseDownHandler(Application.Current.MainWindow, OnPreviewMouseDown);
        }


        private void Popup_Closed(object sender, EventArgs e)
        {
            // Closed also fires when ClosePopup sets IsOpen to false, so the flag ends false on
            // every path.
            _isPopupOpen = false;
            Mouse.RemovePreviewMouseDownHandler(Application.Current.MainWindow, OnPreviewMouseDown);
        }

        /// <summary>
        /// Closes the popup only for presses outside both the popup's content and this control.
        /// Presses on this control are left to the summary and arrow handlers; closing here as well
        /// would let the press close the popup and the following mouse-up reopen it.
        /// </summary>
        private void OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (_popup == null || !_popup.IsOpen) return;

            var popupChild = _popup.Child as FrameworkElement;
            if (popupChild != null)
            {
                var position = e.GetPosition(popupChild);
                var bounds = new Rect(0, 0, popupChild.ActualWidth, popupChild.ActualHeight);

                if (!bounds.Contains(position))
                {
                    // Check if click was on this control
                    var toggleButtonBounds = new Rect(0, 0, ActualWidth, ActualHeight);
                    var toggleButtonPosition = e.GetPosition(this);

                    if (!toggleButtonBounds.Contains(toggleButtonPosition))
                    {
                        ClosePopup();
                    }
                }
            }
        }

        /// <summary>
        /// Fills the new row before the user types. The ID is one above the highest in the grid's
        /// collection: with IDs 3, 8 and 5 the new row gets 9, and with an empty grid it gets 1.
        /// NumberOfElements is left as the new object had it.
        /// </summary>
        private void DataGrid_AddNewRowInitiating(object sender, AddNewRowInitiatingEventArgs e)
        {
            if (e.NewObject is Material material)
            {
                int newId = _materials.Any() ? _materials.Max(m => m.ID) + 1 : 1;
                material.ID = newId;
                material.MaterialTypeCode = "NEW";
                material.Width = 0;
                material.Height = 0;
                material.WebThickness = 0;
                material.FlangeThickness = 0;
            }
        }

        private void DataGrid_RowValidated(object sender, RowValidatedEventArgs e)
        {
            var rowData = e.RowData;
            if (rowData is Material editedMaterial)
            {
                // Rows are matched to the host's list by object, so a row found there counts as an
                // edit and an unknown row counts as an addition. Changing the ID cell keeps the
                // row matched to its own entry.
                var originalMaterial = _originalMaterials.FirstOrDefault(m => ReferenceEquals(m, editedMaterial));

                if (originalMaterial == null)
                {
                    // A row unknown to the host list is appended to that list before listeners are
                    // told of it.
                    _originalMaterials.Add(editedMaterial);
                    MaterialAdded?.Invoke(this, new MaterialAddedEventArgs(editedMaterial));
                }
                else
                {
                    CopyMaterialProperties(editedMaterial, originalMaterial);
                    // Raised for any validated row already in the host list, whether or not a cell
                    // value changed.
                    MaterialModified?.Invoke(this, new MaterialModifiedEventArgs(editedMaterial));
                }
            }
        }

        /// <summary>
        /// Answering No cancels the whole deletion, so no rows are removed and no events are
        /// raised.
        /// </summary>
        private void DataGrid_RecordDeleting(object sender, RecordDeletingEventArgs e)
        {
            if (MessageBox.Show("Are you sure you want to delete this material?", "Confirm Delete",
                MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
            {
                e.Cancel = true;
                return;
            }

            foreach (var item in e.Items)
            {
                if (item is Material material)
                {
                    // Rows are matched to the host list by ID here, not by reference as in
                    // DataGrid_RowValidated. Only the first host entry with that ID is removed. A
                    // row whose ID is not in the host list is still deleted from the grid but
                    // raises no event.
                    var originalMaterial = _originalMaterials.FirstOrDefault(m => m.ID == material.ID);
                    if (originalMaterial != null)
                    {
                        _originalMaterials.Remove(originalMaterial);
                        // Listeners receive only the ID, because the row is about to leave the
                        // grid.
                        MaterialDeleted?.Invoke(this, new MaterialDeletedEventArgs(material.ID));
                    }
                }
            }
        }

        private void DataGrid_CurrentCellEndEdit(object sender, CurrentCellEndEditEventArgs e)
        {
        }

        private void DescBorder_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            TogglePopup();
            // Marked handled so the click is not also processed further up the element tree.
            e.Handled = true;
        }

        private void DropDownButton_Click(object sender, MouseButtonEventArgs e)
        {
            TogglePopup();
            e.Handled = true;
        }

        private void SelectButton_Click(object sender, RoutedEventArgs e)
        {
            if (_dataGrid?.SelectedItem is Material selectedMaterial)
            {
                SelectedMaterialID = selectedMaterial.ID;
                // Refreshed directly because the property callback does not run when the ID is
                // unchanged, yet the selected row's values may have been edited in the grid. With
                // no selected row, the popup just closes and the ID stays as it was.
                UpdateDisplay(selectedMaterial);
            }
            ClosePopup();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            ClosePopup();
        }

        private void TogglePopup()
        {
            if (_popup == null) return;

            // Reads the private flag rather than the popup's IsOpen, so the flag decides whether a
            // click opens or closes the popup.
            if (_isPopupOpen)
            {
                ClosePopup();
            }
            else
            {
                OpenPopup();
            }
        }

        private void OpenPopup()
        {
            if (_popup == null) return;

            _isPopupOpen = true;
            _popup.IsOpen = true;
        }

        private void ClosePopup()
        {
            if (_popup == null) return;

            _popup.IsOpen = false;
            _isPopupOpen = false;
        }

        private void UpdateDisplayFromID(int materialID)
        {
            // Looks in the grid's collection, so rows added in the grid can be shown; an unknown
            // ID shows the placeholder.
            var material = _materials.FirstOrDefault(m => m.ID == materialID);
            UpdateDisplay(material);
        }

        private void UpdateDisplay(Material material)
        {
            // Returns early if the text blocks are missing; BuildVisualTree creates them in the
            // constructor.
            if (_idTextBlock == null || _descriptionTextBlock == null) return;

            if (material != null)
            {
                _idTextBlock.Text = material.ID.ToString();
                _descriptionTextBlock.Text = GetFirst4Parameters(material);

                // The tooltip shows the fuller type-specific description, while the cell shows the
                // compact summary.
                ToolTip = GetFullMaterialDescription(material);
            }
            else
            {
                _idTextBlock.Text = " ";
                _descriptionTextBlock.Text = "Select material...";
                ToolTip = null;
            }
        }

        /// <summary>
        /// Uses flange thickness unless it is zero, then web thickness, and adds a count prefix
        /// only for more than one element. With 2 elements, code X, width 3, height 4, flange 0 and
        /// web 0.25, the result is "2 X | 3 x 4 x 0.25".
        /// </summary>
        private string GetFirst4Parameters(Material material)
        {
            var thickness = material.FlangeThickness == 0 ? material.WebThickness : material.FlangeThickness;
            string elementCountPrefix = material.NumberOfElements > 1 ? $"{material.NumberOfElements} " : "";
            return $"{elementCountPrefix}{material.MaterialTypeCode} | {material.Width} x {material.Height} x {thickness}";
        }


        /// <summary>
        /// Formats by MaterialType with the same thickness fallback and count prefix. A bar shows
        /// its height, or its width if the height is zero. A plate shows height, width and
        /// thickness. A wide flange shows height, width, web and flange. A pipe shows height, then
        /// width, or thickness if the width is zero. Other types show their ID.
        /// </summary>
        private string GetFullMaterialDescription(Material material)
        {
            var thickness = material.FlangeThickness == 0 ? material.WebThickness : material.FlangeThickness;
            string elementCountPrefix = material.NumberOfElements > 1 ? $"{material.NumberOfElements} " : "";

            switch (material.MaterialType)
            {
                case MaterialType.Bar:
                    return $"{elementCountPrefix}{material.MaterialTypeCode} {(material.Height == 0 ? material.Width : material.Height)}";
                case MaterialType.Plate:
                    return $"{elementCountPrefix}{material.MaterialTypeCode} {material.Height}x{material.Width}x{thickness}";
                case MaterialType.WideFlange:
                    return $"{elementCountPrefix}{material.MaterialTypeCode} {material.Height}x{material.Width}x{material.WebThickness}x{material.FlangeThickness}";
                case MaterialType.Pipe:
                    return $"{elementCountPrefix}{material.MaterialTypeCode} {material.Height}x{(material.Width == 0 ? thickness : material.Width)}";
                default:
                    return $"{elementCountPrefix}{material.MaterialTypeCode} ID:{material.ID}";
            }
        }

        /// <summary>
        /// Copies the type and the four dimensions; ID and NumberOfElements are not copied.
        /// </summary>
        private void CopyMaterialProperties(Material source, Material target)
        {
            target.MaterialTypeCode = source.MaterialTypeCode;
            target.MaterialType = source.MaterialType;
            target.Width = source.Width;
            target.Height = source.Height;
            target.WebThickness = source.WebThickness;
            target.FlangeThickness = source.FlangeThickness;
        }

        /// <summary>
        /// Raised from the grid handlers after the host list has already been updated.
        /// </summary>
        public event EventHandler<MaterialAddedEventArgs> MaterialAdded;
        public event EventHandler<MaterialModifiedEventArgs> MaterialModified;
        public event EventHandler<MaterialDeletedEventArgs> MaterialDeleted;

        private UIElement _content;

        /// <summary>
        /// Set from BuildVisualTree; the setter makes the element a visual and logical child so WPF
        /// renders it and routes input through it.
        /// </summary>
        public UIElement Content
        {
            get { return _content; }
            set
            {
                _content = value;
                AddVisualChild(value);
                AddLogicalChild(value);
            }
        }

        /// <summary>
        /// Reports exactly one visual child once content is set, in place of any template child
        /// from the base Control.
        /// </summary>
        protected override int VisualChildrenCount => _content != null ? 1 : 0;
        protected override Visual GetVisualChild(int index)
        {
            if (index == 0 && _content != null)
                return _content;
            throw new ArgumentOutOfRangeException("index");
        }

        /// <summary>
        /// Sizes the control to whatever its content asks for within the available space.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            if (_content != null)
            {
                _content.Measure(availableSize);
                return _content.DesiredSize;
            }
            return base.MeasureOverride(availableSize);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            // Gives the content the whole final rectangle, so the grid stretches with the control.
            _content?.Arrange(new Rect(finalSize));
            return finalSize;
        }
    }
}
