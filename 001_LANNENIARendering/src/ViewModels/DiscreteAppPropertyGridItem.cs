/*
 * Exposes one discrete appurtenance to a property grid as a set of editable properties that read
 * from and write straight into the wrapped DiscreteApp model. Each setter stores the new value on
 * the model at once and then passes the property name to the base OnPropertyChanged, so the model
 * stays current and ApplyChanges has nothing left to do. The material is kept on the model as text
 * but shown here as an integer ID, picked from the list that GetAvailableMaterials returns. The
 * reference point label comes from the format number given at construction.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using LANNENIA.Core.Enums;
using LANNENIA.Core.Models;
using LANNENIA.Rendering.Builders;

namespace LANNENIA.Rendering.ViewModels
{
    public class DiscreteAppPropertyGridItem : PropertyGridItemBase
    {
        /// <summary>
        /// The model being edited; every editable property below reads and writes this object
        /// directly.
        /// </summary>
        private readonly DiscreteApp _discreteApp;
        private readonly List<Material> _availableMaterials;
        private readonly UnitSystem _units;
        /// <summary>
        /// Decides the ReferencePoint text and stays fixed for the life of this item.
        /// </summary>
        private readonly int _discreteAppurtenanceFormat;

        /// <summary>
        /// discreteAppurtenanceFormat defaults to 0, which shows the reference point as Center. No
        /// argument is checked, so a null discreteApp is stored as given and throws
        /// NullReferenceException on the first property that reads it.
        /// </summary>
        public DiscreteAppPropertyGridItem(
            DiscreteApp discreteApp,
            List<Material> materials,
            UnitSystem units, int discreteAppurtenanceFormat = 0) : base(units)
        {
            _discreteApp = discreteApp;
            _availableMaterials = materials;
            _discreteAppurtenanceFormat = discreteAppurtenanceFormat;
        }

        /// <summary>
        /// The number prefixes on the category names set their order in the grid, which sorts
        /// categories alphabetically, so "0 - Member Type" comes first.
        /// </summary>
        [Category("0 - Member Type")]
        [DisplayName("Member Type")]
        [Description("Type of structural member")]
        [ReadOnly(true)]
        public MemberType MemberType => MemberType.DiscreteApp;

        /// <summary>
        /// Only format 1 gives "End Point"; 0 and any other value, such as 2 or -1, give "Center".
        /// </summary>
        [Category("0 - Member Type")]
        [DisplayName("Reference Point")]
        [Description("Location reference point: 0 = Center of appurtenance, 1 = End point of appurtenance")]
        [ReadOnly(true)]
        public string ReferencePoint => (_discreteAppurtenanceFormat == 1) ? ("End Point") : ("Center");


        // Basic Properties
        [Category("1 - Basic Properties")]
        [DisplayName("Group ID")]
        [Description("Group identifier")]
        public int GroupID
        {
            get => _discreteApp.GroupID;
            // Writes through without comparing to the old value, so setting the same number again
            // still raises a change notification; every float setter below behaves the same way.
            set
            {
                _discreteApp.GroupID = value;
                OnPropertyChanged("GroupID");
            }
        }

        [Category("1 - Basic Properties")]
        [DisplayName("Elevation")]
        [Description("Vertical position (ft/m)")]
        public float Elevation
        {
            get => _discreteApp.Elevation;
            set
            {
                _discreteApp.Elevation = value;
                OnPropertyChanged("Elevation");
            }
        }

        [Category("1 - Basic Properties")]
        [DisplayName("Length")]
        [Description("Length of discrete appurtenance (ft/m)")]
        public float Length
        {
            get => _discreteApp.Length;
            set
            {
                _discreteApp.Length = value;
                OnPropertyChanged("Length");
            }
        }

        // Location Properties
        [Category("2 - Location")]
        [DisplayName("Distance")]
        [Description("Distance from tower center (ft/m)")]
        public float LocationDistance
        {
            get => _discreteApp.LocationDistance;
            set
            {
                _discreteApp.LocationDistance = value;
                OnPropertyChanged("LocationDistance");
            }
        }

        [Category("2 - Location")]
        [DisplayName("Azimuth")]
        [Description("Direction from North (degrees)")]
        public float LocationAzimuth
        {
            get => _discreteApp.LocationAzimuth;
            set
            {
                _discreteApp.LocationAzimuth = value;
                OnPropertyChanged("LocationAzimuth");
            }
        }

        // Orientation Properties
        [Category("3 - Orientation")]
        [DisplayName("Horizontal")]
        [Description("Horizontal rotation (degrees)")]
        public float OrientationHorizontal
        {
            get => _discreteApp.OrientationHorizontal;
            set
            {
                _discreteApp.OrientationHorizontal = value;
                OnPropertyChanged("OrientationHorizontal");
            }
        }

        [Category("3 - Orientation")]
        [DisplayName("Vertical")]
        [Description("Vertical tilt (degrees)")]
        public float OrientationVertical
        {
            get => _discreteApp.OrientationVertical;
            set
            {
                _discreteApp.OrientationVertical = value;
                OnPropertyChanged("OrientationVertical");
            }
        }

        [Category("3 - Orientation")]
        [DisplayName("Roll")]
        [Description("Roll angle (degrees)")]
        public float OrientationRoll
        {
            get => _discreteApp.OrientationRoll;
            set
            {
                _discreteApp.OrientationRoll = value;
                OnPropertyChanged("OrientationRoll");
            }
        }

        // Additional Properties
        [Category("4 - Additional Properties")]
        [DisplayName("Ka Factor")]
        [Description("Aerodynamic shape factor")]
        public float Ka
        {
            get => _discreteApp.Ka;
            set
            {
                _discreteApp.Ka = value;
                OnPropertyChanged("Ka");
            }
        }

        /// <summary>
        /// Returns the list passed to the constructor itself, not a copy, so later changes to that
        /// list show up here.
        /// </summary>
        public override List<Material> GetAvailableMaterials() => _availableMaterials;

        // Material
        [Category("5 - Material")]
        [DisplayName("Material")]
        [Description("Material properties")]
        public int DiscreteAppMaterialID
        {
            get
            {
                // The ID is stored as text. "12" reads as 12, while null, empty, non-numeric or
                // out-of-range text reads as 0, so 0 also stands for an unreadable value.
                if (int.TryParse(_discreteApp.MaterialIDString, out int id))
                    return id;
                return 0;
            }
            set
            {
                // Compared as text so that an unchanged ID raises no notification. Stored text
                // "007" reads as 7, but setting 7 rewrites it as "7" and does notify.
                string newIDString = value.ToString();
                if (_discreteApp.MaterialIDString != newIDString)
                {
                    _discreteApp.MaterialIDString = newIDString;
                    OnPropertyChanged("DiscreteAppMaterialID");
                }
            }
        }

        // Interface Implementation
        public override object GetOriginalObject() => _discreteApp;

        /// <summary>
        /// Since the setters have already changed the model, skipping this call does not undo any
        /// edit.
        /// </summary>
        public override void ApplyChanges()
        {
            // Changes are applied directly through the wrapper properties
        }
    }
}
