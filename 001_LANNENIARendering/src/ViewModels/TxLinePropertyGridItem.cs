/*
 * Wraps tower model objects (a transmission line, a microwave antenna, an antenna, an antenna
 * mount and a material) so that a property grid can show and edit them. Each class keeps a
 * reference to the model it was built with, and each setter writes straight into that model and
 * then raises OnPropertyChanged with the property's name, which is why ApplyChanges has nothing to
 * do. The Category, DisplayName, Description, ReadOnly and Browsable attributes tell a
 * System.ComponentModel-aware grid how to group, label and lock each property, and the number at
 * the front of each category name makes alphabetical ordering match the intended group order. The
 * transmission-line item also resolves a "#C<number>" type string against a list of clusters and
 * shows that cluster's settings read-only, refreshing them whenever Type changes. The material
 * item builds a one-line label from its dimensions, with a layout chosen by the material's type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LANNENIA.Core.Models;
using LANNENIA.Core.Enums;
using LANNENIA.Rendering.Builders;
using System.ComponentModel;

namespace LANNENIA.Rendering.ViewModels
{
    /// <summary>
    /// PropertyGrid item for transmission lines with cluster selection
    /// </summary>
    public class TxLinePropertyGridItem : PropertyGridItemBase
    {
        /// <summary>
        /// The model being edited. Setters write into this object rather than a copy, so every grid
        /// edit is visible at once to anyone else holding the same TxLine.
        /// </summary>
        private readonly TxLine _txLine;
        /// <summary>
        /// The clusters that "#C" type strings are looked up in. A null argument becomes an empty
        /// list, so lookups then return null instead of throwing.
        /// </summary>
        private readonly List<TxLineCluster> _clusters;
        private readonly UnitSystem _units;
        /// <summary>
        /// Cached result of resolving Type to a cluster. It is null when Type is not a cluster
        /// reference or when no cluster has that id. Only the constructor and the Type setter
        /// update it, so a change made to _txLine.Type outside this item leaves the cache stale.
        /// </summary>
        private TxLineCluster? _referencedCluster;

        /// <summary>
        /// Resolves the cluster reference once, up front, so the read-only cluster properties are
        /// ready before the grid first reads them.
        /// </summary>
        public TxLinePropertyGridItem(
            TxLine txLine,
            List<TxLineCluster> clusters,
            UnitSystem units) : base(units)
        {
            _txLine = txLine;
            _clusters = clusters ?? new List<TxLineCluster>();
            _units = units;

            // Determine if this is a cluster reference
            if (IsClusterReference(txLine.Type, out int clusterId))
            {
                // If several clusters share the id, FirstOrDefault takes the first one. If none
                // match, the field stays null, so "#C7" with no cluster 7 reads as IsCluster false
                // and every cluster field is empty.
                _referencedCluster = _clusters.FirstOrDefault(c => c.Id == clusterId);
            }
        }

        /// <summary>
        /// Recognises strings of the form "#C" followed by an integer. "#C12" gives true and 12,
        /// while "#C", "#Cx" and "7/8" give false. StartsWith is case-sensitive, so "#c12" is not a
        /// reference. int.TryParse with default styles accepts a sign and surrounding whitespace,
        /// so "#C-3" gives true and -3.
        /// </summary>
        private bool IsClusterReference(string type, out int clusterId)
        {
            // An out parameter must be set before any return, so clusterId is 0 whenever the
            // prefix check fails.
            clusterId = 0;
            if (string.IsNullOrEmpty(type) || !type.StartsWith("#C"))
                return false;

            // Substring(2) drops the "#C" prefix. When parsing fails, TryParse itself sets
            // clusterId to 0.
            return int.TryParse(type.Substring(2), out clusterId);
        }

        // Group 1: Basic Properties
        [Category("1 - Basic")]
        [DisplayName("Member Type")]
        [Description("Type of structural appurtenance")]
        [ReadOnly(true)]
        public MemberType MemberType => MemberType.TransmissionLine;

        [Category("1 - Basic")]
        [DisplayName("Type")]
        [Description("Transmission line type or cluster reference (#Cxx)")]
        public string Type
        {
            // Returns the raw string, either a line type or a "#C" reference, exactly as stored on
            // the model.
            get => _txLine.Type;
            set
            {
                // The model is written first so that handlers reacting to the notifications below
                // read the new value.
                _txLine.Type = value;

                // Update cluster reference
                if (IsClusterReference(value, out int clusterId))
                {
                    // The cluster is looked up again on every assignment, so switching from one
                    // "#C" id to another, or to a plain type, always replaces the cached cluster.
                    _referencedCluster = _clusters.FirstOrDefault(c => c.Id == clusterId);
                }
                else
                {
                    _referencedCluster = null;
                }

                // Notifications are raised only after _referencedCluster is updated, so listeners
                // that read IsCluster or the cluster fields see the new state. IsCluster and the
                // cluster fields have no setters of their own, so they must be announced from
                // here.
                OnPropertyChanged("Type");
                OnPropertyChanged("IsCluster");
                NotifyClusterPropertiesChanged();
            }
        }

        /// <summary>
        /// This is true only when a cluster was actually found, not merely when the string starts
        /// with "#C".
        /// </summary>
        [Category("1 - Basic")]
        [DisplayName("Is Cluster")]
        [Description("Whether this references a cluster")]
        [ReadOnly(true)]
        public bool IsCluster => _referencedCluster != null;

        // Elevation properties
        [Category("2 - Elevation Range")]
        [DisplayName("Elevation Bottom")]
        [Description("Starting elevation (ft/m)")]
        public float ElevationBottom
        {
            // Stored and returned as given, with no check against ElevationTop.
            get => _txLine.ElevationBottom;
            set
            {
                _txLine.ElevationBottom = value;
                OnPropertyChanged("ElevationBottom");
            }
        }

        [Category("2 - Elevation Range")]
        [DisplayName("Elevation Top")]
        [Description("Ending elevation (ft/m)")]
        public float ElevationTop
        {
            get => _txLine.ElevationTop;
            set
            {
                _txLine.ElevationTop = value;
                OnPropertyChanged("ElevationTop");
            }
        }

        // Distance and Azimuth properties
        [Category("3 - Bottom Position")]
        [DisplayName("Distance Bottom")]
        [Description("Distance from tower center at bottom (ft/m). Negative = follow taper")]
        public float DistanceBottom
        {
            // A negative value is stored unchanged. Per the description it means follow the taper,
            // but acting on that is left to whatever reads the model.
            get => _txLine.DistanceBottom;
            set
            {
                _txLine.DistanceBottom = value;
                OnPropertyChanged("DistanceBottom");
            }
        }

        [Category("3 - Bottom Position")]
        [DisplayName("Azimuth Bottom")]
        [Description("Direction at bottom (degrees, 0=North)")]
        public float AzimuthBottom
        {
            get => _txLine.AzimuthBottom;
            set
            {
                _txLine.AzimuthBottom = value;
                OnPropertyChanged("AzimuthBottom");
            }
        }

        [Category("4 - Top Position")]
        [DisplayName("Distance Top")]
        [Description("Distance from tower center at top (ft/m). 0 = follow taper")]
        public float DistanceTop
        {
            // Zero is kept as zero here. Per the description it means follow the taper at the top.
            get => _txLine.DistanceTop;
            set
            {
                _txLine.DistanceTop = value;
                OnPropertyChanged("DistanceTop");
            }
        }

        [Category("4 - Top Position")]
        [DisplayName("Azimuth Top")]
        [Description("Direction at top (degrees)")]
        public float AzimuthTop
        {
            get => _txLine.AzimuthTop;
            set
            {
                _txLine.AzimuthTop = value;
                OnPropertyChanged("AzimuthTop");
            }
        }

        // Group configuration
        [Category("5 - Group Configuration")]
        [DisplayName("Count")]
        [Description("Number of lines in group (ignored for clusters)")]
        [Browsable(true)] 
        public int Count
        {
            // The description says this is ignored for clusters, but the setter writes it whatever
            // IsCluster says, so the value is kept if Type later goes back to a plain line.
            get => _txLine.Count;
            set
            {
                _txLine.Count = value; 
                OnPropertyChanged("Count");
            }
        }

        [Category("5 - Group Configuration")]
        [DisplayName("Orientation")]
        [Description("Group orientation angle (degrees from North)")]
        public float Orientation
        {
            // An angle in degrees. It is not wrapped into 0-360, so values such as 400 or -30 are
            // stored as entered.
            get => _txLine.Orientation;
            set
            {
                _txLine.Orientation = value;
                OnPropertyChanged("Orientation");
            }
        }

        [Category("5 - Group Configuration")]
        [DisplayName("Spacing C-C")]
        [Description("Center-to-center spacing for group (in/mm)")]
        [Browsable(true)] 
        public float SpacingCC
        {
            // Like Count, this is written even while a cluster is referenced.
            get => _txLine.SpacingCC;
            set
            {
                _txLine.SpacingCC = value;
                OnPropertyChanged("SpacingCC");
            }
        }

        // Cluster properties (read-only, from referenced cluster)
        [Category("6 - Cluster Configuration")]
        [DisplayName("Cluster ID")]
        [Description("Cluster identifier")]
        [ReadOnly(true)]
        public int? ClusterId => _referencedCluster?.Id;

        [Category("6 - Cluster Configuration")]
        [DisplayName("Cluster Type")]
        [Description("Transmission line type used in cluster")]
        [ReadOnly(true)]
        public string? ClusterType => _referencedCluster?.Type;

        // Circular arrangement properties
        [Category("6 - Cluster Configuration")]
        [DisplayName("Circular: Number of Lines")]
        [Description("Number of lines in circular arrangement")]
        [ReadOnly(true)]
        public int? CircularNumberOfLines => _referencedCluster?.CircularNumberOfLines;

        /// <summary>
        /// Copied live from the referenced cluster on each read, so a change made to that cluster
        /// object shows up the next time the grid refreshes this property.
        /// </summary>
        [Category("6 - Cluster Configuration")]
        [DisplayName("Circular: Radius")]
        [Description("Radius for circular arrangement (in/mm)")]
        [ReadOnly(true)]
        public float? CircularRadius => _referencedCluster?.CircularRadius;

        // Rectangular arrangement properties
        [Category("6 - Cluster Configuration")]
        [DisplayName("Rect: Normal Lines")]
        [Description("Number of lines in normal (vertical) direction")]
        [ReadOnly(true)]
        public int? RectNormNumberOfLines => _referencedCluster?.RectNormNumberOfLines;

        [Category("6 - Cluster Configuration")]
        [DisplayName("Rect: Normal Spacing")]
        [Description("Spacing in normal direction (in/mm)")]
        [ReadOnly(true)]
        public float? RectNormSpacing => _referencedCluster?.RectNormSpacing;

        [Category("6 - Cluster Configuration")]
        [DisplayName("Rect: Tangential Lines")]
        [Description("Number of lines in tangential (horizontal) direction")]
        [ReadOnly(true)]
        public int? RectTangentialNumberOfLines => _referencedCluster?.RectTangentialNumberOfLines;

        [Category("6 - Cluster Configuration")]
        [DisplayName("Rect: Tangential Spacing")]
        [Description("Spacing in tangential direction (in/mm)")]
        [ReadOnly(true)]
        public float? RectTangentialSpacing => _referencedCluster?.RectTangentialSpacing;

        /// <summary>
        /// Raises a notification for each cluster-derived property after Type changes. The names
        /// are plain strings that must match the property names exactly, and a cluster property
        /// added later but not listed here will not refresh.
        /// </summary>
        private void NotifyClusterPropertiesChanged()
        {
            OnPropertyChanged("ClusterId");
            OnPropertyChanged("ClusterType");
            OnPropertyChanged("CircularNumberOfLines");
            OnPropertyChanged("CircularRadius");
            OnPropertyChanged("RectNormNumberOfLines");
            OnPropertyChanged("RectNormSpacing");
            OnPropertyChanged("RectTangentialNumberOfLines");
            OnPropertyChanged("RectTangentialSpacing");
        }

        /// <summary>
        /// Returns the wrapped TxLine itself, the same instance the setters have been changing.
        /// </summary>
        public override object GetOriginalObject() => _txLine;

        /// <summary>
        /// Edits already reach the model through the setters, so there is no pending state to
        /// commit here.
        /// </summary>
        public override void ApplyChanges()
        {
            // Changes are applied directly through property setters
        }
    }

    /// <summary>
    /// PropertyGrid item for microwave antennas
    /// </summary>
    public class MicrowaveAntennaPropertyGridItem : PropertyGridItemBase
    {
        /// <summary>
        /// The microwave antenna being edited; setters write into it directly.
        /// </summary>
        private readonly MicrowaveAntenna _antenna;
        private readonly UnitSystem _units;

        /// <summary>
        /// The unit system goes only to the base constructor. The class itself does not assign
        /// _units.
        /// </summary>
        public MicrowaveAntennaPropertyGridItem(MicrowaveAntenna antenna, UnitSystem units) : base(units)
        {
            _antenna = antenna;
        }

        [Category("1 - Basic Properties")]
        [DisplayName("Type")]
        [Description("Antenna type")]
        public MicrowaveAntennaType Type
        {
            get
            {
                // The model keeps the type as a string. A null or unrecognised value shows as STD
                // in the grid, while the model keeps its original string until Type is set.
                // Enum.TryParse is case-sensitive by default and also accepts numeric strings, so
                // "2" parses to the member with value 2.
                return Enum.TryParse<MicrowaveAntennaType>(_antenna.Type, out var type) ? type : MicrowaveAntennaType.STD;
            }
            set
            {
                // Writes the enum's name, so one assignment through the grid replaces whatever
                // string the model held with that exact name.
                _antenna.Type = value.ToString();
                OnPropertyChanged("Type");
            }
        }

        [Category("1 - Basic Properties")]
        [DisplayName("Size")]
        [Description("Antenna diameter/size (ft/m)")]
        public float Size
        {
            // Stored without any range check; per the description it is read in ft or m.
            get => _antenna.Size;
            set
            {
                _antenna.Size = value;
                OnPropertyChanged("Size");
            }
        }

        [Category("1 - Basic Properties")]
        [DisplayName("Azimuth")]
        [Description("Direction pointing (degrees)")]
        public float Azimuth
        {
            get => _antenna.Azimuth;
            set
            {
                _antenna.Azimuth = value;
                OnPropertyChanged("Azimuth");
            }
        }

        [Category("2 - Location")]
        [DisplayName("Elevation")]
        [Description("Vertical position (ft/m)")]
        public float Elevation
        {
            get => _antenna.Elevation;
            set
            {
                _antenna.Elevation = value;
                OnPropertyChanged("Elevation");
            }
        }

        [Category("2 - Location")]
        [DisplayName("Location Distance")]
        [Description("Distance from tower center (ft/m)")]
        public float LocationDistance
        {
            // Measured from the tower centre. LocationAzimuth below gives the direction of that
            // offset, while Azimuth above gives where the antenna points.
            get => _antenna.LocationDistance;
            set
            {
                _antenna.LocationDistance = value;
                OnPropertyChanged("LocationDistance");
            }
        }

        [Category("2 - Location")]
        [DisplayName("Location Azimuth")]
        [Description("Attachment azimuth (degrees)")]
        public float LocationAzimuth
        {
            get => _antenna.LocationAzimuth;
            set
            {
                _antenna.LocationAzimuth = value;
                OnPropertyChanged("LocationAzimuth");
            }
        }

        [Category("3 - Additional Properties")]
        [DisplayName("Shielding")]
        [Description("Shielding factor")]
        public float Shielding
        {
            // A plain float copied straight through to the model, with no clamping.
            get => _antenna.Shielding;
            set
            {
                _antenna.Shielding = value;
                OnPropertyChanged("Shielding");
            }
        }

        /// <summary>
        /// Returns the wrapped MicrowaveAntenna; ApplyChanges is empty because edits are already
        /// applied.
        /// </summary>
        public override object GetOriginalObject() => _antenna;
        public override void ApplyChanges() { }
    }

    /// <summary>
    /// PropertyGrid item for antennas
    /// </summary>
    public class AntennaPropertyGridItem : PropertyGridItemBase
    {
        /// <summary>
        /// The antenna being edited. Unlike the other items, this class keeps no separate
        /// unit-system field.
        /// </summary>
        private readonly Antenna _antenna;

        public AntennaPropertyGridItem(Antenna antenna, UnitSystem units) : base(units)
        {
            _antenna = antenna;
        }

        /// <summary>
        /// A constant that tags the grid item as an antenna. Its "0 -" category places it above the
        /// basic properties.
        /// </summary>
        [Category("0 - Member Type")]
        [DisplayName("Member Type")]
        [Description("Type of structural member")]
        [ReadOnly(true)]
        public MemberType MemberType => MemberType.Antenna;

        /// <summary>
        /// Read-only because it names the definition file the antenna came from. It has no setter,
        /// so it cannot be edited through the grid.
        /// </summary>
        [Category("1 - Basic Properties")]
        [DisplayName("Name")]
        [Description("Antenna definition file name")]
        [ReadOnly(true)]
        public string Name => _antenna.Name;

        [Category("1 - Basic Properties")]
        [DisplayName("Antenna ID")]
        [Description("Unique antenna identifier")]
        public short AntennaID
        {
            // The id is a short, so values outside -32768..32767 cannot be assigned to this
            // property.
            get => _antenna.AntennaID;
            set
            {
                _antenna.AntennaID = value;
                OnPropertyChanged("AntennaID");
            }
        }

        [Category("1 - Basic Properties")]
        [DisplayName("Mount ID")]
        [Description("Associated mount identifier")]
        public short MountID
        {
            // Links this antenna to a mount. Nothing here checks that a mount with this id exists.
            get => _antenna.MountID;
            set
            {
                _antenna.MountID = value;
                OnPropertyChanged("MountID");
            }
        }

        [Category("1 - Basic Properties")]
        [DisplayName("Mount Element ID")]
        [Description("Mount element identifier")]
        public short MountElementID
        {
            get => _antenna.MountElementID;
            set
            {
                _antenna.MountElementID = value;
                OnPropertyChanged("MountElementID");
            }
        }

        [Category("2 - Location")]
        [DisplayName("Elevation")]
        [Description("Vertical position (ft/m)")]
        public float Elevation
        {
            // Elevation, Distance and Azimuth together place the antenna relative to the tower
            // centre.
            get => _antenna.Elevation;
            set
            {
                _antenna.Elevation = value;
                OnPropertyChanged("Elevation");
            }
        }

        [Category("2 - Location")]
        [DisplayName("Distance")]
        [Description("Distance from tower center (ft/m)")]
        public float Distance
        {
            get => _antenna.Distance;
            set
            {
                _antenna.Distance = value;
                OnPropertyChanged("Distance");
            }
        }

        [Category("2 - Location")]
        [DisplayName("Azimuth")]
        [Description("Direction from North (degrees)")]
        public float Azimuth
        {
            get => _antenna.Azimuth;
            set
            {
                _antenna.Azimuth = value;
                OnPropertyChanged("Azimuth");
            }
        }

        [Category("3 - Orientation")]
        [DisplayName("Horizontal")]
        [Description("Horizontal rotation (degrees)")]
        public float OrientationHorizontal
        {
            // The three orientation angles are stored separately and none of them is normalised.
            // How they combine into a rotation is left to the code that reads the model.
            get => _antenna.OrientationHorizontal;
            set
            {
                _antenna.OrientationHorizontal = value;
                OnPropertyChanged("OrientationHorizontal");
            }
        }

        [Category("3 - Orientation")]
        [DisplayName("Vertical")]
        [Description("Vertical tilt (degrees)")]
        public float OrientationVertical
        {
            get => _antenna.OrientationVertical;
            set
            {
                _antenna.OrientationVertical = value;
                OnPropertyChanged("OrientationVertical");
            }
        }

        [Category("3 - Orientation")]
        [DisplayName("Roll")]
        [Description("Roll angle (degrees)")]
        public float OrientationRoll
        {
            get => _antenna.OrientationRoll;
            set
            {
                _antenna.OrientationRoll = value;
                OnPropertyChanged("OrientationRoll");
            }
        }

        [Category("4 - Additional Properties")]
        [DisplayName("Ka Factor")]
        [Description("Aerodynamic shape factor")]
        public float Ka
        {
            // The aerodynamic factor is passed through unchanged, with no lower or upper bound.
            get => _antenna.Ka;
            set
            {
                _antenna.Ka = value;
                OnPropertyChanged("Ka");
            }
        }

        /// <summary>
        /// Returns the wrapped Antenna; the empty ApplyChanges reflects that edits are immediate.
        /// </summary>
        public override object GetOriginalObject() => _antenna;
        public override void ApplyChanges() { }
    }

    /// <summary>
    /// PropertyGrid item for antenna mounts
    /// </summary>
    public class AntennaMountPropertyGridItem : PropertyGridItemBase
    {
        /// <summary>
        /// The mount being edited. Its properties match AntennaPropertyGridItem, except that it has
        /// no AntennaID.
        /// </summary>
        private readonly AntennaMount _mount;

        public AntennaMountPropertyGridItem(AntennaMount mount, UnitSystem units) : base(units)
        {
            _mount = mount;
        }

        /// <summary>
        /// A constant that tags the item as a mount for the grid.
        /// </summary>
        [Category("0 - Member Type")]
        [DisplayName("Member Type")]
        [Description("Type of structural member")]
        [ReadOnly(true)]
        public MemberType MemberType => MemberType.Mount;

        [Category("1 - Basic Properties")]
        [DisplayName("Name")]
        [Description("Antenna mount definition file name")]
        [ReadOnly(true)]
        public string Name => _mount.Name;

        [Category("1 - Basic Properties")]
        [DisplayName("Mount ID")]
        [Description("Unique mount identifier")]
        public short MountID
        {
            // A short, like the antenna ids, so it keeps the same -32768..32767 range.
            get => _mount.MountID;
            set
            {
                _mount.MountID = value;
                OnPropertyChanged("MountID");
            }
        }

        [Category("1 - Basic Properties")]
        [DisplayName("Mount Element ID")]
        [Description("Mount element identifier")]
        public short MountElementID
        {
            get => _mount.MountElementID;
            set
            {
                _mount.MountElementID = value;
                OnPropertyChanged("MountElementID");
            }
        }

        [Category("2 - Location")]
        [DisplayName("Elevation")]
        [Description("Vertical position (ft/m)")]
        public float Elevation
        {
            get => _mount.Elevation;
            set
            {
                _mount.Elevation = value;
                OnPropertyChanged("Elevation");
            }
        }

        [Category("2 - Location")]
        [DisplayName("Distance")]
        [Description("Distance from tower center (ft/m)")]
        public float Distance
        {
            get => _mount.Distance;
            set
            {
                _mount.Distance = value;
                OnPropertyChanged("Distance");
            }
        }

        [Category("2 - Location")]
        [DisplayName("Azimuth")]
        [Description("Direction from North (degrees)")]
        public float Azimuth
        {
            // The direction of the mount's offset from the tower centre, in degrees from North as
            // the description states.
            get => _mount.Azimuth;
            set
            {
                _mount.Azimuth = value;
                OnPropertyChanged("Azimuth");
            }
        }

        [Category("3 - Orientation")]
        [DisplayName("Horizontal")]
        [Description("Horizontal rotation (degrees)")]
        public float OrientationHorizontal
        {
            // Like the antenna orientation, the mount's angles are stored as entered and never
            // wrapped.
            get => _mount.OrientationHorizontal;
            set
            {
                _mount.OrientationHorizontal = value;
                OnPropertyChanged("OrientationHorizontal");
            }
        }

        [Category("3 - Orientation")]
        [DisplayName("Vertical")]
        [Description("Vertical tilt (degrees)")]
        public float OrientationVertical
        {
            get => _mount.OrientationVertical;
            set
            {
                _mount.OrientationVertical = value;
                OnPropertyChanged("OrientationVertical");
            }
        }

        [Category("3 - Orientation")]
        [DisplayName("Roll")]
        [Description("Roll angle (degrees)")]
        public float OrientationRoll
        {
            get => _mount.OrientationRoll;
            set
            {
                _mount.OrientationRoll = value;
                OnPropertyChanged("OrientationRoll");
            }
        }

        [Category("4 - Additional Properties")]
        [DisplayName("Ka Factor")]
        [Description("Aerodynamic shape factor")]
        public float Ka
        {
            // The mount's aerodynamic factor, stored unchanged.
            get => _mount.Ka;
            set
            {
                _mount.Ka = value;
                OnPropertyChanged("Ka");
            }
        }

        /// <summary>
        /// Returns the wrapped AntennaMount.
        /// </summary>
        public override object GetOriginalObject() => _mount;
        public override void ApplyChanges() { }
    }

    /// <summary>
    /// PropertyGrid item for Material with type selection
    /// </summary>
    public class MaterialPropertyGridItem : PropertyGridItemBase
    {
        /// <summary>
        /// The material being edited and described by ToString.
        /// </summary>
        private readonly Material _material;
        /// <summary>
        /// Kept from the constructor, but no member of this class reads it.
        /// </summary>
        private readonly List<Material> _availableMaterials;
        private readonly UnitSystem _units;

        public MaterialPropertyGridItem(
            Material material,
            List<Material> availableMaterials,
            UnitSystem units) : base(units)
        {
            // The unit system goes to the base constructor only; _units is not assigned.
            _material = material;
            _availableMaterials = availableMaterials;
        }

        [Category("1 - Identification")]
        [DisplayName("Material ID")]
        [Description("Material ID number")]
        [ReadOnly(true)]
        public int ID => _material.ID;

        [Category("1 - Identification")]
        [DisplayName("Type Code")]
        [Description("Material type code: L, WF, T, C, PL, HSS, RHS, SR")]
        public string MaterialTypeCode
        {
            // Free text. ToString picks its layout from _material.MaterialType, not from this
            // code, so editing the code changes the label text but not the layout chosen.
            get => _material.MaterialTypeCode;
            set
            {
                _material.MaterialTypeCode = value;
                OnPropertyChanged("MaterialTypeCode");
            }
        }

        [Category("1 - Identification")]
        [DisplayName("Number of Elements")]
        [Description("Number of elements (e.g., 2 for double angle)")]
        public int NumberOfElements
        {
            // Appears first in every label ToString builds, for example 2 for a double angle.
            get => _material.NumberOfElements;
            set
            {
                _material.NumberOfElements = value;
                OnPropertyChanged("NumberOfElements");
            }
        }

        [Category("2 - Dimensions")]
        [DisplayName("Width")]
        [Description("Width dimension (in/mm)")]
        public float Width
        {
            // Width and Height appear in every layout, but the Channel layout prints Height first.
            get => _material.Width;
            set
            {
                _material.Width = value;
                OnPropertyChanged("Width");
            }
        }

        [Category("2 - Dimensions")]
        [DisplayName("Height")]
        [Description("Height dimension (in/mm)")]
        public float Height
        {
            get => _material.Height;
            set
            {
                _material.Height = value;
                OnPropertyChanged("Height");
            }
        }

        [Category("3 - Thickness")]
        [DisplayName("Web Thickness")]
        [Description("Web thickness (in/mm)")]
        public float WebThickness
        {
            // ToString uses this as the thickness only when FlangeThickness is exactly zero, and
            // prints it by name in the WideFlange layout.
            get => _material.WebThickness;
            set
            {
                _material.WebThickness = value;
                OnPropertyChanged("WebThickness");
            }
        }

        [Category("3 - Thickness")]
        [DisplayName("Flange Thickness")]
        [Description("Flange thickness (in/mm)")]
        public float FlangeThickness
        {
            get => _material.FlangeThickness;
            set
            {
                _material.FlangeThickness = value;
                OnPropertyChanged("FlangeThickness");
            }
        }

        [Category("4 - Additional Properties")]
        [DisplayName("Corner Radius")]
        [Description("Corner radius (in/mm)")]
        public float CornerRadius
        {
            // Stored for the model only; ToString does not include it in any label.
            get => _material.CornerRadius;
            set
            {
                _material.CornerRadius = value;
                OnPropertyChanged("CornerRadius");
            }
        }

        [Category("4 - Additional Properties")]
        [DisplayName("Orientation")]
        [Description("Material orientation (degrees)")]
        public float Orientation
        {
            // Not part of the label; passed straight to the model.
            get => _material.Orientation;
            set
            {
                _material.Orientation = value;
                OnPropertyChanged("Orientation");
            }
        }

        /// <summary>
        /// Returns the wrapped Material; ApplyChanges is empty because the setters write directly.
        /// </summary>
        public override object GetOriginalObject() => _material;
        public override void ApplyChanges() { }

        /// <summary>
        /// Builds a short label in the form "count code dimensions", reading through the public
        /// properties so it matches what the grid shows.
        /// </summary>
        public override string ToString()
        {
            // Uses the flange thickness unless it is exactly 0, and the web thickness otherwise.
            // With web 0.25 and flange 0 the result is 0.25; with web 0.25 and flange 0.375 it is
            // 0.375.
            var _thickness = (FlangeThickness == 0) ? WebThickness : FlangeThickness;

            // The layout depends on MaterialType. SolidRound, Tee and Bar add the chosen
            // thickness, WideFlange lists both thicknesses, and Channel swaps to height x width.
            // For example, a Channel with 1 element, code "C", width 2 and height 6 gives "1 C 6 x
            // 2". Floats are formatted with the current culture, and types not listed fall back to
            // the base class's ToString.
            return _material.MaterialType switch
            {
                MaterialType.Pipe  => $"{NumberOfElements} {MaterialTypeCode} {Width} x {Height}",
                MaterialType.SolidRound  => $"{NumberOfElements} {MaterialTypeCode} {Width} x {Height} x {_thickness}",
                MaterialType.Tee  => $"{NumberOfElements} {MaterialTypeCode} {Width} x {Height} x {_thickness}",
                MaterialType.WideFlange => $"{NumberOfElements} {MaterialTypeCode} {Width} x {Height} x {WebThickness} x {FlangeThickness}",
                MaterialType.Channel => $"{NumberOfElements} {MaterialTypeCode} {Height} x {Width}",
                MaterialType.Hollow => $"{NumberOfElements} {MaterialTypeCode} {Width} x {Height}",
                MaterialType.Bar => $"{NumberOfElements} {MaterialTypeCode} {Width} x {Height} x {_thickness}",
                MaterialType.Plate  => $"{NumberOfElements} {MaterialTypeCode} {Width} x {Height}",
                _ => base.ToString()
            };
        }

    }
}
