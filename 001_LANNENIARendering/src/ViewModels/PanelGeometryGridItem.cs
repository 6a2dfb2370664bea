/*
 * Presents one tower panel and its mast material assignment as a single property grid item.
 * Geometry values are read from and written to the wrapped PanelGeometry. The three material IDs
 * and the read-only material elevation range come from the separate MastMaterial object, and
 * setting an ID also links the matching Material from the supplied list. GetOriginalObject returns
 * only the panel, so code that needs the material assignment must call GetMastMaterial. Every
 * setter writes to the model at once and reports the property by name, so ApplyChanges does no
 * work.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LANNENIA.Core.Models;
using LANNENIA.Core.Enums;
using System.ComponentModel;

namespace LANNENIA.Rendering.ViewModels
{
    public class PanelGeometryGridItem : PropertyGridItemBase
    {
        public UnitSystem _units;

        private readonly PanelGeometry _panel;
        /// <summary>
        /// Source of every value in categories 4 and 5; those properties read and write this
        /// object, not the panel.
        /// </summary>
        private readonly MastMaterial _mastMaterial;
        private readonly List<Material> _availableMaterials;

        /// <summary>
        /// No argument is checked. A null mastMaterial throws NullReferenceException only when a
        /// material property is read or written.
        /// </summary>
        public PanelGeometryGridItem(
            PanelGeometry panel,
            MastMaterial mastMaterial,
            List<Material> materials, UnitSystem units) : base(units)
        {
            _panel = panel;
            _mastMaterial = mastMaterial;
            _availableMaterials = materials;
        }

        /// <summary>
        /// Browsable(false) hides this from the grid, but code can still read it; it is the same
        /// list that GetAvailableMaterials returns.
        /// </summary>
        [Browsable(false)]
        public List<Material> AvailableMaterials
        {
            get => _availableMaterials;
        }

        // Panel Geometry Properties
        [Category("1 - Panel Geometry")]
        [DisplayName("Panel Type")]
        [Description("Type of panel structure")]
        public PanelType Type
        {
            get => _panel.Type;
            // The geometry setters store the value without comparing to the old one, so entering
            // the same value again still notifies.
            set
            {
                _panel.Type = value;
                OnPropertyChanged("Type");
            }
        }

        [Category("1 - Panel Geometry")]
        [DisplayName("Number of Legs")]
        [Description("Number of legs in this panel")]
        public int NumberLegs
        {
            get => _panel.NumberLegs;
            set
            {
                _panel.NumberLegs = value;
                OnPropertyChanged("NumberLegs");
            }
        }

        [Category("1 - Panel Geometry")]
        [DisplayName("Sub Divide")]
        [Description("Number of subdivisions")]
        public int SubDivide
        {
            get => _panel.SubDivide;
            set
            {
                _panel.SubDivide = value;
                OnPropertyChanged("SubDivide");
            }
        }

        [Category("2 - Elevation")]
        [DisplayName("Elevation Bottom")]
        [Description("Bottom elevation of panel (ft/m)")]
        public float ElevationBottom
        {
            get => _panel.ElevationBottom;
            set
            {
                _panel.ElevationBottom = value;
                OnPropertyChanged("ElevationBottom");
            }
        }

        [Category("2 - Elevation")]
        [DisplayName("Elevation Top")]
        [Description("Top elevation of panel (ft/m)")]
        public float ElevationTop
        {
            get => _panel.ElevationTop;
            set
            {
                _panel.ElevationTop = value;
                OnPropertyChanged("ElevationTop");
            }
        }

        /// <summary>
        /// ReadOnly(true) stops the grid from editing the height, but code can still call the
        /// setter.
        /// </summary>
        [Category("2 - Elevation")]
        [DisplayName("Panel Height")]
        [Description("Height of panel (ft/m)")]
        [ReadOnly(true)]
        public float PanelHeight
        {
            get => _panel.PanelHeight;
            set
            {
                _panel.PanelHeight = value;
                OnPropertyChanged("PanelHeight");
            }
        }

        [Category("3 - Dimensions")]
        [DisplayName("Face Width Bottom")]
        [Description("Face width at bottom (ft/m)")]
        public float FaceWidthBottom
        {
            get => _panel.FaceWidthBottom;
            set
            {
                _panel.FaceWidthBottom = value;
                OnPropertyChanged("FaceWidthBottom");
            }
        }

        [Category("3 - Dimensions")]
        [DisplayName("Face Width Top")]
        [Description("Face width at top (ft/m)")]
        public float FaceWidthTop
        {
            get => _panel.FaceWidthTop;
            set
            {
                _panel.FaceWidthTop = value;
                OnPropertyChanged("FaceWidthTop");
            }
        }

        public override List<Material> GetAvailableMaterials() => _availableMaterials;

        [Category("4 - Material Assignment")]
        [DisplayName("Legs Material ID")]
        [Description("Material for leg members (expandable)")]
        public int MaterialLegsID
        {
            get => _mastMaterial.MaterialLegsID;
            set
            {
                // Only a real change goes on to look up the material and notify.
                if (_mastMaterial.MaterialLegsID != value)
                {
                    _mastMaterial.MaterialLegsID = value;
                    // Links the first material in list order whose ID matches. With IDs 3 and 5 in
                    // the list, setting 5 links material 5, while setting 9 keeps ID 9 and leaves
                    // MaterialLeg null.
                    _mastMaterial.MaterialLeg = _availableMaterials.FirstOrDefault(m => m.ID == value);
                    OnPropertyChanged("MaterialLegsID");
                }
            }
        }

        [Category("4 - Material Assignment")]
        [DisplayName("Diagonal Material")]
        [Description("Material for diagonal members (expandable)")]
        public int MaterialDiagonalID
        {
            get => _mastMaterial.MaterialDiagonalID;
            set
            {
                // Same sequence for diagonals: compare, store the ID, resolve the object, then
                // notify.
                if (_mastMaterial.MaterialDiagonalID != value)
                {
                    _mastMaterial.MaterialDiagonalID = value;
                    _mastMaterial.MaterialDiagonal = _availableMaterials.FirstOrDefault(m => m.ID == value);
                    OnPropertyChanged("MaterialDiagonalID");
                }
            }
        }

        [Category("4 - Material Assignment")]
        [DisplayName("Horizontal Material")]
        [Description("Material for horizontal members (expandable)")]
        public int MaterialHorizontalID
        {
            get => _mastMaterial.MaterialHorizontalID;
            set
            {
                if (_mastMaterial.MaterialHorizontalID != value)
                {
                    _mastMaterial.MaterialHorizontalID = value;
                    _mastMaterial.MaterialHorizontal = _availableMaterials.FirstOrDefault(m => m.ID == value);
                    OnPropertyChanged("MaterialHorizontalID");
                }
            }
        }

        /// <summary>
        /// This elevation range is read from the material object, not from the panel, and is shown
        /// only for context.
        /// </summary>
        [Category("5 - Mast Material Range")]
        [DisplayName("Material Elevation Bottom")]
        [Description("Bottom elevation of material assignment")]
        [ReadOnly( true )]
        public float MaterialElevationBottom => _mastMaterial.ElevationBottom;

        [Category("5 - Mast Material Range")]
        [DisplayName("Material Elevation Top")]
        [Description("Top elevation of material assignment")]
        [ReadOnly(true)]
        public float MaterialElevationTop => _mastMaterial.ElevationTop;

        public override object GetOriginalObject() => _panel;

        /// <summary>
        /// Return the objects passed to the constructor, so edits made through them are also seen
        /// by this item.
        /// </summary>
        public PanelGeometry GetPanelGeometry() => _panel;
        public MastMaterial GetMastMaterial() => _mastMaterial;

        /// <summary>
        /// Skipping this call keeps every edit already written to the panel and the material
        /// assignment.
        /// </summary>
        public override void ApplyChanges()
        {
            // Changes are applied directly
        }
    }
}
