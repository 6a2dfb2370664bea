/*
 * Supplies a property-grid editor that shows a material picker control and binds its selected
 * material ID to the edited property's value. Create builds the control and keeps it. Attach then
 * loads the materials offered by the selected grid item and sets up a two-way binding. Detach
 * drops both the control and the list, so Create must run again before the next Attach.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Data;
using LANNENIA.Core.Models;
using LANNENIA.Rendering.ViewModels;
using Syncfusion.Windows.PropertyGrid;

namespace LANNENIA.Rendering.Views
{
    public class MaterialCompositeEditorDataGrid : ITypeEditor
    {
        /// <summary>
        /// Only one control is held at a time; each Create call replaces it.
        /// </summary>
        private MaterialCompositeControl _compositeControl;
        private List<Material> _materials = new List<Material>();

        public void Attach(PropertyViewItem property, PropertyItem info)
        {
            // Returns early if Create has not run since the last Detach, leaving the control
            // without materials or binding.
            if (_compositeControl == null || info == null) return;

            var gridItem = info.SelectedObject;
            _materials = GetAvailableMaterials(gridItem);
            _compositeControl.SetMaterials(_materials);
            
            // PropertyChanged as the trigger pushes every selection change back to the grid value
            // at once, not only when focus leaves.
            var binding = new Binding("Value")
            {
                Source = info,
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            };
            _compositeControl.SetBinding(MaterialCompositeControl.SelectedMaterialIDProperty, binding);
        }

        public void Detach(PropertyViewItem property)
        {
            _compositeControl = null;
            _materials = new List<Material>();
        }

        public object Create(PropertyInfo propertyInfo)
        {
            _compositeControl = new MaterialCompositeControl();
            return _compositeControl;
        }

        public object Create(System.ComponentModel.PropertyDescriptor propertyDescriptor)
        {
            _compositeControl = new MaterialCompositeControl();
            return _compositeControl;
        }

        public bool ShouldPropertyGridTryToHandleKeyDown(Key key)
        {
            // Returning false keeps Space, paging, Home/End and arrow keys for the control's own
            // navigation. Tab, Enter, Escape and any other key return true.
            switch (key)
            {
                case Key.Tab:
                case Key.Enter:
                case Key.Escape:
                    return true;
                case Key.Space:
                case Key.PageUp:
                case Key.PageDown:
                case Key.End:
                case Key.Home:
                case Key.Left:
                case Key.Up:
                case Key.Right:
                case Key.Down:
                    return false;
                default:
                    return true;
            }
        }

        private List<Material> GetAvailableMaterials(object gridItem)
        {
            // A null object or any type outside PropertyGridItemBase yields an empty list, so the
            // picker shows no materials.
            if (gridItem is PropertyGridItemBase baseItem)
            {
                return baseItem.GetAvailableMaterials();
            }
            return new List<Material>();
        }
    }
}
