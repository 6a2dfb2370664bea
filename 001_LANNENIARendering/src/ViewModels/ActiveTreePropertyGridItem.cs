/*
 * Wraps structural models placed by a face-and-leg offset, plus an outrigger model, in objects
 * that a property grid can show and edit. Each wrapper holds a reference to one model. Every
 * editable property reads that model's member and writes the new value straight back, with one
 * exception that converts through a string, and then raises PropertyChanged through the base class
 * so bound views refresh. Because edits reach the model at once, ApplyChanges has nothing left to
 * do, and GetOriginalObject returns that same model. Wrappers built with a materials list return
 * it from GetAvailableMaterials, and the rest inherit the base class's empty list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using LANNENIA.Core.Enums;
using LANNENIA.Core.Models;

namespace LANNENIA.Rendering.ViewModels
{
    /// <summary>
    /// Property grid wrapper for LadderOffset (dual reference system)
    /// </summary>
    public class LadderOffsetPropertyGridItem : PropertyGridItemBase
    {
        /// <summary>
        /// The ladder being edited, held by reference, so every setter below changes the caller's
        /// object in place rather than a copy.
        /// </summary>
        private readonly LadderOffset _ladder;
        /// <summary>
        /// Stored exactly as passed to the constructor with no null check, so a null argument makes
        /// GetAvailableMaterials return null.
        /// </summary>
        private readonly List<Material> _availableMaterials;

        /// <summary>
        /// The materials list is kept as the same instance, not copied, so later additions or
        /// removals by the caller show up in what this wrapper reports.
        /// </summary>
        public LadderOffsetPropertyGridItem(LadderOffset ladder, List<Material> materials, UnitSystem units)
            : base(units)
        {
            _ladder = ladder;
            _availableMaterials = materials;
        }

        /// <summary>
        /// Category names start with a digit so that a grid ordering categories by name lists them
        /// in the intended sequence.
        /// </summary>
        [Category("1 - Basic")]
        [DisplayName("Member Type")]
        [ReadOnly(true)]
        public string MemberType => "Ladder";

        /// <summary>
        /// A constant label with no setter; ReadOnly(true) also marks it as not editable in the
        /// grid.
        /// </summary>
        [Category("1 - Basic")]
        [DisplayName("Location Format")]
        [ReadOnly(true)]
        public string LocationFormat => "Offset";

        /// <summary>
        /// Each setter writes the model first and raises PropertyChanged afterwards, so handlers
        /// read the new value. There is no equality check, so assigning the current value still
        /// raises the event.
        /// </summary>
        [Category("1 - Basic")]
        [DisplayName("Group ID")]
        [Description("Group identifier - rows with same Group ID define one ladder")]
        public int Group { get => _ladder.Group; set { _ladder.Group = value; OnPropertyChanged(nameof(Group)); } }

        /// <summary>
        /// The value is stored as entered; nothing in this wrapper converts between the units named
        /// in the descriptions, whatever UnitSystem was given to the base.
        /// </summary>
        [Category("2 - Elevation")]
        [DisplayName("Elevation")]
        [Description("Elevation of this data point (ft/m)")]
        public float Elevation { get => _ladder.Elevation; set { _ladder.Elevation = value; OnPropertyChanged(nameof(Elevation)); } }

        [Category("3 - Dimensions")]
        [DisplayName("Width")]
        [Description("Ladder width (in/mm)")]
        public float Width { get => _ladder.Width; set { _ladder.Width = value; OnPropertyChanged(nameof(Width)); } }

        [Category("3 - Dimensions")]
        [DisplayName("Step")]
        [Description("Rung spacing (in/mm)")]
        public float Step { get => _ladder.Step; set { _ladder.Step = value; OnPropertyChanged(nameof(Step)); } }

        /// <summary>
        /// Face position and leg position are two separate reference pairs kept side by side on the
        /// model; setting one pair here does not recalculate the other.
        /// </summary>
        [Category("4 - Position (Face)")]
        [DisplayName("Face Azimuth")]
        [Description("Azimuth of reference tower face (degrees)")]
        public float FaceAzimuth { get => _ladder.FaceAzimuth; set { _ladder.FaceAzimuth = value; OnPropertyChanged(nameof(FaceAzimuth)); } }

        [Category("4 - Position (Face)")]
        [DisplayName("Face Offset")]
        [Description("Perpendicular offset from face (+outward, -inward) (ft/m)")]
        public float FaceOffset { get => _ladder.FaceOffset; set { _ladder.FaceOffset = value; OnPropertyChanged(nameof(FaceOffset)); } }

        [Category("5 - Position (Leg)")]
        [DisplayName("Leg Azimuth")]
        [Description("Azimuth of reference leg (degrees)")]
        public float LegAzimuth { get => _ladder.LegAzimuth; set { _ladder.LegAzimuth = value; OnPropertyChanged(nameof(LegAzimuth)); } }

        [Category("5 - Position (Leg)")]
        [DisplayName("Leg Offset")]
        [Description("Offset along face from reference leg (ft/m)")]
        public float LegOffset { get => _ladder.LegOffset; set { _ladder.LegOffset = value; OnPropertyChanged(nameof(LegOffset)); } }

        [Category("6 - Orientation")]
        [DisplayName("Orientation")]
        [Description("Ladder orientation angle (degrees)")]
        public float Orientation { get => _ladder.Orientation; set { _ladder.Orientation = value; OnPropertyChanged(nameof(Orientation)); } }

        /// <summary>
        /// Returns the list captured in the constructor, the same instance on every call.
        /// </summary>
        public override List<Material> GetAvailableMaterials()
        {
            return _availableMaterials;
        }

        /// <summary>
        /// Material fields hold integer IDs; nothing here checks that an ID matches an entry in the
        /// available materials list.
        /// </summary>
        [Category("7 - Materials")]
        [DisplayName("Rail Material")]
        public int MaterialRailID { get => _ladder.MaterialRailID; set { _ladder.MaterialRailID = value; OnPropertyChanged(nameof(MaterialRailID)); } }

        [Category("7 - Materials")]
        [DisplayName("Rung Material")]
        public int MaterialRungID { get => _ladder.MaterialRungID; set { _ladder.MaterialRungID = value; OnPropertyChanged(nameof(MaterialRungID)); } }

        [Category("7 - Materials")]
        [DisplayName("Safety Rail Material")]
        public int MaterialSafetyRailID { get => _ladder.MaterialSafetyRailID; set { _ladder.MaterialSafetyRailID = value; OnPropertyChanged(nameof(MaterialSafetyRailID)); } }

        /// <summary>
        /// Returns the wrapped LadderOffset itself, so a caller that casts it back sees every edit
        /// made through this wrapper.
        /// </summary>
        public override object GetOriginalObject() => _ladder;

        /// <summary>
        /// Empty because the setters already write through; calling it any number of times, or
        /// never, leaves the model the same.
        /// </summary>
        public override void ApplyChanges()
        {
            // Changes are applied directly to the object
        }
    }

    /// <summary>
    /// Property grid wrapper for TxLineOffset (dual reference system)
    /// </summary>
    public class TxLineOffsetPropertyGridItem : PropertyGridItemBase
    {
        /// <summary>
        /// The transmission line is edited in place. No materials list is taken, so
        /// GetAvailableMaterials falls back to the base class and yields an empty list.
        /// </summary>
        private readonly TxLineOffset _txLine;

        /// <summary>
        /// Only the model and the unit system are needed; the units go to the base constructor.
        /// </summary>
        public TxLineOffsetPropertyGridItem(TxLineOffset txLine, UnitSystem units)
            : base(units)
        {
            _txLine = txLine;
        }

        /// <summary>
        /// Fixed text identifying the member kind in the grid; it has no setter.
        /// </summary>
        [Category("1 - Basic")]
        [DisplayName("Member Type")]
        [ReadOnly(true)]
        public string MemberType => "Transmission Line";

        [Category("1 - Basic")]
        [DisplayName("Location Format")]
        [ReadOnly(true)]
        public string LocationFormat => "Offset";

        [Category("1 - Basic")]
        [DisplayName("Group ID")]
        public int Group { get => _txLine.Group; set { _txLine.Group = value; OnPropertyChanged(nameof(Group)); } }

        [Category("2 - Elevation")]
        [DisplayName("Elevation")]
        public float Elevation { get => _txLine.Elevation; set { _txLine.Elevation = value; OnPropertyChanged(nameof(Elevation)); } }

        /// <summary>
        /// Count is a short, so the grid can only hold values from -32768 to 32767; no range or
        /// sign check is made here.
        /// </summary>
        [Category("3 - Line Properties")]
        [DisplayName("Count")]
        public short Count { get => _txLine.Count; set { _txLine.Count = value; OnPropertyChanged(nameof(Count)); } }

        [Category("3 - Line Properties")]
        [DisplayName("Spacing CC")]
        public float SpacingCC { get => _txLine.SpacingCC; set { _txLine.SpacingCC = value; OnPropertyChanged(nameof(SpacingCC)); } }

        /// <summary>
        /// A free-form string passed through unchanged, including null or empty text.
        /// </summary>
        [Category("3 - Line Properties")]
        [DisplayName("Type")]
        public string Type { get => _txLine.Type; set { _txLine.Type = value; OnPropertyChanged(nameof(Type)); } }

        /// <summary>
        /// The face pair and the leg pair are stored independently, as in the other offset
        /// wrappers.
        /// </summary>
        [Category("4 - Position (Face)")]
        [DisplayName("Face Azimuth")]
        public float FaceAzimuth { get => _txLine.FaceAzimuth; set { _txLine.FaceAzimuth = value; OnPropertyChanged(nameof(FaceAzimuth)); } }

        [Category("4 - Position (Face)")]
        [DisplayName("Face Offset")]
        public float FaceOffset { get => _txLine.FaceOffset; set { _txLine.FaceOffset = value; OnPropertyChanged(nameof(FaceOffset)); } }

        [Category("5 - Position (Leg)")]
        [DisplayName("Leg Azimuth")]
        public float LegAzimuth { get => _txLine.LegAzimuth; set { _txLine.LegAzimuth = value; OnPropertyChanged(nameof(LegAzimuth)); } }

        [Category("5 - Position (Leg)")]
        [DisplayName("Leg Offset")]
        public float LegOffset { get => _txLine.LegOffset; set { _txLine.LegOffset = value; OnPropertyChanged(nameof(LegOffset)); } }

        [Category("6 - Orientation")]
        [DisplayName("Orientation")]
        public float Orientation { get => _txLine.Orientation; set { _txLine.Orientation = value; OnPropertyChanged(nameof(Orientation)); } }

        /// <summary>
        /// Hands back the wrapped TxLineOffset itself.
        /// </summary>
        public override object GetOriginalObject() => _txLine;

        public override void ApplyChanges()
        {
            // Changes are applied directly to the object
        }
    }

    /// <summary>
    /// Property grid wrapper for DiscreteAppOffset (dual reference system)
    /// </summary>
    public class DiscreteAppOffsetPropertyGridItem : PropertyGridItemBase
    {
        /// <summary>
        /// The discrete appurtenance edited in place through every setter below.
        /// </summary>
        private readonly DiscreteAppOffset _app;
        /// <summary>
        /// Kept without a null check, so GetAvailableMaterials returns whatever was passed in, null
        /// included.
        /// </summary>
        private readonly List<Material> _availableMaterials;

        /// <summary>
        /// The materials list is shared with the caller, not copied.
        /// </summary>
        public DiscreteAppOffsetPropertyGridItem(DiscreteAppOffset app, List<Material> materials, UnitSystem units)
            : base(units)
        {
            _app = app;
            _availableMaterials = materials;
        }

        /// <summary>
        /// Categories here are numbered from 0, so Member Type is listed ahead of Basic Properties.
        /// </summary>
        [Category("0 - Member Type")]
        [DisplayName("Member Type")]
        [ReadOnly(true)]
        public string MemberType => "Discrete Appurtenance";

        [Category("0 - Member Type")]
        [DisplayName("Location Format")]
        [ReadOnly(true)]
        public string LocationFormat => "Offset";

        /// <summary>
        /// Maps to the model's GroupID member, which other wrappers expose under the name Group.
        /// </summary>
        [Category("1 - Basic Properties")]
        [DisplayName("Group ID")]
        public int GroupID { get => _app.GroupID; set { _app.GroupID = value; OnPropertyChanged(nameof(GroupID)); } }

        [Category("1 - Basic Properties")]
        [DisplayName("Elevation")]
        public float Elevation { get => _app.Elevation; set { _app.Elevation = value; OnPropertyChanged(nameof(Elevation)); } }

        [Category("1 - Basic Properties")]
        [DisplayName("Length")]
        public float Length { get => _app.Length; set { _app.Length = value; OnPropertyChanged(nameof(Length)); } }

        /// <summary>
        /// Face azimuth and face offset set the position relative to a tower face; the leg pair
        /// below is a separate reference.
        /// </summary>
        [Category("2 - Position (Face)")]
        [DisplayName("Face Azimuth")]
        public float FaceAzimuth { get => _app.FaceAzimuth; set { _app.FaceAzimuth = value; OnPropertyChanged(nameof(FaceAzimuth)); } }

        [Category("2 - Position (Face)")]
        [DisplayName("Face Offset")]
        public float FaceOffset { get => _app.FaceOffset; set { _app.FaceOffset = value; OnPropertyChanged(nameof(FaceOffset)); } }

        [Category("3 - Position (Leg)")]
        [DisplayName("Leg Azimuth")]
        public float LegAzimuth { get => _app.LegAzimuth; set { _app.LegAzimuth = value; OnPropertyChanged(nameof(LegAzimuth)); } }

        [Category("3 - Position (Leg)")]
        [DisplayName("Leg Offset")]
        public float LegOffset { get => _app.LegOffset; set { _app.LegOffset = value; OnPropertyChanged(nameof(LegOffset)); } }

        /// <summary>
        /// Horizontal, vertical and roll are three independent angles, each written on its own
        /// without normalising to any range.
        /// </summary>
        [Category("4 - Orientation")]
        [DisplayName("Horizontal")]
        public float OrientationHorizontal { get => _app.OrientationHorizontal; set { _app.OrientationHorizontal = value; OnPropertyChanged(nameof(OrientationHorizontal)); } }

        [Category("4 - Orientation")]
        [DisplayName("Vertical")]
        public float OrientationVertical { get => _app.OrientationVertical; set { _app.OrientationVertical = value; OnPropertyChanged(nameof(OrientationVertical)); } }

        [Category("4 - Orientation")]
        [DisplayName("Roll")]
        public float OrientationRoll { get => _app.OrientationRoll; set { _app.OrientationRoll = value; OnPropertyChanged(nameof(OrientationRoll)); } }

        /// <summary>
        /// The Ka factor is stored as entered, with no bounds check.
        /// </summary>
        [Category("5 - Additional")]
        [DisplayName("Ka Factor")]
        public float Ka { get => _app.Ka; set { _app.Ka = value; OnPropertyChanged(nameof(Ka)); } }

        /// <summary>
        /// Returns the constructor's list instance unchanged.
        /// </summary>
        public override List<Material> GetAvailableMaterials()
        {
            return _availableMaterials;
        }

        /// <summary>
        /// The grid sees an integer, but the model stores the material ID as text, so both
        /// accessors convert.
        /// </summary>
        [Category("6 - Material")]
        [DisplayName("Material")]
        public int MaterialID
        {
            // TryParse never throws: "12" reads as 12, while null, empty or non-numeric text such
            // as "abc" reads as 0.
            get => int.TryParse(_app.MaterialIDString, out int id) ? id : 0;
            // Writes the decimal text of the number, for example 7 becomes "7". Setting a value
            // therefore replaces any non-numeric text previously stored.
            set { _app.MaterialIDString = value.ToString(); OnPropertyChanged(nameof(MaterialID)); }
        }

        /// <summary>
        /// Returns the wrapped DiscreteAppOffset itself.
        /// </summary>
        public override object GetOriginalObject() => _app;

        public override void ApplyChanges()
        {
            // Changes are applied directly to the object
        }
    }

    /// <summary>
    /// Property grid wrapper for MicrowaveAntennaOffset (dual reference system)
    /// </summary>
    public class MicrowaveAntennaOffsetPropertyGridItem : PropertyGridItemBase
    {
        /// <summary>
        /// The microwave antenna edited in place. No materials list is taken, so the base class
        /// supplies an empty one.
        /// </summary>
        private readonly MicrowaveAntennaOffset _antenna;

        /// <summary>
        /// Only the model and the unit system are needed.
        /// </summary>
        public MicrowaveAntennaOffsetPropertyGridItem(MicrowaveAntennaOffset antenna, UnitSystem units)
            : base(units)
        {
            _antenna = antenna;
        }

        [Category("1 - Basic")]
        [DisplayName("Member Type")]
        [ReadOnly(true)]
        public string MemberType => "Microwave Antenna";

        [Category("1 - Basic")]
        [DisplayName("Location Format")]
        [ReadOnly(true)]
        public string LocationFormat => "Offset";

        /// <summary>
        /// Type is free text passed straight through to the model.
        /// </summary>
        [Category("2 - Antenna")]
        [DisplayName("Type")]
        public string Type { get => _antenna.Type; set { _antenna.Type = value; OnPropertyChanged(nameof(Type)); } }

        [Category("2 - Antenna")]
        [DisplayName("Elevation")]
        public float Elevation { get => _antenna.Elevation; set { _antenna.Elevation = value; OnPropertyChanged(nameof(Elevation)); } }

        /// <summary>
        /// Azimuth, the direction the dish points, is separate from FaceAzimuth, which places the
        /// antenna against a tower face; changing one does not move the other.
        /// </summary>
        [Category("2 - Antenna")]
        [DisplayName("Azimuth (pointing)")]
        [Description("Direction the dish faces (degrees)")]
        public float Azimuth { get => _antenna.Azimuth; set { _antenna.Azimuth = value; OnPropertyChanged(nameof(Azimuth)); } }

        /// <summary>
        /// Size is a raw float with no bounds check here.
        /// </summary>
        [Category("2 - Antenna")]
        [DisplayName("Size")]
        public float Size { get => _antenna.Size; set { _antenna.Size = value; OnPropertyChanged(nameof(Size)); } }

        /// <summary>
        /// The face and leg reference pairs below are kept independently on the model.
        /// </summary>
        [Category("3 - Position (Face)")]
        [DisplayName("Face Azimuth")]
        public float FaceAzimuth { get => _antenna.FaceAzimuth; set { _antenna.FaceAzimuth = value; OnPropertyChanged(nameof(FaceAzimuth)); } }

        [Category("3 - Position (Face)")]
        [DisplayName("Face Offset")]
        public float FaceOffset { get => _antenna.FaceOffset; set { _antenna.FaceOffset = value; OnPropertyChanged(nameof(FaceOffset)); } }

        [Category("4 - Position (Leg)")]
        [DisplayName("Leg Azimuth")]
        public float LegAzimuth { get => _antenna.LegAzimuth; set { _antenna.LegAzimuth = value; OnPropertyChanged(nameof(LegAzimuth)); } }

        [Category("4 - Position (Leg)")]
        [DisplayName("Leg Offset")]
        public float LegOffset { get => _antenna.LegOffset; set { _antenna.LegOffset = value; OnPropertyChanged(nameof(LegOffset)); } }

        /// <summary>
        /// The model stores shielding as a float, shown under the label Shielding Permitted; no
        /// range is enforced here.
        /// </summary>
        [Category("5 - Shielding")]
        [DisplayName("Shielding Permitted")]
        public float Shielding { get => _antenna.Shielding; set { _antenna.Shielding = value; OnPropertyChanged(nameof(Shielding)); } }

        /// <summary>
        /// Returns the wrapped MicrowaveAntennaOffset itself.
        /// </summary>
        public override object GetOriginalObject() => _antenna;

        public override void ApplyChanges()
        {
            // Changes are applied directly to the object
        }
    }

    /// <summary>
    /// Property grid wrapper for AntennaOffset (dual reference system)
    /// </summary>
    public class AntennaOffsetPropertyGridItem : PropertyGridItemBase
    {
        /// <summary>
        /// The panel antenna edited in place. No materials list is taken, so the base class
        /// supplies an empty one.
        /// </summary>
        private readonly AntennaOffset _antenna;

        /// <summary>
        /// Only the model and the unit system are needed.
        /// </summary>
        public AntennaOffsetPropertyGridItem(AntennaOffset antenna, UnitSystem units)
            : base(units)
        {
            _antenna = antenna;
        }

        [Category("1 - Basic")]
        [DisplayName("Member Type")]
        [ReadOnly(true)]
        public string MemberType => "Panel Antenna";

        [Category("1 - Basic")]
        [DisplayName("Location Format")]
        [ReadOnly(true)]
        public string LocationFormat => "Offset";

        /// <summary>
        /// Elevation sits in Basic here, while the ladder and transmission line wrappers give it
        /// its own category.
        /// </summary>
        [Category("1 - Basic")]
        [DisplayName("Elevation")]
        public float Elevation { get => _antenna.Elevation; set { _antenna.Elevation = value; OnPropertyChanged(nameof(Elevation)); } }

        /// <summary>
        /// Name is passed through unchanged, null or empty included.
        /// </summary>
        [Category("1 - Basic")]
        [DisplayName("Name")]
        public string Name { get => _antenna.Name; set { _antenna.Name = value; OnPropertyChanged(nameof(Name)); } }

        [Category("2 - Position (Face)")]
        [DisplayName("Face Azimuth")]
        public float FaceAzimuth { get => _antenna.FaceAzimuth; set { _antenna.FaceAzimuth = value; OnPropertyChanged(nameof(FaceAzimuth)); } }

        [Category("2 - Position (Face)")]
        [DisplayName("Face Offset")]
        public float FaceOffset { get => _antenna.FaceOffset; set { _antenna.FaceOffset = value; OnPropertyChanged(nameof(FaceOffset)); } }

        [Category("3 - Position (Leg)")]
        [DisplayName("Leg Azimuth")]
        public float LegAzimuth { get => _antenna.LegAzimuth; set { _antenna.LegAzimuth = value; OnPropertyChanged(nameof(LegAzimuth)); } }

        [Category("3 - Position (Leg)")]
        [DisplayName("Leg Offset")]
        public float LegOffset { get => _antenna.LegOffset; set { _antenna.LegOffset = value; OnPropertyChanged(nameof(LegOffset)); } }

        /// <summary>
        /// The three orientation angles are written independently, with no normalisation.
        /// </summary>
        [Category("4 - Orientation")]
        [DisplayName("Horizontal")]
        public float OrientationHorizontal { get => _antenna.OrientationHorizontal; set { _antenna.OrientationHorizontal = value; OnPropertyChanged(nameof(OrientationHorizontal)); } }

        [Category("4 - Orientation")]
        [DisplayName("Vertical")]
        public float OrientationVertical { get => _antenna.OrientationVertical; set { _antenna.OrientationVertical = value; OnPropertyChanged(nameof(OrientationVertical)); } }

        [Category("4 - Orientation")]
        [DisplayName("Roll")]
        public float OrientationRoll { get => _antenna.OrientationRoll; set { _antenna.OrientationRoll = value; OnPropertyChanged(nameof(OrientationRoll)); } }

        /// <summary>
        /// AntennaID and MountID are shorts edited as plain numbers; nothing here looks up or
        /// checks the linked antenna or mount.
        /// </summary>
        [Category("5 - IDs")]
        [DisplayName("Antenna ID")]
        public short AntennaID { get => _antenna.AntennaID; set { _antenna.AntennaID = value; OnPropertyChanged(nameof(AntennaID)); } }

        [Category("5 - IDs")]
        [DisplayName("Mount ID")]
        public short MountID { get => _antenna.MountID; set { _antenna.MountID = value; OnPropertyChanged(nameof(MountID)); } }

        /// <summary>
        /// Although it is a float factor, Ka Factor is filed under the IDs category, so it appears
        /// next to the two IDs.
        /// </summary>
        [Category("5 - IDs")]
        [DisplayName("Ka Factor")]
        public float Ka { get => _antenna.Ka; set { _antenna.Ka = value; OnPropertyChanged(nameof(Ka)); } }

        /// <summary>
        /// Returns the wrapped AntennaOffset itself.
        /// </summary>
        public override object GetOriginalObject() => _antenna;

        public override void ApplyChanges()
        {
            // Changes are applied directly to the object
        }
    }

    /// <summary>
    /// Property grid wrapper for AntennaMountOffset (dual reference system)
    /// </summary>
    public class AntennaMountOffsetPropertyGridItem : PropertyGridItemBase
    {
        /// <summary>
        /// Exposes the same properties, categories and labels as AntennaOffsetPropertyGridItem; it
        /// differs only in the wrapped model type and the Member Type text.
        /// </summary>
        private readonly AntennaMountOffset _mount;

        /// <summary>
        /// Only the model and the unit system are needed.
        /// </summary>
        public AntennaMountOffsetPropertyGridItem(AntennaMountOffset mount, UnitSystem units)
            : base(units)
        {
            _mount = mount;
        }

        [Category("1 - Basic")]
        [DisplayName("Member Type")]
        [ReadOnly(true)]
        public string MemberType => "Antenna Mount";

        [Category("1 - Basic")]
        [DisplayName("Location Format")]
        [ReadOnly(true)]
        public string LocationFormat => "Offset";

        /// <summary>
        /// Values are written to the mount model as entered, with no conversion.
        /// </summary>
        [Category("1 - Basic")]
        [DisplayName("Elevation")]
        public float Elevation { get => _mount.Elevation; set { _mount.Elevation = value; OnPropertyChanged(nameof(Elevation)); } }

        [Category("1 - Basic")]
        [DisplayName("Name")]
        public string Name { get => _mount.Name; set { _mount.Name = value; OnPropertyChanged(nameof(Name)); } }

        [Category("2 - Position (Face)")]
        [DisplayName("Face Azimuth")]
        public float FaceAzimuth { get => _mount.FaceAzimuth; set { _mount.FaceAzimuth = value; OnPropertyChanged(nameof(FaceAzimuth)); } }

        [Category("2 - Position (Face)")]
        [DisplayName("Face Offset")]
        public float FaceOffset { get => _mount.FaceOffset; set { _mount.FaceOffset = value; OnPropertyChanged(nameof(FaceOffset)); } }

        [Category("3 - Position (Leg)")]
        [DisplayName("Leg Azimuth")]
        public float LegAzimuth { get => _mount.LegAzimuth; set { _mount.LegAzimuth = value; OnPropertyChanged(nameof(LegAzimuth)); } }

        [Category("3 - Position (Leg)")]
        [DisplayName("Leg Offset")]
        public float LegOffset { get => _mount.LegOffset; set { _mount.LegOffset = value; OnPropertyChanged(nameof(LegOffset)); } }

        [Category("4 - Orientation")]
        [DisplayName("Horizontal")]
        public float OrientationHorizontal { get => _mount.OrientationHorizontal; set { _mount.OrientationHorizontal = value; OnPropertyChanged(nameof(OrientationHorizontal)); } }

        [Category("4 - Orientation")]
        [DisplayName("Vertical")]
        public float OrientationVertical { get => _mount.OrientationVertical; set { _mount.OrientationVertical = value; OnPropertyChanged(nameof(OrientationVertical)); } }

        [Category("4 - Orientation")]
        [DisplayName("Roll")]
        public float OrientationRoll { get => _mount.OrientationRoll; set { _mount.OrientationRoll = value; OnPropertyChanged(nameof(OrientationRoll)); } }

        /// <summary>
        /// The IDs are shorts, limited to -32768 to 32767, and are not checked against any other
        /// object.
        /// </summary>
        [Category("5 - IDs")]
        [DisplayName("Antenna ID")]
        public short AntennaID { get => _mount.AntennaID; set { _mount.AntennaID = value; OnPropertyChanged(nameof(AntennaID)); } }

        [Category("5 - IDs")]
        [DisplayName("Mount ID")]
        public short MountID { get => _mount.MountID; set { _mount.MountID = value; OnPropertyChanged(nameof(MountID)); } }

        [Category("5 - IDs")]
        [DisplayName("Ka Factor")]
        public float Ka { get => _mount.Ka; set { _mount.Ka = value; OnPropertyChanged(nameof(Ka)); } }

        /// <summary>
        /// Returns the wrapped AntennaMountOffset itself.
        /// </summary>
        public override object GetOriginalObject() => _mount;

        public override void ApplyChanges()
        {
            // Changes are applied directly to the object
        }
    }

    /// <summary>
    /// Property grid wrapper for Outrigger (dual reference system)
    /// </summary>
    public class OutriggerPropertyGridItem : PropertyGridItemBase
    {
        /// <summary>
        /// The outrigger edited in place through every setter below.
        /// </summary>
        private readonly Outrigger _outrigger;
        /// <summary>
        /// Never null, because the constructor replaces a null argument with an empty list, so
        /// GetAvailableMaterials always returns a list.
        /// </summary>
        private readonly List<Material> _availableMaterials;

        /// <summary>
        /// The materials list is kept as the caller's instance when one is given, not copied.
        /// </summary>
        public OutriggerPropertyGridItem(Outrigger outrigger, List<Material> materials, UnitSystem units)
            : base(units)
        {
            _outrigger = outrigger;
            // The null fallback gives this wrapper its own empty list, so callers can enumerate
            // the result without a null check.
            _availableMaterials = materials ?? new List<Material>();
        }

        /// <summary>
        /// Unlike the offset wrappers, this one has no Location Format property.
        /// </summary>
        [Category("0 - Member Type")]
        [DisplayName("Member Type")]
        [Description("Type of structural element")]
        [ReadOnly(true)]
        public string MemberType => "Outrigger";

        // === ELEVATIONS ===
        [Category("1 - Elevations")]
        [DisplayName("Guy Elevation")]
        [Description("Elevation where guys attach (ft/m)")]
        public float GuyElevation
        {
            get => _outrigger.GuyElevation;
            set
            {
                _outrigger.GuyElevation = value;
                OnPropertyChanged(nameof(GuyElevation));
            }
        }

        /// <summary>
        /// Guy, upper and lower elevations are independent values; nothing here keeps upper above
        /// lower or guy between them.
        /// </summary>
        [Category("1 - Elevations")]
        [DisplayName("Upper Elevation")]
        [Description("Top elevation of outrigger frame (ft/m)")]
        public float UpperElevation
        {
            get => _outrigger.UpperElevation;
            set
            {
                _outrigger.UpperElevation = value;
                OnPropertyChanged(nameof(UpperElevation));
            }
        }

        [Category("1 - Elevations")]
        [DisplayName("Lower Elevation")]
        [Description("Bottom elevation of outrigger frame (ft/m)")]
        public float LowerElevation
        {
            get => _outrigger.LowerElevation;
            set
            {
                _outrigger.LowerElevation = value;
                OnPropertyChanged(nameof(LowerElevation));
            }
        }

        /// <summary>
        /// The wrapper names carry an Outrig prefix that the model members lack. PropertyChanged is
        /// raised with the wrapper name, so listeners must match OutrigUpperMaterialID, not
        /// UpperMaterialID.
        /// </summary>
        [Category("2 - Materials")]
        [DisplayName("Upper Material ID")]
        [Description("Material for upper outrigger members")]
        public int OutrigUpperMaterialID
        {
            get => _outrigger.UpperMaterialID;
            set
            {
                _outrigger.UpperMaterialID = value;
                OnPropertyChanged(nameof(OutrigUpperMaterialID));
            }
        }

        /// <summary>
        /// Raises OutrigLowerMaterialID after the write; the ID is not checked against the
        /// available materials.
        /// </summary>
        [Category("2 - Materials")]
        [DisplayName("Lower Material ID")]
        [Description("Material for lower outrigger members")]
        public int OutrigLowerMaterialID
        {
            get => _outrigger.LowerMaterialID;
            set
            {
                _outrigger.LowerMaterialID = value;
                OnPropertyChanged(nameof(OutrigLowerMaterialID));
            }
        }

        /// <summary>
        /// Returns either the caller's list or the empty list created in the constructor.
        /// </summary>
        public override List<Material> GetAvailableMaterials()
        {
            return _availableMaterials;
        }

        /// <summary>
        /// Returns the wrapped Outrigger itself.
        /// </summary>
        public override object GetOriginalObject()
        {
            return _outrigger;
        }

        public override void ApplyChanges()
        {
            // Changes are applied directly to the object
        }
    }
}
