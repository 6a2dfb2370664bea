/*
 * Base class for the property grid wrappers: it records the unit system chosen at construction,
 * raises PropertyChanged for subclass setters, and supplies an empty material list by default.
 */
using LANNENIA.Core.Enums;
using LANNENIA.Core.Models;
using System.Collections.Generic;
using System.ComponentModel;

namespace LANNENIA.Rendering.ViewModels
{
    /// <summary>
    /// Base class for all property grid selectable items
    /// </summary>
    public abstract class PropertyGridItemBase : INotifyPropertyChanged
    {
        private UnitSystem _units;


        public abstract object GetOriginalObject();
        public abstract void ApplyChanges();

        public event PropertyChangedEventHandler PropertyChanged;

        string smallunit = "in";
        string largeunit = "ft";
        protected PropertyGridItemBase(UnitSystem units)
        {

            _units = units;
            // Imperial selects in and ft; any other UnitSystem value selects mm and m.
            if (_units == UnitSystem.Imperial)
            {
                smallunit = "in";
                largeunit = "ft";
            }
            else
            {
                smallunit = "mm";
                largeunit = "m";
            }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            // The null-conditional invoke skips raising the event when no handler is attached.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Returns the list of materials available for material dropdowns
        /// </summary>
        public virtual List<Material> GetAvailableMaterials()
        {
            // Each call returns a new empty list.
            return new List<Material>();
        }
    }


}
