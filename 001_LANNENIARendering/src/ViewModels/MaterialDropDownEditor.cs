using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using LANNENIA.Core.Enums;
using LANNENIA.Core.Models;
using LANNENIA.Rendering.Builders.Monopole;
using Syncfusion.UI.Xaml.Grid;
using Syncfusion.Windows.PropertyGrid;

namespace LANNENIA.Rendering.ViewModels
{
    /// <summary>
    /// Custom property grid editor that displays a multi-column dropdown for material selection.
    /// Displays structured material columns: ID, Type, Width, Height, Thickness
    /// </summary>
    public class MaterialDropDownEditor : ITypeEditor
    {
        /// <summary>
        /// Null until Create runs and again after Detach; Attach and UpdateTooltip do nothing while
        /// it is null.
        /// </summary>
        private SfMultiColumnDropDownControl? _dropDown;
        /// <summary>
        /// Holds the list last handed out by the grid item, not a copy; Detach drops the reference
        /// and leaves the grid item's own list intact.
        /// </summary>
        private List<Material> _materials = new List<Material>();

        /// <summary>
        /// Attaches the editor to the specified property.
        /// </summary>
        /// <param name="property">Property view item</param>
        /// <param name="info">Property item info</param>
        public void Attach(PropertyViewItem property, PropertyItem info)
        {
            // Attach before Create, or with no property info, leaves the editor unbound and
            // without items.
            if (_dropDown == null || info == null) return;

            // Get available materials from the parent object
            object? selectedObject = info.SelectedObject;
            // Each attach reloads the list from the object now being edited, so switching between
            // a section, flange and gusset shows that item's own materials.
            _materials = GetAvailableMaterials(selectedObject);

            // Items must be set before the binding, so the bound ID can resolve to an item in the
            // list.
            _dropDown.ItemsSource = _materials;

            // Bind SelectedValue to the property item (ID is the property value)
            var binding = new Binding
            {
                Source = info,
                Path = new PropertyPath("Value"),
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            };

            // The same control can be attached again, so the old binding is cleared first to keep
            // one source at a time.
            BindingOperations.ClearBinding(_dropDown, SfMultiColumnDropDownControl.SelectedValueProperty);
            // The binding targets the PropertyItem's Value; SelectedValue carries the material
            // ID, not the Material object.
            _dropDown.SetBinding(SfMultiColumnDropDownControl.SelectedValueProperty, binding);

            // Set initial tooltip
            UpdateTooltip();
        }

        /// <summary>
        /// Detaches the editor from the property.
        /// </summary>
        /// <param name="property">Property view item</param>
        public void Detach(PropertyViewItem property)
        {
            if (_dropDown != null)
            {
                // Only the field is cleared; the control and its binding stay with the grid.
                _dropDown = null;
            }

            // Only this editor's reference is replaced; the list instance shared with the grid
            // item is left as it is.
            _materials = new List<Material>();
        }

        /// <summary>
        /// Creates the editor control.
        /// </summary>
        /// <param name="propertyInfo">Property info</param>
        /// <returns>Created editor control</returns>
        public object? Create(PropertyInfo propertyInfo)
        {
            // Each Create replaces the control field, so the last control created is the one
            // Attach binds.
            _dropDown = CreateEditor();
            return _dropDown;
        }

        /// <summary>
        /// Creates the editor control.
        /// </summary>
        /// <param name="propertyDescriptor">Property descriptor</param>
        /// <returns>Created editor control</returns>
        public object? Create(System.ComponentModel.PropertyDescriptor propertyDescriptor)
        {
            _dropDown = CreateEditor();
            return _dropDown;
        }

        /// <summary>
        /// Determines whether the grid should handle the key down event.
        /// </summary>
        /// <param name="key">The key that was pressed</param>
        /// <returns>True if grid should handle, false otherwise</returns>
        public bool ShouldPropertyGridTryToHandleKeyDown(Key key)
        {
            // Tab, Enter and Escape go to the grid so focus moves and edits commit or cancel;
            // arrows, paging and Space stay in the dropdown to move its selection.
            switch (key)
            {
                case Key.Tab:
                case Key.Enter:
                case Key.Escape:
                    return true;

                case Key.Down:
                case Key.End:
                case Key.Home:
                case Key.Left:
                case Key.PageDown:
                case Key.PageUp:
                case Key.Right:
                case Key.Space:
                case Key.Up:
                    return false;

                // Any other key is also left to the grid.
                default:
                    return true;
            }
        }

        /// <summary>
        /// Creates and configures the multi-column dropdown control.
        /// </summary>
        /// <returns>Configured SfMultiColumnDropDownControl</returns>
        private SfMultiColumnDropDownControl CreateEditor()
        {
            // DisplayMember is the ID, so the closed box and typed filtering both work on the
            // material ID, not on a text name.
            var dropDown = new SfMultiColumnDropDownControl
            {
                DisplayMember = "ID",
                ValueMember = "ID",
                AllowAutoComplete = true,
                AllowIncrementalFiltering = true,
                AllowCaseSensitiveFiltering = false,
                PopupHeight = 300,
                PopupWidth = 450,
                MinWidth = 100
            };

            // Configure columns to display structured material properties

            // ID column (numeric, required)
            dropDown.Columns.Add(new GridTextColumn
            {
                MappingName = nameof(Material.ID),
                HeaderText = "ID",
                Width = 60,
                TextAlignment = TextAlignment.Center,
                AllowEditing = false
            });

            // Type column (code like "AZ", "S", "HR", "P", "WF", "C", "MC")
            dropDown.Columns.Add(new GridTextColumn
            {
                MappingName = nameof(Material.MaterialTypeCode),
                HeaderText = "Type",
                Width = 80,
                TextAlignment = TextAlignment.Center,
                AllowEditing = false
            });

            // Width column
            dropDown.Columns.Add(new GridTextColumn
            {
                MappingName = nameof(Material.Width),
                HeaderText = "Width",
                Width = 70,
                AllowEditing = false
            });

            // Height column (only for rectangular bar)
            dropDown.Columns.Add(new GridTextColumn
            {
                MappingName = nameof(Material.Height),
                HeaderText = "Height",
                Width = 70,
                AllowEditing = false
            });

            // Thickness column (web thickness)
            dropDown.Columns.Add(new GridTextColumn
            {
                MappingName = nameof(Material.WebThickness),
                HeaderText = "Thickness",
                Width = 80,
                AllowEditing = false
            });

            return dropDown;
        }

        /// <summary>
        /// Handles selection changed event to update tooltip.
        /// </summary>
        private void DropDown_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateTooltip();
        }

        /// <summary>
        /// Updates the tooltip to show the currently selected material description.
        /// </summary>
        private void UpdateTooltip()
        {
            if (_dropDown == null) return;

            if (_dropDown.SelectedItem is Material selectedMaterial)
            {
                _dropDown.ToolTip = GetMaterialDescription(selectedMaterial);
            }
            else
            {
                _dropDown.ToolTip = "Select a material";
            }
        }

        /// <summary>
        /// Gets a human-readable description for a material.
        /// </summary>
        private string GetMaterialDescription(Material material)
        {
            // A zero flange thickness is read as "not set", and the web thickness is used instead.
            var thickness = material.FlangeThickness == 0 ? material.WebThickness : material.FlangeThickness;

            // Each material type shows only the sizes that apply to it; the channel shows both web
            // and flange thickness, so it does not use the merged value above.
            return material.MaterialType switch
            {
                MaterialType.SolidRound => $"{material.MaterialTypeCode} Ø{material.Width}",
                MaterialType.Bar => $"{material.MaterialTypeCode} {material.Width}×{material.Height}×{thickness}",
                MaterialType.Angle => $"{material.MaterialTypeCode} Ø{material.Width}×{thickness}",
                MaterialType.Channel => $"{material.MaterialTypeCode} {material.Width}×{material.Height}×{material.WebThickness}×{material.FlangeThickness}",
                _ => $"{material.MaterialTypeCode} ID:{material.ID}"
            };
        }

        /// <summary>
        /// Gets available materials from grid item.
        /// </summary>
        /// <param name="gridItem">Grid item object</param>
        /// <returns>List of available materials</returns>
        private List<Material> GetAvailableMaterials(object? gridItem)
        {
            // Objects that are not grid items give an empty list, so the dropdown opens with no
            // rows instead of failing.
            if (gridItem is PropertyGridItemBase pgItem)
            {
                return pgItem.GetAvailableMaterials();
            }

            return new List<Material>();
        }
    }
}
