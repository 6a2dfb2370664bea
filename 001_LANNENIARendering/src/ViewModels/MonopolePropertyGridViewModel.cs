/*
 * Wraps pole section, pole flange and flange gusset model objects so a property grid can edit
 * them. Each settable property reads from, and writes straight back to, the wrapped object, then
 * raises OnPropertyChanged with its own name, so edits reach the model at once. The numbered
 * Category prefixes put the groups in order when sorted as text ("0 - Basic" before "1 -
 * Identification"). Each item keeps the material list it was given and returns that same list from
 * GetAvailableMaterials, which MaterialDropDownEditor.Attach then uses as the dropdown's
 * ItemsSource. Because the setters have already changed the model, ApplyChanges has nothing left
 * to do.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using LANNENIA.Core.Enums;
using LANNENIA.Core.Models;
using LANNENIA.Rendering.Builders.Monopole;

namespace LANNENIA.Rendering.ViewModels
{
    /// <summary>
    /// Property grid item wrapper for pole sections.
    /// </summary>
    public class PoleSectionPropertyGridItem : PropertyGridItemBase
    {
        /// <summary>
        /// The section itself, not a copy; every section-level setter below writes to it directly.
        /// </summary>
        private readonly PoleSection _section;
        /// <summary>
        /// The parent assembly. Elevation and bolt properties are read from and written here, so
        /// any other item wrapping the same assembly instance sees the new value.
        /// </summary>
        private readonly PoleAssembly _assembly;
        /// <summary>
        /// No editable property reads this; it is only passed out through SectionMeshData.
        /// </summary>
        private readonly PoleSectionMeshData _meshData;
        /// <summary>
        /// Returned as-is by GetAvailableMaterials, so items added to the caller's list later also
        /// show up in the material dropdown.
        /// </summary>
        private readonly List<Material> _availableMaterials;
        private readonly UnitSystem _units;

        /// <summary>
        /// Browsable(false) hides the mesh data from the grid while code can still read it from the
        /// item.
        /// </summary>
        [Browsable(false)]
        public PoleSectionMeshData SectionMeshData => _meshData;


        /// <summary>
        /// Initializes a new instance of the <see cref="PoleSectionPropertyGridItem"/> class.
        /// </summary>
        /// <param name="section">The pole section.</param>
        /// <param name="assembly">The parent pole assembly.</param>
        /// <param name="meshData">The section mesh data.</param>
        /// <param name="materials">Available materials.</param>
        /// <param name="units">The unit system.</param>
        public PoleSectionPropertyGridItem(
            PoleSection section,
            PoleAssembly assembly,
            PoleSectionMeshData meshData,
            List<Material> materials,
            UnitSystem units)
            : base(units)
        {
            // Each required argument is checked in order and throws ArgumentNullException with its
            // own name; only the materials list may be null.
            _section = section ?? throw new ArgumentNullException(nameof(section));
            _assembly = assembly ?? throw new ArgumentNullException(nameof(assembly));
            _meshData = meshData ?? throw new ArgumentNullException(nameof(meshData));
            // A null list becomes an empty one, so GetAvailableMaterials never returns null and
            // the dropdown shows no rows instead of failing.
            _availableMaterials = materials ?? new List<Material>();
            _units = units;
        }

        #region 0 - Basic Properties

        /// <summary>
        /// A constant, getter-only value marked ReadOnly, so the grid shows the kind of member but
        /// offers no edit.
        /// </summary>
        [Category("0 - Basic")]
        [DisplayName("Member Type")]
        [Description("Type of structural member")]
        [ReadOnly(true)]
        public string MemberType => "Pole Section";

        #endregion

        #region 1 - Identification Properties

        /// <summary>
        /// Writes the name as given, with no trimming or check, so a null or empty name is stored
        /// as it is.
        /// </summary>
        [Category("1 - Identification")]
        [DisplayName("Section Name")]
        [Description("Name of the pole section")]
        public string SectionName
        {
            get => _section.SectionName;
            set { _section.SectionName = value; OnPropertyChanged(nameof(SectionName)); }
        }

        /// <summary>
        /// Labelled "Material ID" but backed by the section's ID member; writing it replaces
        /// _section.ID.
        /// </summary>
        [Category("1 - Identification")]
        [DisplayName("Material ID")]
        [Description("Material ID for wall thickness lookup")]
        public int PoleMaterialID
        {
            get => _section.ID;
            set { _section.ID = value; OnPropertyChanged(nameof(PoleMaterialID)); }
        }

        #endregion

        #region 2 - Geometry Properties

        /// <summary>
        /// Any int is stored without a check; the description gives 0 as the circular case, and
        /// negative values pass through unchanged.
        /// </summary>
        [Category("2 - Geometry")]
        [DisplayName("Sides")]
        [Description("Number of polygon sides (0 = circular)")]
        public int CrossSides
        {
            get => _section.CrossSides;
            set { _section.CrossSides = value; OnPropertyChanged(nameof(CrossSides)); }
        }

        /// <summary>
        /// The two diameters are set independently and never compared, so a section whose top is
        /// wider than its bottom is accepted.
        /// </summary>
        [Category("2 - Geometry")]
        [DisplayName("Diameter Bottom")]
        [Description("Outer diameter at bottom of section (in/mm)")]
        public float DiameterBottom
        {
            get => _section.DiameterBottom;
            set { _section.DiameterBottom = value; OnPropertyChanged(nameof(DiameterBottom)); }
        }

        [Category("2 - Geometry")]
        [DisplayName("Diameter Top")]
        [Description("Outer diameter at top of section (in/mm)")]
        public float DiameterTop
        {
            get => _section.DiameterTop;
            set { _section.DiameterTop = value; OnPropertyChanged(nameof(DiameterTop)); }
        }

        /// <summary>
        /// Stored as entered; nothing here converts between the ft and m units named in the
        /// description.
        /// </summary>
        [Category("2 - Geometry")]
        [DisplayName("Length")]
        [Description("Section length (ft/m)")]
        public float Length
        {
            get => _section.Length;
            set { _section.Length = value; OnPropertyChanged(nameof(Length)); }
        }

        /// <summary>
        /// Described as applying to polygonal sections, but it is stored whatever the value of
        /// CrossSides.
        /// </summary>
        [Category("2 - Geometry")]
        [DisplayName("Bend Radius")]
        [Description("Corner bend radius for polygonal sections (in/mm)")]
        public float BendRadius
        {
            get => _section.BendRadius;
            set { _section.BendRadius = value; OnPropertyChanged(nameof(BendRadius)); }
        }

        #endregion

        #region 3 - Elevation Properties

        /// <summary>
        /// Lives on the assembly, not on the section, so it is shared by every section of that
        /// assembly.
        /// </summary>
        [Category("3 - Elevation")]
        [DisplayName("Elevation Base")]
        [Description("Base elevation of this assembly (ft/m)")]
        public float ElevationBase
        {
            get => _assembly.ElevationBase;
            set { _assembly.ElevationBase = value; OnPropertyChanged(nameof(ElevationBase)); }
        }

        #endregion

        #region 4 - Flange Reference Properties

        /// <summary>
        /// Holds plain flange numbers; nothing here checks that a flange with that ID exists.
        /// </summary>
        [Category("4 - Flange References")]
        [DisplayName(" Bottom Flange ID")]
        [Description("Bottom flange ID")]
        public int FlangeTypeBottom
        {
            get => _section.FlangeTypeBottom;
            set { _section.FlangeTypeBottom = value; OnPropertyChanged(nameof(FlangeTypeBottom)); }
        }

        [Category("4 - Flange References")]
        [DisplayName("TOP Flange ID")]
        [Description("Top flange ID")]
        public int FlangeTypeTop
        {
            get => _section.FlangeTypeTop;
            set { _section.FlangeTypeTop = value; OnPropertyChanged(nameof(FlangeTypeTop)); }
        }

        /// <summary>
        /// Weld type numbers are stored as given, with no lookup.
        /// </summary>
        [Category("4 - Flange References")]
        [DisplayName("Flange Weld Bottom")]
        [Description("Weld type ID for bottom flange")]
        public int FlangeWeldTypeBottom
        {
            get => _section.FlangeWeldTypeBottom;
            set { _section.FlangeWeldTypeBottom = value; OnPropertyChanged(nameof(FlangeWeldTypeBottom)); }
        }

        [Category("4 - Flange References")]
        [DisplayName("Flange Weld Top")]
        [Description("Weld type ID for top flange")]
        public int FlangeWeldTypeTop
        {
            get => _section.FlangeWeldTypeTop;
            set { _section.FlangeWeldTypeTop = value; OnPropertyChanged(nameof(FlangeWeldTypeTop)); }
        }

        #endregion

        #region 5 - Bolt Properties

        /// <summary>
        /// All bolt values in this group belong to the assembly, so editing them from one section
        /// changes the base bolts for the whole assembly.
        /// </summary>
        [Category("5 - Bolts At Base")]
        [DisplayName("Bolt Number")]
        [Description("Number of bolts")]
        public int BoltNumber
        {
            get => _assembly.BoltNumber;
            set { _assembly.BoltNumber = value; OnPropertyChanged(nameof(BoltNumber)); }
        }

        [Category("5 - Bolts At Base")]
        [DisplayName("Bolt Type")]
        [Description("Bolt type designation")]
        public string BoltType
        {
            get => _assembly.BoltType;
            set { _assembly.BoltType = value; OnPropertyChanged(nameof(BoltType)); }
        }

        /// <summary>
        /// Diameter, strength and tensile area are independent floats; none is derived from another
        /// here.
        /// </summary>
        [Category("5 - Bolts At Base")]
        [DisplayName("Bolt Diameter")]
        [Description("Bolt diameter (in/mm)")]
        public float BoltDiameter
        {
            get => _assembly.BoltDiameter;
            set { _assembly.BoltDiameter = value; OnPropertyChanged(nameof(BoltDiameter)); }
        }

        [Category("5 - Bolts At Base")]
        [DisplayName("Bolt Strength")]
        [Description("Bolt tensile strength (kips/MPa)")]
        public float BoltStrength
        {
            get => _assembly.BoltStrength;
            set { _assembly.BoltStrength = value; OnPropertyChanged(nameof(BoltStrength)); }
        }

        [Category("5 - Bolts At Base")]
        [DisplayName("Tensile Area")]
        [Description("Bolt tensile stress area")]
        public float TensileArea
        {
            get => _assembly.TensileArea;
            set { _assembly.TensileArea = value; OnPropertyChanged(nameof(TensileArea)); }
        }

        /// <summary>
        /// A short, so the range the grid can write back is that of a 16-bit integer.
        /// </summary>
        [Category("5 - Bolts At Base")]
        [DisplayName("Threads")]
        [Description("Number of threads in shear plane")]
        public short Threads
        {
            get => _assembly.Threads;
            set { _assembly.Threads = value; OnPropertyChanged(nameof(Threads)); }
        }

        #endregion

        /// <summary>
        /// Returns the stored list itself; changes made through the returned reference reach this
        /// item's list too.
        /// </summary>
        public override List<Material> GetAvailableMaterials()
        {
            return _availableMaterials;
        }

        /// <summary>
        /// Returns the section and not the assembly; callers that need the assembly use
        /// GetAssembly.
        /// </summary>
        public override object GetOriginalObject()
        {
            return _section;
        }

        /// <summary>
        /// Gets the parent pole assembly.
        /// </summary>
        public PoleAssembly GetAssembly() => _assembly;

        /// <summary>
        /// Setters already write through to the model, so there is nothing to commit here.
        /// </summary>
        public override void ApplyChanges()
        {
            // No additional validation needed for pole sections
        }
    }

    /// <summary>
    /// Property grid item wrapper for pole flanges.
    /// </summary>
    public class PoleFlangePropertyGridItem : PropertyGridItemBase
    {
        /// <summary>
        /// The flange is edited in place, just as the section is above.
        /// </summary>
        private readonly PoleFlange _flange;
        /// <summary>
        /// Set once in the constructor to record whether this item wraps the bottom or the top
        /// flange.
        /// </summary>
        private readonly bool _isBottom;
        private readonly PoleSectionMeshData _meshData;
        private readonly List<Material> _availableMaterials;

        [Browsable(false)]
        public PoleSectionMeshData SectionMeshData => _meshData;

        /// <summary>
        /// Uses the same argument rules as the section item: flange and mesh data are required, and
        /// a null materials list becomes an empty one.
        /// </summary>
        public PoleFlangePropertyGridItem(
            PoleFlange flange,
            bool isBottom,
            PoleSectionMeshData meshData,
            List<Material> materials,
            UnitSystem units)
            : base(units)
        {
            _flange = flange ?? throw new ArgumentNullException(nameof(flange));
            _isBottom = isBottom;
            _meshData = meshData ?? throw new ArgumentNullException(nameof(meshData));
            _availableMaterials = materials ?? new List<Material>();
        }

        #region 0 - Basic Properties

        [Category("0 - Basic")]
        [DisplayName("Member Type")]
        [Description("Type of structural member")]
        [ReadOnly(true)]
        public string MemberType => "Pole Flange";

        #endregion

        #region 1 - Identification Properties

        /// <summary>
        /// Only the flange's own ID changes; section items that hold this number in
        /// FlangeTypeBottom or FlangeTypeTop are not touched by this setter.
        /// </summary>
        [Category("1 - Identification")]
        [DisplayName("Flange ID")]
        [Description("Flange identifier")]
        public int ID
        {
            get => _flange.ID;
            set { _flange.ID = value; OnPropertyChanged(nameof(ID)); }
        }

        /// <summary>
        /// A plain integer type ID edited as a number, not through the material dropdown's list.
        /// </summary>
        [Category("1 - Identification")]
        [DisplayName("Material Type")]
        [Description("Flange material type ID")]
        public int FlangeMaterialType
        {
            get => _flange.MaterialType;
            set { _flange.MaterialType = value; OnPropertyChanged(nameof(FlangeMaterialType)); }
        }

        #endregion

        #region 2 - Dimension Properties

        /// <summary>
        /// Outer and inner diameters are never compared, so an inner diameter larger than the outer
        /// one is stored as entered.
        /// </summary>
        [Category("2 - Dimensions")]
        [DisplayName("Outside Diameter")]
        [Description("Flange outer diameter (in/mm)")]
        public float OuterDiameter
        {
            get => _flange.OuterDiameter;
            set { _flange.OuterDiameter = value; OnPropertyChanged(nameof(OuterDiameter)); }
        }

        [Category("2 - Dimensions")]
        [DisplayName("Inside Diameter")]
        [Description("Flange inner diameter (in/mm)")]
        public float InnerDiameter
        {
            get => _flange.InnerDiameter;
            set { _flange.InnerDiameter = value; OnPropertyChanged(nameof(InnerDiameter)); }
        }

        [Category("2 - Dimensions")]
        [DisplayName("Thickness")]
        [Description("Flange plate thickness (in/mm)")]
        public float Thickness
        {
            get => _flange.Thickness;
            set { _flange.Thickness = value; OnPropertyChanged(nameof(Thickness)); }
        }

        [Category("2 - Dimensions")]
        [DisplayName("Recess")]
        [Description("Flange recess depth")]
        public float Recess
        {
            get => _flange.Recess;
            set { _flange.Recess = value; OnPropertyChanged(nameof(Recess)); }
        }

        #endregion

        #region 3 - Bolt Hole Properties

        /// <summary>
        /// This hole count belongs to the flange and is separate from the assembly's BoltNumber
        /// shown on the section item.
        /// </summary>
        [Category("3 - Bolt Holes")]
        [DisplayName("Bolt Number")]
        [Description("Number of bolt holes")]
        public int BoltNumber
        {
            get => _flange.BoltNumber;
            set { _flange.BoltNumber = value; OnPropertyChanged(nameof(BoltNumber)); }
        }

        [Category("3 - Bolt Holes")]
        [DisplayName("Hole Diameter")]
        [Description("Bolt hole diameter (in/mm)")]
        public float HoleDiameter
        {
            get => _flange.HoleDiameter;
            set { _flange.HoleDiameter = value; OnPropertyChanged(nameof(HoleDiameter)); }
        }

        /// <summary>
        /// A radius, not a diameter; it is stored as entered.
        /// </summary>
        [Category("3 - Bolt Holes")]
        [DisplayName("Bolt Circle Radius")]
        [Description("Radius of bolt circle (in/mm)")]
        public float Radius
        {
            get => _flange.Radius;
            set { _flange.Radius = value; OnPropertyChanged(nameof(Radius)); }
        }

        /// <summary>
        /// The angle is stored as a raw float; nothing here wraps it into a range.
        /// </summary>
        [Category("3 - Bolt Holes")]
        [DisplayName("Start Azimuth")]
        [Description("Starting angle for first bolt hole")]
        public float StartAzimuth
        {
            get => _flange.StartAzimuth;
            set { _flange.StartAzimuth = value; OnPropertyChanged(nameof(StartAzimuth)); }
        }

        #endregion

        #region 4 - Gusset Reference Properties

        /// <summary>
        /// 0 means no gusset, as the description says; the value is not matched against
        /// GussetNumber.
        /// </summary>
        [Category("4 - Gusset References")]
        [DisplayName("Gusset ID")]
        [Description("Gusset type ID (0 = none)")]
        public int GussetID
        {
            get => _flange.GussetID;
            set { _flange.GussetID = value; OnPropertyChanged(nameof(GussetID)); }
        }

        /// <summary>
        /// Any int is accepted, including zero or a negative count.
        /// </summary>
        [Category("4 - Gusset References")]
        [DisplayName("Number of Gussets")]
        [Description("Number of gussets around the flange")]
        public int GussetNumber
        {
            get => _flange.GussetNumber;
            set { _flange.GussetNumber = value; OnPropertyChanged(nameof(GussetNumber)); }
        }

        [Category("4 - Gusset References")]
        [DisplayName("Gusset Start Azimuth")]
        [Description("Starting angle for first gusset")]
        public float GussetStartAzimuth
        {
            get => _flange.GussetStartAzimuth;
            set { _flange.GussetStartAzimuth = value; OnPropertyChanged(nameof(GussetStartAzimuth)); }
        }

        #endregion

        /// <summary>
        /// Returns the same list that was passed to the constructor, or the empty one put in its
        /// place.
        /// </summary>
        public override List<Material> GetAvailableMaterials()
        {
            return _availableMaterials;
        }

        /// <summary>
        /// Gives the flange itself, so callers can reach fields this wrapper does not expose.
        /// </summary>
        public override object GetOriginalObject()
        {
            return _flange;
        }

        /// <summary>
        /// Nothing to commit, because each setter has already updated the flange.
        /// </summary>
        public override void ApplyChanges()
        {
            // No additional validation needed for flanges
        }
    }

    /// <summary>
    /// Property grid item wrapper for flange gussets.
    /// </summary>
    public class FlangeGussetPropertyGridItem : PropertyGridItemBase
    {
        /// <summary>
        /// The gusset is edited in place; this wrapper keeps no copy of its values.
        /// </summary>
        private readonly FlangeGusset _gusset;
        private readonly PoleSectionMeshData _meshData;
        private readonly List<Material> _availableMaterials;

        [Browsable(false)]
        public PoleSectionMeshData SectionMeshData => _meshData;

        /// <summary>
        /// Gusset and mesh data must be non-null; materials follows the same null-to-empty rule as
        /// the other items.
        /// </summary>
        public FlangeGussetPropertyGridItem(
            FlangeGusset gusset,
            PoleSectionMeshData meshData,
            List<Material> materials,
            UnitSystem units)
            : base(units)
        {
            _gusset = gusset ?? throw new ArgumentNullException(nameof(gusset));
            _meshData = meshData ?? throw new ArgumentNullException(nameof(meshData));
            _availableMaterials = materials ?? new List<Material>();
        }

        #region 0 - Basic Properties

        [Category("0 - Basic")]
        [DisplayName("Member Type")]
        [Description("Type of structural member")]
        [ReadOnly(true)]
        public string MemberType => "Flange Gusset";

        #endregion

        #region 1 - Identification Properties

        /// <summary>
        /// Only the gusset's own ID changes; flange items that point to it through their GussetID
        /// keep their old value.
        /// </summary>
        [Category("1 - Identification")]
        [DisplayName("Gusset ID")]
        [Description("Gusset type identifier")]
        public int GussetID
        {
            get => _gusset.GussetID;
            set { _gusset.GussetID = value; OnPropertyChanged(nameof(GussetID)); }
        }

        /// <summary>
        /// A numeric type ID, stored without a lookup in the material list.
        /// </summary>
        [Category("1 - Identification")]
        [DisplayName("Material Type")]
        [Description("Gusset plate material type ID")]
        public int GussetMaterialType
        {
            get => _gusset.MaterialType;
            set { _gusset.MaterialType = value; OnPropertyChanged(nameof(GussetMaterialType)); }
        }

        #endregion

        #region 2 - Cope Properties

        /// <summary>
        /// The top and bottom cope pairs sit under separate categories, 2 and 3, so they show as
        /// two groups in the grid.
        /// </summary>
        [Category("2 - Copes Top")]
        [DisplayName("Cope Top Horizontal")]
        [Description("Horizontal cope at top of gusset (in/mm)")]
        public float CopesTopHorizontal
        {
            get => _gusset.CopesTopHorizontal;
            set { _gusset.CopesTopHorizontal = value; OnPropertyChanged(nameof(CopesTopHorizontal)); }
        }

        [Category("2 - Copes Top")]
        [DisplayName("Cope Top Vertical")]
        [Description("Vertical cope at top of gusset (in/mm)")]
        public float CopesTopVertical
        {
            get => _gusset.CopesTopVertical;
            set { _gusset.CopesTopVertical = value; OnPropertyChanged(nameof(CopesTopVertical)); }
        }

        /// <summary>
        /// Bottom copes are stored independently of the top copes; nothing checks the cope sizes
        /// against each other.
        /// </summary>
        [Category("3 - Copes Bottom")]
        [DisplayName("Cope Bottom Horizontal")]
        [Description("Horizontal cope at bottom of gusset  (in/mm)")]
        public float CopesBottomHorizontal
        {
            get => _gusset.CopesBottomHorizontal;
            set { _gusset.CopesBottomHorizontal = value; OnPropertyChanged(nameof(CopesBottomHorizontal)); }
        }

        [Category("3 - Copes Bottom")]
        [DisplayName("Cope Bottom Vertical")]
        [Description("Vertical cope at bottom of gusset (in/mm)")]
        public float CopesBottomVertical
        {
            get => _gusset.CopesBottomVertical;
            set { _gusset.CopesBottomVertical = value; OnPropertyChanged(nameof(CopesBottomVertical)); }
        }

        #endregion

        #region 4 - Weld References

        /// <summary>
        /// Weld group numbers for the pole side and the flange side are separate ints and are not
        /// checked against each other.
        /// </summary>
        [Category("4 - Welds")]
        [DisplayName("Weld to Pole")]
        [Description("Weld group ID for pole-side weld")]
        public int WeldsPole
        {
            get => _gusset.WeldsPole;
            set { _gusset.WeldsPole = value; OnPropertyChanged(nameof(WeldsPole)); }
        }

        [Category("4 - Welds")]
        [DisplayName("Weld to Flange")]
        [Description("Weld group ID for flange-side weld")]
        public int WeldsFlange
        {
            get => _gusset.WeldsFlange;
            set { _gusset.WeldsFlange = value; OnPropertyChanged(nameof(WeldsFlange)); }
        }

        #endregion

        /// <summary>
        /// Returns the stored list by reference, like the other two items.
        /// </summary>
        public override List<Material> GetAvailableMaterials()
        {
            return _availableMaterials;
        }

        /// <summary>
        /// Gives the gusset model object itself.
        /// </summary>
        public override object GetOriginalObject()
        {
            return _gusset;
        }

        /// <summary>
        /// Nothing to commit, because the setters have already changed the gusset.
        /// </summary>
        public override void ApplyChanges()
        {
            // No additional validation needed for gussets
        }
    }
}
