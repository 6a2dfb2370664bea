using System;
using System.Collections.Generic;
using System.ComponentModel;
using LANNENIA.Core.Models;
using LANNENIA.Core.Enums;

namespace LANNENIA.Rendering.ViewModels
{
    /// <summary>
    /// The numeric prefix on each category name makes alphabetical category sorting show the groups
    /// in this order.
    /// </summary>
    public class ShroudPropertyGridItem : PropertyGridItemBase
    {
        /// <summary>
        /// Live model instance: every setter writes straight into it, and GetOriginalObject hands
        /// back this same object.
        /// </summary>
        private readonly Shroud _shroud;
        /// <summary>
        /// Held by reference as passed in, so later changes to the caller's list show up through
        /// GetAvailableMaterials.
        /// </summary>
        private readonly List<Material> _availableMaterials;

        public ShroudPropertyGridItem(Shroud shroud, List<Material> materials, UnitSystem units)
            : base(units)
        {
            _shroud = shroud;
            // A null materials argument becomes an empty list, so GetAvailableMaterials never
            // returns null.
            _availableMaterials = materials ?? new List<Material>();
        }

        [Category("0 - Member Type")]
        [DisplayName("Member Type")]
        [Description("Type of structural element")]
        [ReadOnly(true)]
        public string MemberType => "Shroud";

        [Category("1 - Elevations")]
        [DisplayName("Elevation Bottom")]
        [Description("Bottom elevation of the shroud (ft / m)")]
        public float ElevationBottom
        {
            get => _shroud.ElevationBottom;
            // The model is updated before the notification is raised, so a listener that reads the
            // getter in response already sees the new value; the value is stored exactly as given.
            set { _shroud.ElevationBottom = value; OnPropertyChanged("ElevationBottom"); }
        }

        [Category("1 - Elevations")]
        [DisplayName("Elevation Top")]
        [Description("Top elevation of the shroud (ft / m)")]
        public float ElevationTop
        {
            get => _shroud.ElevationTop;
            set { _shroud.ElevationTop = value; OnPropertyChanged("ElevationTop"); }
        }

        [Category("2 - Geometry")]
        [DisplayName("Number of Sides")]
        [Description("Number of polygon sides (e.g. 4 = square, 8 = octagon, 16 = near-circle)")]
        public int Sides
        {
            get => _shroud.Sides;
            // Same pattern as the elevations: direct write to the shroud, then a notification
            // carrying the property's own name.
            set { _shroud.Sides = value; OnPropertyChanged("Sides"); }
        }

        [Category("2 - Geometry")]
        [DisplayName("Outer Diameter (vertex-to-vertex)")]
        [Description("Tip-to-tip outer diameter of the polygon (ft / m)")]
        public float Diameter
        {
            get => _shroud.Diameter;
            set { _shroud.Diameter = value; OnPropertyChanged("Diameter"); }
        }

        [Category("2 - Geometry")]
        [DisplayName("Wall Thickness")]
        [Description("Radial wall thickness of the polygonal pipe (ft / m)")]
        public float Thickness
        {
            get => _shroud.Thickness;
            set { _shroud.Thickness = value; OnPropertyChanged("Thickness"); }
        }

        [Category("2 - Geometry")]
        [DisplayName("Orientation (deg)")]
        [Description("Rotation of the polygon around the vertical axis — 0° = vertex pointing North")]
        public float Orientation
        {
            get => _shroud.Orientation;
            set { _shroud.Orientation = value; OnPropertyChanged("Orientation"); }
        }

        [Category("3 - Material")]
        [DisplayName("Material ID")]
        [Description("Material assigned to the shroud")]
        public int MaterialID
        {
            get => _shroud.MaterialID;
            // Stores only the integer; the selectable materials are exposed separately through
            // GetAvailableMaterials.
            set { _shroud.MaterialID = value; OnPropertyChanged("MaterialID"); }
        }

        public override List<Material> GetAvailableMaterials() => _availableMaterials;

        public override object GetOriginalObject() => _shroud;

        /// <summary>
        /// Deliberately empty, because each setter has already written its value into the shroud,
        /// leaving nothing pending to commit.
        /// </summary>
        public override void ApplyChanges() { /* handled via bindings */ }
    }
}
