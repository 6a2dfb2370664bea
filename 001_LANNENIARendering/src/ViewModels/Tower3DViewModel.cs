/*
 * Holds what a WPF 3D tower view binds to: per-part visibility switches and colors, a selection
 * list with previous/next navigation, and a Model3DGroup built from the current Tower.
 * RebuildGeometry turns the tower into cached mesh data through one builder per part. Before
 * building, it converts offset-format appurtenances to polar ones and maps each converted object
 * to its offset rows. RebuildVisuals then turns those meshes into colored models. Select methods
 * fill the grid item list and index that every model factory reads to pick selection, dimmed,
 * hover or base color. Selections also reach a lazily created plan view panel, and the cached
 * meshes feed the PDF and DXF exports.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media.Media3D;
using System.Windows.Media;
using LANNENIA.Core.Enums;
using LANNENIA.Core.Extensions;
using LANNENIA.Core.Models;
using LANNENIA.Rendering.Builders;
using LANNENIA.Rendering.Builders.DiscreteAppurtenance;
using LANNENIA.Rendering.Builders.GuyCableGeometry;
using LANNENIA.Rendering.Builders.LadderGeometry;
using LANNENIA.Rendering.Builders.MicrowaveAntennaBuilder;
using LANNENIA.Rendering.Builders.Monopole;
using LANNENIA.Rendering.Builders.OutriggerGeometry;
using LANNENIA.Rendering.Builders.ShroudGeometry;
using LANNENIA.Rendering.Builders.TxLineGeometry;
using LANNENIA.Rendering.Helpers;
using LANNENIA.Rendering.Common;
using Material = LANNENIA.Core.Models.Material;

namespace LANNENIA.Rendering.ViewModels
{
    /// <summary>
    /// Change notification is raised by hand through OnPropertyChanged. Most setters announce their
    /// own name, and setters that also change other bound values announce those by nameof as well.
    /// </summary>
    public class Tower3DViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// The lattice builder also stores Units, TowerAzimuth and FaceWidthMode for this class, so
        /// those properties have no backing fields here. It also converts a face width and leg
        /// count into a radius for GetTowerRadiusAtElevation.
        /// </summary>
        private readonly TowerGeometryBuilder _geometryBuilder;
        private readonly LANNENIA.Rendering.Builders.LadderGeometry.LadderGeometryBuilder _ladderBuilder;
        private readonly LANNENIA.Rendering.Builders.DiscreteAppurtenance.DiscreteAppGeometryBuilder _discreteAppBuilder;
        private readonly LANNENIA.Rendering.Builders.MicrowaveAntennaBuilder.MicrowaveAntennaBuilder _microwaveBuilder;
        private readonly LANNENIA.Rendering.Builders.TxLineGeometry.TxLineGeometryBuilder _txLineBuilder;
        private readonly LANNENIA.Rendering.Builders.Antenna.AntennaGeometryBuilder _antennaBuilder;
        private readonly LANNENIA.Rendering.Builders.Monopole.MonopoleGeometryBuilder _monopoleBuilder;
        private readonly LANNENIA.Rendering.Builders.GuyCableGeometry.GuyCableGeometryBuilder _guyCableBuilder;
        private readonly LANNENIA.Rendering.Builders.OutriggerGeometry.OutriggerGeometryBuilder _outriggerBuilder;
        private readonly LANNENIA.Rendering.Builders.ShroudGeometry.ShroudGeometryBuilder _shroudBuilder;
        private Tower _tower;
        private Project _project;

        // Transmission line databases (imperial and metric), loaded at construction.
        public System.Collections.ObjectModel.ObservableCollection<LANNENIA.Common.Helpers.TxLineDB.TxLineDBModel> TxLinesDBI { get; set; } =
            new System.Collections.ObjectModel.ObservableCollection<LANNENIA.Common.Helpers.TxLineDB.TxLineDBModel>();
        /// <summary>
        /// Both collections are handed to the feed line builder in the constructor before
        /// LoadTxLineDB runs. Loading clears and refills these same instances rather than assigning
        /// new ones, so the builder keeps seeing the loaded rows.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<LANNENIA.Common.Helpers.TxLineDB.TxLineDBModel> TxLinesDBM { get; set; } =
            new System.Collections.ObjectModel.ObservableCollection<LANNENIA.Common.Helpers.TxLineDB.TxLineDBModel>();
        private string pathProgramData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
        /// <summary>
        /// Lattice mesh data. It is null for monopoles, where _monopoleMeshData is used instead, so
        /// after RebuildGeometry at most one of the two is set.
        /// </summary>
        private TowerMeshData _towerMeshData;
        /// <summary>
        /// Grid items for the current selection, with _currentPropertyGridItemIndex pointing into
        /// the list. Every model factory treats a non-empty list as an active selection and
        /// recolors whatever does not match it.
        /// </summary>
        private List<PropertyGridItemBase> _selectedPropertyGridItems = new List<PropertyGridItemBase>();
        private Model3DGroup _towerModel;
        private MemberData _selectedMember;
        private MemberData _hoveredMember;
        private PropertyGridItemBase _selectedPropertyGridItem;
        /// <summary>
        /// Filled by StoreOriginalColors at the start of each selection and emptied by
        /// RestoreOriginalColors.
        /// </summary>
        private Dictionary<MemberData, Color> _originalMemberColors = new Dictionary<MemberData, Color>();
        private int _currentPropertyGridItemIndex;
        private Color _originalSelectionColor;

        /// <summary>
        /// Maps each converted polar object to the offset row shown for it in the property grid;
        /// for a grouped ladder or feed line this is the group's lowest row. It is rebuilt by
        /// RebuildGeometry and stays empty outside offset mode and for monopoles.
        /// </summary>
        private Dictionary<object, object> _polarToOffsetMap = new Dictionary<object, object>();
        /// <summary>
        /// Reverse map from every offset row to the polar object it became. Several rows of one
        /// ladder or feed line group point to the same object. The model factories and the
        /// ForOffset lookups use it to match offset selections against mesh source objects.
        /// </summary>
        private Dictionary<object, object> _offsetToPolarMap = new Dictionary<object, object>();
        /// <summary>
        /// These hold the last conversion results. They are kept only in offset mode and reset to
        /// empty lists otherwise; GetConvertedDiscreteApps hands out the discrete app list.
        /// </summary>
        private List<Ladder> _convertedLadders = new List<Ladder>();
        private List<TxLine> _convertedTxLines = new List<TxLine>();
        private List<DiscreteApp> _convertedDiscreteApps = new List<DiscreteApp>();
        private List<MicrowaveAntenna> _convertedMicrowaveAntennas = new List<MicrowaveAntenna>();
        private List<Antenna> _convertedAntennas = new List<Antenna>();
        private List<AntennaMount> _convertedAntennaMounts = new List<AntennaMount>();

        /// <summary>
        /// Translucent gray (alpha 80 of 255) that the shroud, microwave antenna and monopole
        /// factories give to parts outside the current selection. CreateMemberModel dims with
        /// opaque LightGray instead.
        /// </summary>
        private static readonly Color DimmedColor = Color.FromArgb(80, 180, 180, 180);
        
        /// <summary>
        /// Visibility switches read by RebuildVisuals. ShowTower gates both the lattice members and
        /// the monopole, while the appurtenance switches act on their own whatever ShowTower says.
        /// </summary>
        private bool _showMonopole = true;
        private bool _showTower = true;
        private bool _showLegs = true;
        private bool _showHorizontals = true;
        private bool _showDiagonals = true;
        private bool _showSubMembers = true;
        private bool _showInternalBracing = true;
        private bool _showLadders = true;
        private bool _showDiscreteApps = true;
        private bool _showTxLines = true;
        private bool _showAntennas = true;
        private bool _showAntennaMounts = true;
        private bool _showMicrowaveAntennas = true;
        private bool _showGuyCables = true;
        private bool _showOutriggers = true;
        private bool _showShrouds = true;
        private Color _holeInShellColor;
        private Color _flangeColor;
        private Color _boltHoleColor;
        private Color _legColor;
        private Color _horizontalColor;
        private Color _diagonalColor;
        private Color _subHorizontalColor;
        private Color _subDiagonalColor;
        private Color _internalBracingColor;
        private Color _ladderColor;
        private Color _discreteAppColor;
        private Color _txLineColor;
        private Color _antennaColor;
        private Color _antennaMountColor;
        private Color _microwaveAntennaColor;
        private Color _guyCableColor;
        private Color _outriggerColor;
        private Color _shroudColor;
        /// <summary>
        /// GetSectionColor cycles through this list by section index. The list must not be empty
        /// because the index is taken modulo its count.
        /// </summary>
        private List<Color> _sectionColors = new List<Color>
        {
            Colors.Bisque,
            Colors.Bisque
        };
        private Color _wireframeColor = Colors.Black;

        private MonopoleMeshData _monopoleMeshData;
        private Color _selectionColor;
        private Color _hoverColor;
        /// <summary>
        /// Wireframe draws members as thin tubes, SolidWithWireframe adds extracted edges in
        /// WireframePoints, and any other mode draws solids without edge points.
        /// </summary>
        private RenderMode _renderMode;
        private System.Windows.Media.Media3D.Point3DCollection _wireframePoints;
        /// <summary>
        /// Per-part mesh caches written only by RebuildGeometry and read by RebuildVisuals, the
        /// lookup methods and ExportDxf. Each is null before the first rebuild and after a rebuild
        /// with no tower; otherwise it holds a fresh list from that rebuild.
        /// </summary>
        private List<LadderMeshData> _ladderMeshData;
        private List<DiscreteAppMeshData> _discreteAppMeshData;
        private List<ParabolicMeshData> _microwaveMeshData;
        private List<TxLineMeshData> _txLineMeshData;
        private List<DiscreteAppMeshData> _antennaMeshData;
        private List<DiscreteAppMeshData> _antennaMountMeshData;
        private List<GuyCableMeshData> _guyCableMeshData;
        private List<DiscreteAppMeshData> _outriggerMeshData;
        private List<ShroudMeshData> _shroudMeshData;
        private double _wireframeThickness = 1.0;
        private bool _useOrthographic = true;
        /// <summary>
        /// This value is copied to WireframeHelper's threshold only when the property is assigned,
        /// so until then the helper keeps whatever threshold it already has.
        /// </summary>
        private double _wireframeFeatureAngle = 15.0;
        /// <summary>
        /// Group of the member last set through SelectedMember; 0 means no group. CreateMemberModel
        /// highlights every member with the same positive GroupID while the selection list is
        /// empty.
        /// </summary>
        private int _selectedGroupID = 0;

        /// <summary>
        /// Raised at the end of RebuildGeometry after the visuals have been rebuilt. It is not
        /// raised when the tower is null.
        /// </summary>
        public event EventHandler GeometryRebuilt;

        /// <summary>
        /// Builders are created before InitializeColors, whose setters each call RebuildVisuals;
        /// with no mesh data yet those calls only set TowerModel to null. The feed line builder
        /// receives both database collections before LoadTxLineDB fills them, and that loading can
        /// show message boxes from inside the constructor.
        /// </summary>
        public Tower3DViewModel()
        {
            _geometryBuilder = new TowerGeometryBuilder();
            _ladderBuilder = new LANNENIA.Rendering.Builders.LadderGeometry.LadderGeometryBuilder();
            _discreteAppBuilder = new LANNENIA.Rendering.Builders.DiscreteAppurtenance.DiscreteAppGeometryBuilder();
            _microwaveBuilder = new LANNENIA.Rendering.Builders.MicrowaveAntennaBuilder.MicrowaveAntennaBuilder();
            _antennaBuilder = new LANNENIA.Rendering.Builders.Antenna.AntennaGeometryBuilder();
            _txLineBuilder = new LANNENIA.Rendering.Builders.TxLineGeometry.TxLineGeometryBuilder(TxLinesDBI, TxLinesDBM);
            _monopoleBuilder = new LANNENIA.Rendering.Builders.Monopole.MonopoleGeometryBuilder();
            _guyCableBuilder = new LANNENIA.Rendering.Builders.GuyCableGeometry.GuyCableGeometryBuilder();
            _outriggerBuilder = new LANNENIA.Rendering.Builders.OutriggerGeometry.OutriggerGeometryBuilder();
            _shroudBuilder = new LANNENIA.Rendering.Builders.ShroudGeometry.ShroudGeometryBuilder();
            InitializeColors();
            LoadTxLineDB();
        }

        /// <summary>
        /// Defaults go through the public setters so bound controls get change notifications.
        /// Setting LegColor already copies the color into all five other lattice member colors, so
        /// the next five lines store the same value again.
        /// </summary>
        private void InitializeColors()
        {
            LegColor = Colors.Green;
            HorizontalColor = LegColor;
            DiagonalColor = LegColor;
            SubHorizontalColor = LegColor;
            SubDiagonalColor = LegColor;
            InternalBracingColor = LegColor;
            LadderColor = Colors.Azure;
            DiscreteAppColor = Colors.Yellow;
            TxLineColor = Colors.LightBlue;
            MicrowaveAntennaColor = Colors.Silver;
            AntennaColor = Colors.DarkCyan;
            AntennaMountColor = Colors.DarkGoldenrod;
            FlangeColor = Colors.LightSteelBlue;
            BoltHoleColor = Colors.DarkSlateGray;
            HoleInShellColor = Colors.DarkRed;
            GuyCableColor = Colors.Black;
            OutriggerColor = Colors.Peru;
            ShroudColor = Colors.LightSlateGray;
            SelectionColor = Colors.Red;
            HoverColor = Colors.Yellow;
        }

        /// <summary>
        /// Applied only to monopole hole-in-shell meshes. Like most color setters here, it rebuilds
        /// every visual on each assignment, even when the value is unchanged.
        /// </summary>
        public Color HoleInShellColor
        {
            get => _holeInShellColor;
            set
            {
                _holeInShellColor = value;
                OnPropertyChanged();
                RebuildVisuals();
            }
        }

        /// <summary>
        /// Applied to flange plates in AddFlangeToModel; bolt holes and gussets use their own
        /// colors.
        /// </summary>
        public Color FlangeColor
        {
            get => _flangeColor;
            set
            {
                _flangeColor = value;
                OnPropertyChanged();
                RebuildVisuals();
            }
        }

        public Color BoltHoleColor
        {
            get => _boltHoleColor;
            set
            {
                _boltHoleColor = value;
                OnPropertyChanged();
                RebuildVisuals();
            }
        }

        /// <summary>
        /// Only honoured while ShowTower is also true, because RebuildVisuals checks both before
        /// drawing the pole.
        /// </summary>
        public bool ShowMonopole
        {
            get => _showMonopole;
            set
            {
                _showMonopole = value;
                OnPropertyChanged();
                RebuildVisuals();
            }
        }

        // Setting the leg color applies it to all tower member colors
        public Color LegColor
        {
            get => _legColor;
            set
            {
                // Writes the other five backing fields directly and raises their notifications
                // here, then rebuilds once. RebuildVisuals draws every lattice member, the
                // monopole shell and flange gussets in LegColor, so this is the color change that
                // actually appears on screen.
                _legColor = value;
                OnPropertyChanged();
                _horizontalColor = value;
                OnPropertyChanged(nameof(HorizontalColor));
                _diagonalColor = value;
                OnPropertyChanged(nameof(DiagonalColor));
                _subHorizontalColor = value;
                OnPropertyChanged(nameof(SubHorizontalColor));
                _subDiagonalColor = value;
                OnPropertyChanged(nameof(SubDiagonalColor));
                _internalBracingColor = value;
                OnPropertyChanged(nameof(InternalBracingColor));
                RebuildVisuals();
            }
        }

        /// <summary>
        /// Unlike LegColor, this setter and the four after it do not rebuild visuals.
        /// RebuildVisuals draws lattice members in LegColor, so within this class these values are
        /// read only by StoreOriginalColors.
        /// </summary>
        public Color HorizontalColor
        {
            get => _horizontalColor;
            set
            {
                _horizontalColor = value;
                OnPropertyChanged();
            }
        }

        public Color DiagonalColor
        {
            get => _diagonalColor;
            set
            {
                _diagonalColor = value;
                OnPropertyChanged();
            }
        }

        public Color SubHorizontalColor
        {
            get => _subHorizontalColor;
            set
            {
                _subHorizontalColor = value;
                OnPropertyChanged();
            }
        }

        public Color SubDiagonalColor
        {
            get => _subDiagonalColor;
            set
            {
                _subDiagonalColor = value;
                OnPropertyChanged();
            }
        }

        public Color InternalBracingColor
        {
            get => _internalBracingColor;
            set
            {
                _internalBracingColor = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Master switch for lattice members and the monopole. Ladders, feed lines and other
        /// appurtenances stay visible under their own switches when it is off.
        /// </summary>
        public bool ShowTower
        {
            get => _showTower;
            set
            {
                _showTower = value;
                OnPropertyChanged();
                RebuildVisuals();
            }
        }

        /// <summary>
        /// In RebuildVisuals each member-type switch is ANDed with ShowTower for every panel.
        /// </summary>
        public bool ShowLegs
        {
            get => _showLegs;
            set
            {
                _showLegs = value;
                OnPropertyChanged();
                RebuildVisuals();
            }
        }

        public bool ShowHorizontals
        {
            get => _showHorizontals;
            set
            {
                _showHorizontals = value;
                OnPropertyChanged();
                RebuildVisuals();
            }
        }

        public bool ShowDiagonals
        {
            get => _showDiagonals;
            set
            {
                _showDiagonals = value;
                OnPropertyChanged();
                RebuildVisuals();
            }
        }

        /// <summary>
        /// One switch covers both sub-horizontals and sub-diagonals; they cannot be hidden
        /// separately.
        /// </summary>
        public bool ShowSubMembers
        {
            get => _showSubMembers;
            set
            {
                _showSubMembers = value;
                OnPropertyChanged();
                RebuildVisuals();
            }
        }

        public bool ShowInternalBracing
        {
            get => _showInternalBracing;
            set
            {
                _showInternalBracing = value;
                OnPropertyChanged();
                RebuildVisuals();
            }
        }

        /// <summary>
        /// Applied to every member of every ladder mesh. Ladders are not colored per section.
        /// </summary>
        public Color LadderColor
        {
            get => _ladderColor;
            set
            {
                _ladderColor = value;
                OnPropertyChanged();
                RebuildVisuals();
            }
        }

        public bool ShowLadders
        {
            get => _showLadders;
            set
            {
                _showLadders = value;
                OnPropertyChanged();
                RebuildVisuals();
            }
        }

        public Color DiscreteAppColor
        {
            get => _discreteAppColor;
            set
            {
                _discreteAppColor = value;
                OnPropertyChanged();
                RebuildVisuals();
            }
        }

        public bool ShowDiscreteApps
        {
            get => _showDiscreteApps;
            set
            {
                _showDiscreteApps = value;
                OnPropertyChanged();
                RebuildVisuals();
            }
        }

        public Color TxLineColor
        {
            get => _txLineColor;
            set
            {
                _txLineColor = value;
                OnPropertyChanged();
                RebuildVisuals();
            }
        }

        public bool ShowTxLines
        {
            get => _showTxLines;
            set
            {
                _showTxLines = value;
                OnPropertyChanged();
                RebuildVisuals();
            }
        }

        /// <summary>
        /// This setter and the three after it compare against the current value and skip the
        /// notification and rebuild when nothing changes. The other color and visibility setters
        /// rebuild on every assignment.
        /// </summary>
        public Color AntennaColor
        {
            get => _antennaColor;
            set
            {
                if (_antennaColor != value)
                {
                    _antennaColor = value;
                    OnPropertyChanged();
                    RebuildVisuals();
                }
            }
        }

        public bool ShowAntennas
        {
            get => _showAntennas;
            set
            {
                if (_showAntennas != value)
                {
                    _showAntennas = value;
                    OnPropertyChanged();
                    RebuildVisuals();
                }
            }
        }

        public Color AntennaMountColor
        {
            get => _antennaMountColor;
            set
            {
                if (_antennaMountColor != value)
                {
                    _antennaMountColor = value;
                    OnPropertyChanged();
                    RebuildVisuals();
                }
            }
        }

        public bool ShowAntennaMounts
        {
            get => _showAntennaMounts;
            set
            {
                if (_showAntennaMounts != value)
                {
                    _showAntennaMounts = value;
                    OnPropertyChanged();
                    RebuildVisuals();
                }
            }
        }

        public Color MicrowaveAntennaColor
        {
            get => _microwaveAntennaColor;
            set
            {
                _microwaveAntennaColor = value;
                OnPropertyChanged();
                RebuildVisuals();
            }
        }

        public bool ShowMicrowaveAntennas
        {
            get => _showMicrowaveAntennas;
            set
            {
                _showMicrowaveAntennas = value;
                OnPropertyChanged();
                RebuildVisuals();
            }
        }

        /// <summary>
        /// Guy cables are drawn through CreateMemberModel like lattice members, so selection,
        /// dimming and hover colors take precedence over this base color.
        /// </summary>
        public Color GuyCableColor
        {
            get => _guyCableColor;
            set
            {
                _guyCableColor = value;
                OnPropertyChanged();
                RebuildVisuals();
            }
        }

        public bool ShowGuyCables
        {
            get => _showGuyCables;
            set
            {
                _showGuyCables = value;
                OnPropertyChanged();
                RebuildVisuals();
            }
        }

        public Color OutriggerColor
        {
            get => _outriggerColor;
            set
            {
                _outriggerColor = value;
                OnPropertyChanged();
                RebuildVisuals();
            }
        }

        public bool ShowOutriggers
        {
            get => _showOutriggers;
            set
            {
                _showOutriggers = value;
                OnPropertyChanged();
                RebuildVisuals();
            }
        }

        public Color ShroudColor
        {
            get => _shroudColor;
            set
            {
                _shroudColor = value;
                OnPropertyChanged();
                RebuildVisuals();
            }
        }

        public bool ShowShrouds
        {
            get => _showShrouds;
            set
            {
                _showShrouds = value;
                OnPropertyChanged();
                RebuildVisuals();
            }
        }

        /// <summary>
        /// The setter is private, so the shown item changes only through the Select, Navigate and
        /// Clear methods. These take it from the list entry at the current index, or set it to null
        /// when clearing.
        /// </summary>
        public PropertyGridItemBase SelectedPropertyGridItem
        {
            get => _selectedPropertyGridItem;
            private set
            {
                _selectedPropertyGridItem = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(HasSelection));
                OnPropertyChanged(nameof(SelectionNavigationText));
                // Every caller sets the item list and index first, so the buttons bound to these
                // follow single selections (member, panel, shroud) too.
                OnPropertyChanged(nameof(CanNavigatePrevious));
                OnPropertyChanged(nameof(CanNavigateNext));
            }
        }

        /// <summary>
        /// Tracks the single item shown in the grid. The model factories instead test whether the
        /// whole list is non-empty.
        /// </summary>
        public bool HasSelection => _selectedPropertyGridItem != null;

        /// <summary>
        /// One-based position for display: index 2 in a list of 5 reads "3 of 5". An empty list
        /// gives an empty string.
        /// </summary>
        public string SelectionNavigationText =>
            _selectedPropertyGridItems.Count == 0
                ? ""
                : $"{_currentPropertyGridItemIndex + 1} of {_selectedPropertyGridItems.Count}";

        public bool CanNavigatePrevious => _currentPropertyGridItemIndex > 0;

        /// <summary>
        /// With an empty list Count - 1 is -1, so this is false. With one item the test is 0 &lt;
        /// 0, also false, so single selections disable both navigation buttons.
        /// </summary>
        public bool CanNavigateNext => _currentPropertyGridItemIndex < _selectedPropertyGridItems.Count - 1;

        /// <summary>
        /// Builds a one-item list for a clicked lattice member. The panel comes from the member's
        /// own SourceSubObject and is null when that object is not a PanelGeometry; SelectMembers
        /// finds the panel by searching the mesh panels instead. This path does not notify the plan
        /// view.
        /// </summary>
        public void SelectMember(MemberData member)
        {
            if (member == null)
            {
                ClearSelection();
                return;
            }
            
            // Every Select method takes this snapshot before replacing the list. The snapshot
            // comes from the current color properties, not from the rendered models.
            StoreOriginalColors();
            
            // Extract the PanelGeometry that contains this member
            PanelGeometry panelGeometry = null;
            
            panelGeometry = member.SourceSubObject as PanelGeometry;
            
            var propertyGridItem = new MemberPropertyGridItem(member, panelGeometry, _tower?.Materials ?? new List<Material>(), Units);
            _selectedPropertyGridItems = new List<PropertyGridItemBase> { propertyGridItem };
            _currentPropertyGridItemIndex = 0;
            
            // Assigning the item raises the navigation notifications, so they reflect the index
            // set just above.
            SelectedPropertyGridItem = propertyGridItem;
            
            // Highlighting is a full RebuildVisuals, in which every model is recreated with the
            // color the factories derive from the new list.
            ApplySelectionHighlighting();
        }
        
        /// <summary>
        /// Builds one grid item per member in list order and shows the first, so previous/next walk
        /// through the members. A null or empty list clears the selection instead.
        /// </summary>
        public void SelectMembers(List<MemberData> members)
        {
            if (members == null || members.Count == 0)
            {
                ClearSelection();
                return;
            }
            
            StoreOriginalColors();
            
            _selectedPropertyGridItems = new List<PropertyGridItemBase>();
            
            foreach (var member in members)
            {
                // Extract the PanelGeometry that contains this member
                PanelGeometry panelGeometry = null;
                // The panel lookup needs both the tower's panels and lattice mesh data. For a
                // monopole _towerMeshData is null, so each item gets a null panel.
                if (_tower?.PanelGeometries != null && _towerMeshData != null)
                {
                    // PanelMeshData is already grouped by panel, so find which PanelMeshData owns
                    // this member via AllMembers, then get its PanelGeometry
                    var panelMeshData = _towerMeshData.Panels.FirstOrDefault(p => p.AllMembers.Contains(member));
                    // The search scans every panel's members once per selected member, so
                    // selecting n members costs n scans of the whole tower.
                    panelGeometry = panelMeshData?.PanelGeometry;
                }
                
                var propertyGridItem = new MemberPropertyGridItem(member, panelGeometry, _tower?.Materials ?? new List<Material>(), Units);
                _selectedPropertyGridItems.Add(propertyGridItem);
            }
            _currentPropertyGridItemIndex = 0;
            OnPropertyChanged(nameof(CanNavigatePrevious));
            OnPropertyChanged(nameof(CanNavigateNext));
            
            // The index was set to 0 above, so the first member in the list is shown.
            SelectedPropertyGridItem = _selectedPropertyGridItems[0];
            
            ApplySelectionHighlighting();
        }
        
        /// <summary>
        /// The panel item covers the whole panel: CreateMemberModel highlights every member whose
        /// SourceObject is this PanelGeometry. The plan view is not notified from here.
        /// </summary>
        public void SelectPanel(PanelGeometry panel, MastMaterial mastMaterial)
        {
            if (panel == null)
            {
                ClearSelection();
                return;
            }
            
            StoreOriginalColors();
            
            var propertyGridItem = new PanelGeometryGridItem(panel, mastMaterial, _tower?.Materials ?? new List<Material>(), Units);
            _selectedPropertyGridItems = new List<PropertyGridItemBase> { propertyGridItem };
            _currentPropertyGridItemIndex = 0;
            
            SelectedPropertyGridItem = propertyGridItem;
            
            ApplySelectionHighlighting();
        }
        
        /// <summary>
        /// Selects an app and, when its GroupID is nonzero, every non-comment app of that group, so
        /// previous/next steps through the group. The clicked object is a polar app from the mesh.
        /// In offset mode it is first mapped back to its offset row, so the grid edits the row
        /// stored in the tower.
        /// </summary>
        public void SelectDiscreteApp(DiscreteApp discreteApp)
        {
            if (discreteApp == null)
            {
                ClearSelection();
                return;
            }
            
            StoreOriginalColors();

            // When an offset app is clicked, find its polar counterpart to select the correct mesh groups
            if (IsOffsetMode && _polarToOffsetMap.TryGetValue(discreteApp, out var polarObj)
                && polarObj is DiscreteAppOffset offsetApp)
            {
                // Offset groups are ordered by elevation, then face azimuth. For rows at (100,
                // 240), (50, 0) and (100, 120) the order is (50, 0), (100, 120), (100, 240), and
                // clicking the last one opens at "3 of 3". IndexOf falling short leaves the index
                // at 0.
                if (offsetApp.GroupID != 0 && _tower?.DiscreteAppsOffset != null)
                {
                    var offsetGroup = _tower.DiscreteAppsOffset
                        .Where(da => da.GroupID == offsetApp.GroupID && da.IsCommentLine != "Y")
                        .OrderBy(da => da.Elevation).ThenBy(da => da.FaceAzimuth)
                        .ToList();

                    _selectedPropertyGridItems = new List<PropertyGridItemBase>();
                    foreach (var offsetItem in offsetGroup)
                        _selectedPropertyGridItems.Add(
                            new DiscreteAppOffsetPropertyGridItem(offsetItem, _tower?.Materials ?? new List<Material>(), Units));

                    var startIndex = offsetGroup.IndexOf(offsetApp);
                    _currentPropertyGridItemIndex = startIndex >= 0 ? startIndex : 0;
                }
                else
                {
                    var propertyGridItem = new DiscreteAppOffsetPropertyGridItem(
                        offsetApp, _tower?.Materials ?? new List<Material>(), Units);
                    _selectedPropertyGridItems = new List<PropertyGridItemBase> { propertyGridItem };
                    _currentPropertyGridItemIndex = 0;
                }
            }
            else
            {
                // Polar path
                if (discreteApp.GroupID != 0 && _tower?.DiscreteApps != null)
                {
                    // The polar group is ordered by elevation, then LocationAzimuth. Each item is
                    // given the tower's DiscreteAppurtenanceFormat, or 0 when there is no tower.
                    var groupDiscreteApps = _tower.DiscreteApps
                        .Where(da => da.GroupID == discreteApp.GroupID && da.IsCommentLine != "Y")
                        .OrderBy(da => da.Elevation)
                        .ThenBy(da => da.LocationAzimuth)
                        .ToList();
            
                    _selectedPropertyGridItems = new List<PropertyGridItemBase>();
                    foreach (var groupDA in groupDiscreteApps)
                    {
                        var groupPropertyGridItem = new DiscreteAppPropertyGridItem(groupDA, _tower?.Materials ?? new List<Material>(), Units, _tower?.DiscreteAppurtenanceFormat ?? 0);
                        _selectedPropertyGridItems.Add(groupPropertyGridItem);
                    }
            
                    var startIndex = groupDiscreteApps.IndexOf(discreteApp);
                    _currentPropertyGridItemIndex = startIndex >= 0 ? startIndex : 0;
                }
                else
                {
                    var propertyGridItem = new DiscreteAppPropertyGridItem(discreteApp, _tower?.Materials ?? new List<Material>(), Units, _tower?.DiscreteAppurtenanceFormat ?? 0);
                    _selectedPropertyGridItems = new List<PropertyGridItemBase> { propertyGridItem };
                    _currentPropertyGridItemIndex = 0;
                }
            }
    
            SelectedPropertyGridItem = _selectedPropertyGridItems[_currentPropertyGridItemIndex];
            OnPropertyChanged(nameof(CanNavigatePrevious));
            OnPropertyChanged(nameof(CanNavigateNext));
            OnPropertyChanged(nameof(SelectionNavigationText));
            ApplySelectionHighlighting();
            // Unlike the member, panel and shroud paths, this selection is also pushed to the plan
            // view.
            UpdatePlanViewSelection();
        }

        /// <summary>
        /// In offset mode the whole offset group behind the clicked ladder is listed by elevation.
        /// Navigation starts at the lowest row, the same row BuildOffsetMapping picked as the
        /// group's representative. Polar ladders are selected on their own.
        /// </summary>
        public void SelectLadder(Ladder ladder)
        {
            if (ladder == null)
            {
                ClearSelection();
                return;
            }

            StoreOriginalColors();

            if (IsOffsetMode && _polarToOffsetMap.TryGetValue(ladder, out var polarObj)
                && polarObj is LadderOffset offsetLadder)
            {
                // IsOffsetMode is false whenever _tower is null, so the tower is set on this
                // branch.
                var offsetGroup = _tower.LaddersOffset
                    .Where(l => l.Group == offsetLadder.Group && l.IsCommentLine != "Y")
                    .OrderBy(l => l.Elevation)
                    .ToList();

                _selectedPropertyGridItems = new List<PropertyGridItemBase>();
                foreach (var item in offsetGroup)
                    _selectedPropertyGridItems.Add(new LadderOffsetPropertyGridItem(item, _tower?.Materials ?? new List<Material>(), Units));

                _currentPropertyGridItemIndex = 0;
            }
            else
            {
                var propertyGridItem = new LadderPropertyGridItem(ladder, _tower?.Materials ?? new List<Material>(), Units);
                _selectedPropertyGridItems = new List<PropertyGridItemBase> { propertyGridItem };
                _currentPropertyGridItemIndex = 0;
            }

            SelectedPropertyGridItem = _selectedPropertyGridItems[_currentPropertyGridItemIndex];
            OnPropertyChanged(nameof(CanNavigatePrevious));
            OnPropertyChanged(nameof(CanNavigateNext));
            OnPropertyChanged(nameof(SelectionNavigationText));
            ApplySelectionHighlighting();
            UpdatePlanViewSelection();
        }
        
        /// <summary>
        /// Same shape as SelectLadder. The polar item is built with the tower's TxLinesCluster
        /// list, or an empty one, while the offset items take only Units.
        /// </summary>
        public void SelectTxLine(TxLine txLine)
        {
            if (txLine == null)
            {
                ClearSelection();
                return;
            }

            StoreOriginalColors();

            if (IsOffsetMode && _polarToOffsetMap.TryGetValue(txLine, out var polarObj)
                && polarObj is TxLineOffset offsetTxLine)
            {
                var offsetGroup = _tower.TxLinesOffset
                    .Where(t => t.Group == offsetTxLine.Group && t.IsCommentLine != "Y")
                    .OrderBy(t => t.Elevation)
                    .ToList();

                _selectedPropertyGridItems = new List<PropertyGridItemBase>();
                foreach (var item in offsetGroup)
                    _selectedPropertyGridItems.Add(new TxLineOffsetPropertyGridItem(item, Units));

                _currentPropertyGridItemIndex = 0;
            }
            else
            {
                var propertyGridItem = new TxLinePropertyGridItem(txLine, _tower?.TxLinesCluster ?? new List<TxLineCluster>(), Units);
                _selectedPropertyGridItems = new List<PropertyGridItemBase> { propertyGridItem };
                _currentPropertyGridItemIndex = 0;
            }

            SelectedPropertyGridItem = _selectedPropertyGridItems[_currentPropertyGridItemIndex];
            OnPropertyChanged(nameof(CanNavigatePrevious));
            OnPropertyChanged(nameof(CanNavigateNext));
            OnPropertyChanged(nameof(SelectionNavigationText));
            ApplySelectionHighlighting();
            UpdatePlanViewSelection();
        }
        
        /// <summary>
        /// A single item in either mode, since microwave antennas are not grouped. Unlike the
        /// antenna and mount selections, this method does not call UpdatePlanViewSelection.
        /// </summary>
        public void SelectMicrowaveAntenna(MicrowaveAntenna antenna)
        {
            if (antenna == null)
            {
                ClearSelection();
                return;
            }
    
            StoreOriginalColors();

            if (IsOffsetMode && _polarToOffsetMap.TryGetValue(antenna, out var polarObj)
                && polarObj  is MicrowaveAntennaOffset offsetAntenna)
            {
                // Offset antennas have no group, just select the single item
                var propertyGridItem = new MicrowaveAntennaOffsetPropertyGridItem(offsetAntenna, Units);
                _selectedPropertyGridItems = new List<PropertyGridItemBase> { propertyGridItem };
                _currentPropertyGridItemIndex = 0;
            }
            else
            {
                var propertyGridItem = new MicrowaveAntennaPropertyGridItem(antenna, Units);
                _selectedPropertyGridItems = new List<PropertyGridItemBase> { propertyGridItem };
                _currentPropertyGridItemIndex = 0;
            }
            
            SelectedPropertyGridItem = _selectedPropertyGridItems[_currentPropertyGridItemIndex];
            OnPropertyChanged(nameof(CanNavigatePrevious));
            OnPropertyChanged(nameof(CanNavigateNext));
            OnPropertyChanged(nameof(SelectionNavigationText));
            ApplySelectionHighlighting();
        }
        
        /// <summary>
        /// A single item in either mode. For an offset item, CreateMemberModel finds the mesh again
        /// through _offsetToPolarMap.
        /// </summary>
        public void SelectAntenna(Antenna antenna)
        {
            if (antenna == null)
            {
                ClearSelection();
                return;
            }
    
            StoreOriginalColors();

            if (IsOffsetMode && _polarToOffsetMap.TryGetValue(antenna, out var polarObj)
                && polarObj is AntennaOffset offsetAntenna)
            {
                var propertyGridItem = new AntennaOffsetPropertyGridItem(offsetAntenna, Units);
                _selectedPropertyGridItems = new List<PropertyGridItemBase> { propertyGridItem };
                _currentPropertyGridItemIndex = 0;
            }
            else
            {
                var propertyGridItem = new AntennaPropertyGridItem(antenna, Units);
                _selectedPropertyGridItems = new List<PropertyGridItemBase> { propertyGridItem };
                _currentPropertyGridItemIndex = 0;
            }
            
            SelectedPropertyGridItem = _selectedPropertyGridItems[_currentPropertyGridItemIndex];
            OnPropertyChanged(nameof(CanNavigatePrevious));
            OnPropertyChanged(nameof(CanNavigateNext));
            OnPropertyChanged(nameof(SelectionNavigationText));
            ApplySelectionHighlighting();
            UpdatePlanViewSelection();
        }
        
        /// <summary>
        /// Mirrors SelectAntenna for mounts, including the plan view update.
        /// </summary>
        public void SelectMount(AntennaMount mount)
        {
            if (mount == null)
            {
                ClearSelection();
                return;
            }
    
            StoreOriginalColors();

            if (IsOffsetMode && _polarToOffsetMap.TryGetValue(mount, out var polarObj)
                && polarObj is AntennaMountOffset offsetMount)
            {
                var propertyGridItem = new AntennaMountOffsetPropertyGridItem(offsetMount, Units);
                _selectedPropertyGridItems = new List<PropertyGridItemBase> { propertyGridItem };
                _currentPropertyGridItemIndex = 0;
            }
            else
            {
                var propertyGridItem = new AntennaMountPropertyGridItem(mount, Units);
                _selectedPropertyGridItems = new List<PropertyGridItemBase> { propertyGridItem };
                _currentPropertyGridItemIndex = 0;
            }
            
            SelectedPropertyGridItem = _selectedPropertyGridItems[_currentPropertyGridItemIndex];
            OnPropertyChanged(nameof(CanNavigatePrevious));
            OnPropertyChanged(nameof(CanNavigateNext));
            OnPropertyChanged(nameof(SelectionNavigationText));
            ApplySelectionHighlighting();
            UpdatePlanViewSelection();
        }
        
        /// <summary>
        /// Shrouds have no offset form or grouping, so the list holds one item.
        /// CreateShroudMeshModel compares that item's original object with each mesh's Shroud.
        /// </summary>
        public void SelectShroud(Shroud shroud)
        {
            if (shroud == null)
            {
                ClearSelection();
                return;
            }

            StoreOriginalColors();
    
            var propertyGridItem = new ShroudPropertyGridItem(shroud, _tower?.Materials ?? new List<Material>(), Units);
            _selectedPropertyGridItems = new List<PropertyGridItemBase> { propertyGridItem };
            _currentPropertyGridItemIndex = 0;
    
            SelectedPropertyGridItem = propertyGridItem;
            ApplySelectionHighlighting();
        }

        /// <summary>
        /// Lists every guy cable within 0.1 of the clicked cable's elevation, ordered by azimuth,
        /// then appends the outrigger at that elevation if there is one. With cables at 100.0
        /// (azimuth 240), 100.05 (azimuth 0) and 150, clicking the 100.0 cable lists the 100.05
        /// cable first and opens at "2 of 2", or "2 of 3" with an outrigger.
        /// </summary>
        public void SelectGuyCable(GuyCable cable)
        {
            if (cable == null)
            {
                ClearSelection();
                return;
            }

            StoreOriginalColors();

            var elevation = cable.Elevation;
            // Elevations are compared with a 0.1 tolerance rather than equality. A null GuyCables
            // list yields an empty list.
            var elevationCables = _tower?.GuyCables?
                .Where(g => Math.Abs(g.Elevation - elevation) < 0.1f)
                .OrderBy(g => g.GuyAzimuth)
                .ToList() ?? new List<GuyCable>();

            _selectedPropertyGridItems = new List<PropertyGridItemBase>();
            foreach (var g in elevationCables)
                _selectedPropertyGridItems.Add(new GuyCablePropertyGridItem(g, Units));

            var outrigger = _tower?.Outriggers?.FirstOrDefault(o => Math.Abs(o.GuyElevation - elevation) < 0.1f);
            if (outrigger != null)
                _selectedPropertyGridItems.Add(new OutriggerPropertyGridItem(outrigger, _tower?.Materials ?? new List<Material>(), Units));

            // The outrigger sits after the cables, so when IndexOf finds nothing the fallback
            // index 0 lands on the first cable, or on the outrigger when no cable matched.
            var startIndex = elevationCables.IndexOf(cable);
            _currentPropertyGridItemIndex = startIndex >= 0 ? startIndex : 0;

            // With no cables and no outrigger the list is empty, so no item is assigned here.
            if (_selectedPropertyGridItems.Count > 0)
                SelectedPropertyGridItem = _selectedPropertyGridItems[_currentPropertyGridItemIndex];

            OnPropertyChanged(nameof(CanNavigatePrevious));
            OnPropertyChanged(nameof(CanNavigateNext));
            OnPropertyChanged(nameof(SelectionNavigationText));
            ApplySelectionHighlighting();
            UpdatePlanViewSelection();
        }

        /// <summary>
        /// Builds the same cable-plus-outrigger list as SelectGuyCable, but always adds this
        /// outrigger last and opens on it. With three cables at its guy elevation the list has four
        /// items and shows "4 of 4".
        /// </summary>
        public void SelectOutrigger(Outrigger outrigger)
        {
            if (outrigger == null)
            {
                ClearSelection();
                return;
            }

            StoreOriginalColors();

            var elevation = outrigger.GuyElevation;
            var elevationCables = _tower?.GuyCables?
                .Where(g => Math.Abs(g.Elevation - elevation) < 0.1f)
                .OrderBy(g => g.GuyAzimuth)
                .ToList() ?? new List<GuyCable>();

            _selectedPropertyGridItems = new List<PropertyGridItemBase>();
            foreach (var g in elevationCables)
                _selectedPropertyGridItems.Add(new GuyCablePropertyGridItem(g, Units));

            _selectedPropertyGridItems.Add(new OutriggerPropertyGridItem(outrigger, _tower?.Materials ?? new List<Material>(), Units));

            _currentPropertyGridItemIndex = _selectedPropertyGridItems.Count - 1;
            SelectedPropertyGridItem = _selectedPropertyGridItems[_currentPropertyGridItemIndex];

            OnPropertyChanged(nameof(CanNavigatePrevious));
            OnPropertyChanged(nameof(CanNavigateNext));
            OnPropertyChanged(nameof(SelectionNavigationText));
            ApplySelectionHighlighting();
            UpdatePlanViewSelection();
        }

        // Handle the click on a given PoleSection group in Plan View
        public void SelectMonopoleSection(Builders.Monopole.PoleSectionMeshData sectionData)
        {
            // All three references are needed: the section and assembly feed the grid items, and
            // CreateMonopoleMeshModel compares the mesh data object for highlighting.
            if (sectionData == null || sectionData.PoleSection == null || sectionData.PoleAssembly == null)
            {
                ClearSelection();
                return;
            }
    
            StoreOriginalColors();
    
            var materials = _tower?.Materials ?? new List<Material>();
            var poleSection = sectionData.PoleSection;
            var poleAssembly = sectionData.PoleAssembly;
    
            // Create property grid items for selection
            _selectedPropertyGridItems = new List<PropertyGridItemBase>();
    
            // Add the pole section
            var sectionPropertyGridItem = new PoleSectionPropertyGridItem(poleSection, poleAssembly, sectionData, materials, Units);
            _selectedPropertyGridItems.Add(sectionPropertyGridItem);
    
            // Add flanges and gussets
            var flangeDict = new Dictionary<int, PoleFlange>();
            // Flanges are indexed by ID; if two flanges share an ID, the later one in the tower
            // list wins.
            if (_tower?.PoleFlanges != null)
            {
                foreach (var flange in _tower.PoleFlanges)
                {
                    flangeDict[flange.ID] = flange;
                }
            }
    
            var gussetDict = new Dictionary<int, FlangeGusset>();
            if (_tower?.FlangeGussets != null)
            {
                foreach (var gusset in _tower.FlangeGussets)
                {
                    gussetDict[gusset.GussetID] = gusset;
                }
            }
    
            // Collects gusset IDs from both flanges. The HashSet keeps a gusset shared by the top
            // and bottom flanges from being listed twice. Flange types and gusset IDs of 0 or less
            // are skipped.
            var addedGusset = new HashSet<int>();
    
            // Add bottom flange
            if (poleSection.FlangeTypeBottom > 0 && flangeDict.TryGetValue(poleSection.FlangeTypeBottom, out var bottomFlange))
            {
                // The boolean marks which end the flange belongs to: true here for the bottom
                // flange, false below for the top one.
                var bottomFlangeItem = new PoleFlangePropertyGridItem(bottomFlange, true, sectionData, materials, Units);
                _selectedPropertyGridItems.Add(bottomFlangeItem);
        
                if (bottomFlange.GussetID > 0)
                {
                    addedGusset.Add(bottomFlange.GussetID);
                }
            }
    
            // Add top flange
            if (poleSection.FlangeTypeTop > 0 && flangeDict.TryGetValue(poleSection.FlangeTypeTop, out var topFlange))
            {
                var topFlangeItem = new PoleFlangePropertyGridItem(topFlange, false, sectionData, materials, Units);
                _selectedPropertyGridItems.Add(topFlangeItem);
        
                if (topFlange.GussetID > 0)
                {
                    addedGusset.Add(topFlange.GussetID);
                }
            }
    
            // Add gussets
            foreach (var gussetId in addedGusset)
            {
                // A gusset ID with no matching FlangeGusset is skipped without notice.
                if (gussetDict.TryGetValue(gussetId, out var gusset))
                {
                    var gussetItem = new FlangeGussetPropertyGridItem(gusset, sectionData, materials, Units);
                    _selectedPropertyGridItems.Add(gussetItem);
                }
            }
    
            // Items come in the order section, bottom flange, top flange, gussets, and the view
            // opens on the section.
            _currentPropertyGridItemIndex = 0;
            SelectedPropertyGridItem = _selectedPropertyGridItems[0];
    
            OnPropertyChanged(nameof(CanNavigatePrevious));
            OnPropertyChanged(nameof(CanNavigateNext));
            OnPropertyChanged(nameof(SelectionNavigationText));
            ApplySelectionHighlighting();
            UpdatePlanViewSelection();
        }
        
        /// <summary>
        /// Moves only within the current list and does not rebuild visuals. Highlighting already
        /// covers every item in the list, not just the current one.
        /// </summary>
        public void NavigateToPrevious()
        {
            if (_currentPropertyGridItemIndex > 0)
            {
                _currentPropertyGridItemIndex--;
                SelectedPropertyGridItem = _selectedPropertyGridItems[_currentPropertyGridItemIndex];
                OnPropertyChanged(nameof(CanNavigatePrevious));
                OnPropertyChanged(nameof(CanNavigateNext));
                OnPropertyChanged(nameof(SelectionNavigationText));
            }
        }

        public void NavigateToNext()
        {
            if (_currentPropertyGridItemIndex < _selectedPropertyGridItems.Count - 1)
            {
                _currentPropertyGridItemIndex++;
                SelectedPropertyGridItem = _selectedPropertyGridItems[_currentPropertyGridItemIndex];
                OnPropertyChanged(nameof(CanNavigatePrevious));
                OnPropertyChanged(nameof(CanNavigateNext));
                OnPropertyChanged(nameof(SelectionNavigationText));
            }
        }
        
        /// <summary>
        /// Empties the list before the busy action, so the rebuilt models see no selection and
        /// return to base colors. The action runs a full RebuildGeometry rather than just
        /// RebuildVisuals, then tells the plan view that nothing is selected.
        /// </summary>
        public void ClearSelection()
        {
            _selectedPropertyGridItems.Clear();
            _currentPropertyGridItemIndex = 0;
            SelectedPropertyGridItem = null;
            BusyIndicator.Run("Clearing Selection...", () =>
            {
                RestoreOriginalColors();
                RebuildGeometry();
                OnPropertyChanged(nameof(CanNavigatePrevious));
                OnPropertyChanged(nameof(CanNavigateNext));
                OnPropertyChanged(nameof(SelectionNavigationText));
                UpdatePlanViewSelection();
            });
        }

        /// <summary>
        /// Writes the grid item's edits back to its model object and rebuilds all geometry, since
        /// the edit can change positions and sizes. The selection list survives the rebuild, so the
        /// edited item stays highlighted. Offset rows are reconverted from the tower during the
        /// rebuild.
        /// </summary>
        public void ApplyPropertyChanges()
        {
            if (_selectedPropertyGridItem != null)
            {
                _selectedPropertyGridItem.ApplyChanges();
                RebuildGeometry();
            }
        }
        
        /// <summary>
        /// Records one color per lattice member from the current color properties, chosen by member
        /// type. Internal bracing and any other type get Gray. A monopole has no lattice mesh data,
        /// so the dictionary stays empty.
        /// </summary>
        private void StoreOriginalColors()
        {
            _originalMemberColors.Clear();
            
            if (_towerMeshData == null)
                return;
            
            // Store the current colors of all members
            foreach (var member in _towerMeshData.AllMembers)
            {
                var currentColor = member.MemberType switch
                {
                    MemberType.Leg => LegColor,
                    MemberType.Horizontal => HorizontalColor,
                    MemberType.Diagonal => DiagonalColor,
                    MemberType.SubHorizontal => SubHorizontalColor,
                    MemberType.SubDiagonal => SubDiagonalColor,
                    _ => Colors.Gray
                };
                _originalMemberColors[member] = currentColor;
            }
        }
        
        /// <summary>
        /// Skips the rebuild when neither lattice nor monopole mesh data exists yet.
        /// </summary>
        private void ApplySelectionHighlighting()
        {
            if (_towerMeshData == null && _monopoleMeshData == null)
                return;
            
            RebuildVisuals();
        }
        
        /// <summary>
        /// Only empties the snapshot; colors are recomputed from the selection state on the next
        /// rebuild.
        /// </summary>
        private void RestoreOriginalColors()
        {
            _originalMemberColors.Clear();
        }

        /// <summary>
        /// Only stored and announced; nothing in this class rebuilds when it changes.
        /// </summary>
        public bool UseOrthographic
        {
            get => _useOrthographic;
            set
            {
                _useOrthographic = value;
                OnPropertyChanged(nameof(UseOrthographic));
            }
        }

        /// <summary>
        /// Replacing the list rebuilds the visuals, but changing its entries in place raises no
        /// notification.
        /// </summary>
        public List<Color> SectionColors
        {
            get => _sectionColors;
            set
            {
                _sectionColors = value;
                OnPropertyChanged(nameof(SectionColors));
                RebuildVisuals();
            }
        }

        /// <summary>
        /// Cycles through the list: with two entries, sections 0 and 2 take the first color and
        /// section 1 the second. An empty list makes the modulo throw.
        /// </summary>
        private Color GetSectionColor(int sectionIndex)
        {
            return _sectionColors[sectionIndex % _sectionColors.Count];
        }
        
        /// <summary>
        /// Does not rebuild, so a new selection color shows only after the next rebuild.
        /// </summary>
        public Color SelectionColor
        {
            get => _selectionColor;
            set
            {
                _selectionColor = value;
                OnPropertyChanged();
            }
        }

        public Color HoverColor
        {
            get => _hoverColor;
            set
            {
                _hoverColor = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Changes both the member mesh shape (Wireframe uses thin tubes) and whether edge points
        /// are extracted, so every assignment rebuilds the visuals.
        /// </summary>
        public RenderMode RenderMode
        {
            get => _renderMode;
            set
            {
                _renderMode = value;
                OnPropertyChanged();
                RebuildVisuals();
            }
        }

        /// <summary>
        /// Setting the tower only announces it. Cached meshes and the model still describe the
        /// previous tower until RebuildGeometry is called.
        /// </summary>
        public Tower Tower
        {
            get => _tower;
            set
            {
                _tower = value;
                OnPropertyChanged();
            }
        }

        public Project Project
        {
            get => _project;
            set
            {
                _project = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// TowerType values 3 and 4 take the monopole path in RebuildGeometry and in the width, leg
        /// count and radius helpers. A null tower is not treated as a monopole.
        /// </summary>
        public bool IsMonopole => _tower != null && (_tower.TowerType == 3 || _tower.TowerType == 4);

        /// <summary>
        /// AppurtenanceLocationFormat 1 selects offset-format appurtenance rows. With a null tower
        /// the null-conditional yields null, which does not equal 1, so offset branches can rely on
        /// _tower being set.
        /// </summary>
        private bool IsOffsetMode => _tower?.AppurtenanceLocationFormat == 1;

        /// <summary>
        /// Stored on the lattice builder. RebuildGeometry copies it to the other builders before
        /// building, so a change reaches the meshes only on the next rebuild.
        /// </summary>
        public UnitSystem Units
        {
            get => _geometryBuilder.Units;
            set
            {
                _geometryBuilder.Units = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Held by the lattice builder and handed to the monopole builder, the outrigger builder
        /// and the offset converters during RebuildGeometry.
        /// </summary>
        public float TowerAzimuth
        {
            get => _geometryBuilder.TowerAzimuth;
            set
            {
                _geometryBuilder.TowerAzimuth = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Kept on the lattice builder only, and it takes effect the next time BuildTower runs.
        /// </summary>
        public FaceWidthReference FaceWidthMode
        {
            get => _geometryBuilder.FaceWidthMode;
            set
            {
                _geometryBuilder.FaceWidthMode = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// RebuildVisuals replaces the whole group and never edits it in place, so bindings receive
        /// a new group on each rebuild.
        /// </summary>
        public Model3DGroup TowerModel
        {
            get => _towerModel;
            private set
            {
                _towerModel = value;
                OnPropertyChanged();
            }
        }

        public TowerMeshData TowerMeshData
        {
            get => _towerMeshData;
            private set
            {
                _towerMeshData = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Line endpoints from WireframeHelper.ExtractEdges. This is null unless RenderMode is
        /// SolidWithWireframe.
        /// </summary>
        public Point3DCollection WireframePoints
        {
            get => _wireframePoints;
            private set { _wireframePoints = value; OnPropertyChanged(); }
        }

        public Color WireframeColor
        {
            get => _wireframeColor;
            set { _wireframeColor = value; OnPropertyChanged(); }
        }

        public double WireframeThickness
        {
            get => _wireframeThickness;
            set { _wireframeThickness = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// The threshold is written through WireframeHelper's type name, so it is shared by every
        /// user of that helper, not just this view.
        /// </summary>
        public double WireframeFeatureAngle
        {
            get => _wireframeFeatureAngle;
            set
            {
                _wireframeFeatureAngle = value;
                OnPropertyChanged();
                // Update WireframeHelper threshold and re-extract edges
                WireframeHelper.FeatureAngleThreshold = value;
                // Edges are re-extracted from the existing model without rebuilding any meshes.
                // This happens only while edges are being shown.
                if (RenderMode == RenderMode.SolidWithWireframe && _towerModel != null)
                    WireframePoints = WireframeHelper.ExtractEdges(_towerModel);
            }
        }
        /// <summary>
        /// Separate from the property grid list: it sets the highlighted member and its group,
        /// raises MemberSelected and rebuilds. CreateMemberModel checks the list first, so this
        /// highlight shows only while the list is empty.
        /// </summary>
        public MemberData SelectedMember
        {
            get => _selectedMember;
            set
            {
                _selectedMember = value;
                OnPropertyChanged();
                
                // A null member or a GroupID of 0 or less resets the group to 0, which matches no
                // member.
                if (value?.GroupID > 0)
                {
                    SelectedGroupID = value.GroupID;
                }
                else
                {
                    SelectedGroupID = 0;
                }
                
                MemberSelected?.Invoke(this, value);
                RebuildVisuals();
            }
            
        }

        public int SelectedGroupID
        {
            get => _selectedGroupID;
            set
            {
                _selectedGroupID = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Notifies only when the hovered member actually changes, so moving across one member does
        /// not fire repeatedly. It does not rebuild visuals itself.
        /// </summary>
        public MemberData HoveredMember
        {
            get => _hoveredMember;
            set 
            { 
                if (_hoveredMember != value)
                {
                    _hoveredMember = value;
                    OnPropertyChanged();
                    MemberHovered?.Invoke(this, value);
                }
            }
        }

        public event EventHandler<MemberData> MemberSelected;
        public event EventHandler<MemberData> MemberHovered;

        /// <summary>
        /// Order matters here. Units and callbacks go to the builders first, and the lattice or
        /// monopole mesh is built next because the monopole width and radius callbacks read it.
        /// Appurtenances are then converted and built. Only after that are the visuals, the
        /// GeometryRebuilt event and the plan view refreshed.
        /// </summary>
        public void RebuildGeometry()
        {
            // With no tower every cache and the model are cleared, and neither the event nor the
            // plan view update runs.
            if (_tower == null)
            {
                TowerMeshData = null;
                _monopoleMeshData = null;
                _ladderMeshData = null;
                _discreteAppMeshData = null;
                _microwaveMeshData = null;
                _txLineMeshData = null;
                _antennaMeshData = null;
                _antennaMountMeshData = null;
                _guyCableMeshData = null;
                _outriggerMeshData = null;
                _shroudMeshData = null;
                TowerModel = null;
                return;
            }

            _geometryBuilder.Units = Units;
            
            _ladderBuilder.Units = Units;
            _discreteAppBuilder.Units = Units;
            _microwaveBuilder.Units = Units;
            _txLineBuilder.Units = Units;
            _antennaBuilder.Units = Units;
            _guyCableBuilder.Units = Units;
            _outriggerBuilder.Units = Units;
            // The builders get method groups rather than values, so they can ask for width, leg
            // count or radius at any elevation while they build.
            _outriggerBuilder.GetTowerFaceWidth = GetTowerFaceWidth;
            _outriggerBuilder.GetTowerNumberOfLegs = GetTowerNumberOfLegs;
            _outriggerBuilder.TowerAzimuth = TowerAzimuth;
            
            _ladderBuilder.GetTowerRadiusAtElevation = GetTowerRadiusAtElevation;
            _ladderBuilder.GetTowerFaceWidth = GetTowerFaceWidth;
            _ladderBuilder.GetTowerNumberOfLegs = GetTowerNumberOfLegs;

            // Exactly one of the two structure meshes is kept and the other set to null. The
            // factories, helpers and export checks use this to tell which kind of tower is loaded.
            if (IsMonopole)
            {
                _monopoleBuilder.Units = Units;
                _monopoleBuilder.TowerAzimuth = TowerAzimuth;
                _monopoleMeshData = _monopoleBuilder.BuildMonopole(_tower);
                TowerMeshData = null;
            }
            else
            {
                TowerMeshData = _geometryBuilder.BuildTower(_tower);
                _monopoleMeshData = null;
            }
    
            // Convert offset appurtenances to polar before building meshes
            _polarToOffsetMap.Clear();
            // Both maps are cleared on every rebuild, so offset lookups from before a rebuild do
            // not carry over. BuildOffsetMapping clears them again before filling them.
            _offsetToPolarMap.Clear();

            List<Ladder> convertedLadders = new();
            List<TxLine> convertedTxLines = new();
            List<DiscreteApp> convertedDiscreteApps = new();
            List<MicrowaveAntenna> convertedMicrowaveAntennas = new();
            List<Antenna> convertedAntennas = new();
            List<AntennaMount> convertedMounts = new();

            // Offset conversion runs only for lattice towers. A monopole whose format is offset
            // uses its polar lists below.
            if (IsOffsetMode && !IsMonopole)
            {
                // Each converter receives the tower azimuth, tower type, and the width and leg
                // count callbacks, which read the tower's panel geometry for lattice towers.
                convertedLadders = LANNENIA.Common.Helpers.OffsetToModelConverter.ConvertLadders(
                    _tower.LaddersOffset, TowerAzimuth, _tower.TowerType,
                    GetTowerFaceWidth, GetTowerNumberOfLegs);

                convertedTxLines = LANNENIA.Common.Helpers.OffsetToModelConverter.ConvertTxLines(
                    _tower.TxLinesOffset, TowerAzimuth, _tower.TowerType,
                    GetTowerFaceWidth, GetTowerNumberOfLegs);

                convertedDiscreteApps = LANNENIA.Common.Helpers.OffsetToModelConverter.ConvertDiscreteApps(
                    _tower.DiscreteAppsOffset, TowerAzimuth, _tower.TowerType,
                    GetTowerFaceWidth, GetTowerNumberOfLegs);

                convertedMicrowaveAntennas = LANNENIA.Common.Helpers.OffsetToModelConverter.ConvertMicrowaveAntennas(
                    _tower.MicrowaveAntennasOffset, TowerAzimuth, _tower.TowerType,
                    GetTowerFaceWidth, GetTowerNumberOfLegs);

                convertedAntennas = LANNENIA.Common.Helpers.OffsetToModelConverter.ConvertAntennas(
                    _tower.AntennasOffset, TowerAzimuth, _tower.TowerType,
                    GetTowerFaceWidth, GetTowerNumberOfLegs);

                convertedMounts = LANNENIA.Common.Helpers.OffsetToModelConverter.ConvertAntennaMounts(
                    _tower.AntennaMountsOffset, TowerAzimuth, _tower.TowerType,
                    GetTowerFaceWidth, GetTowerNumberOfLegs);

                // Keeping the results lets GetConvertedDiscreteApps hand other views the same
                // instances that the meshes and maps refer to.
                _convertedLadders = convertedLadders;
                _convertedTxLines = convertedTxLines;
                _convertedDiscreteApps = convertedDiscreteApps;
                _convertedMicrowaveAntennas = convertedMicrowaveAntennas;
                _convertedAntennas = convertedAntennas;
                _convertedAntennaMounts = convertedMounts;

                // Build the offset→polar mapping after conversion
                BuildOffsetMapping(convertedLadders, convertedTxLines, convertedDiscreteApps,
                    convertedMicrowaveAntennas, convertedAntennas, convertedMounts);
            }
            else
            {
                // Polar mode builds from the tower's own lists, and a null list becomes an empty
                // one.
                convertedLadders = _tower.Ladders?.ActiveList() ?? new List<Ladder>();
                convertedTxLines = _tower.Txlines?.ActiveList() ?? new List<TxLine>();
                convertedDiscreteApps = _tower.DiscreteApps?.ActiveList() ?? new List<DiscreteApp>();
                convertedMicrowaveAntennas = _tower.MicrowaveAntennas?.ActiveList() ?? new List<MicrowaveAntenna>();
                convertedAntennas = _tower.Antennas?.ActiveList() ?? new List<Antenna>();
                convertedMounts = _tower.AntennaMounts?.ActiveList() ?? new List<AntennaMount>();

                // The stored conversion results are reset, so GetConvertedDiscreteApps returns an
                // empty list outside offset mode.
                _convertedLadders = new List<Ladder>();
                _convertedTxLines = new List<TxLine>();
                _convertedDiscreteApps = new List<DiscreteApp>();
                _convertedMicrowaveAntennas = new List<MicrowaveAntenna>();
                _convertedAntennas = new List<Antenna>();
                _convertedAntennaMounts = new List<AntennaMount>();
            }

            _ladderMeshData = new List<LadderMeshData>();
            // One mesh per ladder, in input order. GetLadderMeshData finds a mesh by its Ladder
            // reference, not by position.
            foreach (var ladder in convertedLadders)
            {
                var meshData = _ladderBuilder.BuildLadder(ladder, _tower.Materials);
                _ladderMeshData.Add(meshData);
            }

            // The feed line callbacks are wired here, just before feed lines are built, rather
            // than with the other builders above.
            _txLineBuilder.GetTowerRadiusAtElevation = GetTowerRadiusAtElevation;
            _txLineBuilder.GetTowerFaceWidth = GetTowerFaceWidth;
            _txLineBuilder.GetTowerNumberOfLegs = GetTowerNumberOfLegs;
            _txLineMeshData = new List<TxLineMeshData>();
            foreach (var txLine in convertedTxLines)
            {
                var meshData = _txLineBuilder.BuildTxLine(txLine, _tower.Materials, _tower.TxLinesCluster);
                _txLineMeshData.Add(meshData);
            }
            
            _discreteAppMeshData = new List<DiscreteAppMeshData>();
            // The build is gated on the tower's polar DiscreteApps list being non-null, while its
            // input may be the converted offset list.
            if (_tower.DiscreteApps != null)
            {
                _discreteAppMeshData = _discreteAppBuilder.BuildDiscreteApps(convertedDiscreteApps, _tower.Materials, _tower.DiscreteAppurtenanceFormat);
            }
            
            _microwaveMeshData = new List<ParabolicMeshData>();
            // Microwave, antenna and mount builds run only when there is input. Otherwise the
            // empty list assigned just above stays in place.
            if (convertedMicrowaveAntennas.Any())
            {
                _microwaveMeshData = _microwaveBuilder.BuildAntennas(convertedMicrowaveAntennas);
            }
            
            _antennaMeshData = new List<DiscreteAppMeshData>();
            if (convertedAntennas.Any())
            {
                // Antennas and mounts both go through the antenna builder. It also receives the
                // application's path settings and the tower's discrete appurtenance format.
                _antennaMeshData = _antennaBuilder.BuildAntennas(
                    convertedAntennas, 
                    _tower.Materials,
                    LANNENIA.Common.Helpers.LanneniaPaths.Instance,
                    _tower.DiscreteAppurtenanceFormat
                );
            }

            _antennaMountMeshData = new List<DiscreteAppMeshData>();
            if (convertedMounts.Any())
            {
                _antennaMountMeshData = _antennaBuilder.BuildAntennaMounts(
                    convertedMounts,
                    _tower.Materials,
                    LANNENIA.Common.Helpers.LanneniaPaths.Instance,
                    _tower.DiscreteAppurtenanceFormat
                );
            }
            
            _guyCableMeshData = new List<GuyCableMeshData>();
            if (_tower.GuyCables != null && _tower.GuyCables.Active().Any())
            {
                _guyCableMeshData = _guyCableBuilder.BuildGuyCables(_tower.GuyCables.ActiveList());
            }
            
            _outriggerMeshData = new List<DiscreteAppMeshData>();
            // Outriggers are built only when active guy cables exist too, and the builder gets the
            // cable list along with the outriggers.
            if (_tower.Outriggers != null && _tower.Outriggers.Active().Any() 
                                          && _tower.GuyCables != null && _tower.GuyCables.Active().Any())
            {
                _outriggerMeshData = _outriggerBuilder.BuildOutriggers(_tower.Outriggers.ActiveList(), _tower.GuyCables.ActiveList(), _tower.Materials);
            }
            
            _shroudBuilder.Units = Units;
            _shroudMeshData = new List<ShroudMeshData>();
            if (_tower.Shrouds != null && _tower.Shrouds.Active().Any())
            {
                _shroudMeshData = _shroudBuilder.BuildShrouds(_tower.Shrouds.ActiveList());
            }

            // Visuals are rebuilt before the event fires, so handlers already see the new
            // TowerModel.
            RebuildVisuals();
            GeometryRebuilt?.Invoke(this, EventArgs.Empty);
            UpdatePlanViewSelection();
            
        }

        /// <summary>
        /// For a monopole this returns twice the pole radius. For a lattice tower it picks the
        /// panel containing the elevation, or the panel with the nearest end, and interpolates
        /// linearly: a panel from 0 to 20 with widths 10 at the bottom and 6 at the top gives 10 +
        /// (6 - 10) * 0.25 = 9 at elevation 5.
        /// </summary>
        private double GetTowerFaceWidth(double elevation)
        {
            if (IsMonopole && _monopoleMeshData != null)
            {
                // For monopoles, return diameter at given elevation
                return _monopoleBuilder.GetRadiusAtElevation(_monopoleMeshData, elevation) * 2;
            }

            // With no panels the width is 0.
            if (_tower?.PanelGeometries == null || !_tower.PanelGeometries.Any())
                return 0;

            var panels = _tower.PanelGeometries.OrderBy(p => p.ElevationBottom);

            // Panels are searched from the bottom, so an elevation exactly on a shared boundary
            // belongs to the lower panel. When no panel contains it, the panel whose bottom or top
            // is closest is used.
            var panel = panels.FirstOrDefault(p => elevation >= p.ElevationBottom && elevation <= p.ElevationTop)
                     ?? _tower.PanelGeometries
                            .OrderBy(p => Math.Min(Math.Abs(p.ElevationBottom - elevation),
                                                   Math.Abs(p.ElevationTop - elevation)))
                            .First();

            // Linear taper between bottom and top face widths
            double range = panel.ElevationTop - panel.ElevationBottom;
            double t = (elevation - panel.ElevationBottom) / range;
            // Clamping stops extrapolation: when the nearest-panel fallback is used above a
            // panel's top, the result is exactly that panel's top width.
            t = Math.Clamp(t, 0.0, 1.0);

            return panel.FaceWidthBottom + (panel.FaceWidthTop - panel.FaceWidthBottom) * t;
        }

        /// <summary>
        /// Returns 0 for monopoles and for towers without panels. Otherwise it uses the same panel
        /// choice as GetTowerFaceWidth. With panels 0–20 and 20–40, elevation 20 takes the lower
        /// panel, and elevation 45 takes the upper one because its top is only 5 away.
        /// </summary>
        private int GetTowerNumberOfLegs(double elevation)
        {
            if (IsMonopole)
                return 0;

            if (_tower?.PanelGeometries == null || !_tower.PanelGeometries.Any())
                return 0;

            // Sort panels by bottom elevation
            var panels = _tower.PanelGeometries.OrderBy(p => p.ElevationBottom);
    
            // First try to find exact match
            var matching = panels.FirstOrDefault(p => 
                elevation >= p.ElevationBottom && elevation <= p.ElevationTop);
    
            // If no exact match, find closest panel
            if (matching == null)
            {
                matching = _tower.PanelGeometries
                    .OrderBy(p => Math.Min(Math.Abs(p.ElevationBottom - elevation),
                                           Math.Abs(p.ElevationTop - elevation)))
                    .First();
            }
    
            return matching?.NumberLegs ?? 0;
        }
        
        /// <summary>
        /// For a monopole this is the builder's pole radius. For a lattice tower the lattice
        /// builder turns the interpolated face width and the panel's leg count into a radius.
        /// </summary>
        private double GetTowerRadiusAtElevation(double elevation)
        {
            if (IsMonopole && _monopoleMeshData != null)
            {
                return _monopoleBuilder.GetRadiusAtElevation(_monopoleMeshData, elevation);
            }

            if (_tower?.PanelGeometries == null || !_tower.PanelGeometries.Any())
                return 0;

            // Find the panel that contains this elevation
            var panels = _tower.PanelGeometries.OrderBy(p => p.ElevationBottom);
    
            var panel = panels.FirstOrDefault(p => 
                elevation >= p.ElevationBottom && elevation <= p.ElevationTop);
    
            if (panel == null)
            {
                panel = _tower.PanelGeometries
                    .OrderBy(p => Math.Min(Math.Abs(p.ElevationBottom - elevation),
                                           Math.Abs(p.ElevationTop - elevation)))
                    .First();
            }
    
            // The face width helper repeats the same panel search, so the width and the leg count
            // used here come from the same panel.
            double faceWidth = GetTowerFaceWidth(elevation);
    
            // Calculate radius from face width
            return _geometryBuilder.CalculateRadiusFromFaceWidth(panel.NumberLegs, faceWidth);
        }
        
        /// <summary>
        /// These public wrappers let other views query the same width and leg count values the
        /// builders use.
        /// </summary>
        public double GetTowerFaceWidthPublic(double elevation)
        {
            return GetTowerFaceWidth(elevation);
        }
        
        public int GetTowerNumberOfLegsPublic(double elevation)
        {
            return GetTowerNumberOfLegs(elevation);
        }
        
        /// <summary>
        /// Creates a new model group from the cached mesh data in a fixed order: lattice members,
        /// monopole parts, ladders, feed lines, discrete apps, microwave antennas, antennas,
        /// mounts, guy cables, outriggers and shrouds. Colors come from the selection state, so
        /// this runs after every selection change, and member solids are re-extruded on each call.
        /// </summary>
        public void RebuildVisuals()
        {
            if (_towerMeshData == null && _monopoleMeshData == null)
            {
                TowerModel = null;
                return;
            }
            var modelGroup = new Model3DGroup();
    
            if (_towerMeshData != null)
            {
                foreach (var panel in _towerMeshData.Panels)
                {
                    var sectionColor = GetSectionColor(panel.SectionIndex);

                    // All tower members are currently drawn in the leg color
                    sectionColor = LegColor;

                    // Add legs
                    if (ShowTower && ShowLegs)
                        foreach (var leg in panel.Legs)
                        {
                            var model = CreateMemberModel(leg, sectionColor);
                            if (model != null)
                                modelGroup.Children.Add(model);
                        }

                    // Add horizontals
                    if (ShowTower && ShowHorizontals)
                        foreach (var horiz in panel.Horizontals)
                        {
                            var model = CreateMemberModel(horiz, sectionColor);
                            if (model != null)
                                modelGroup.Children.Add(model);
                        }

                    // Add diagonals
                    if (ShowTower && ShowDiagonals)
                        foreach (var diag in panel.Diagonals)
                        {
                            var model = CreateMemberModel(diag, sectionColor);
                            if (model != null)
                                modelGroup.Children.Add(model);
                        }

                    // Add sub-members
                    if (ShowTower && ShowSubMembers)
                        foreach (var subHoriz in panel.SubHorizontals)
                        {
                            var model = CreateMemberModel(subHoriz, sectionColor);
                            if (model != null)
                                modelGroup.Children.Add(model);
                        }
            
                    if (ShowTower && ShowSubMembers)
                        foreach (var subDiag in panel.SubDiagonals)
                        {
                            var model = CreateMemberModel(subDiag, sectionColor);
                            if (model != null)
                                modelGroup.Children.Add(model);
                        }

                    if (ShowTower && ShowInternalBracing)
                        foreach (var internalBracing in panel.InternalBracing)
                        {
                            var model = CreateMemberModel(internalBracing, sectionColor);
                            if (model != null)
                                modelGroup.Children.Add(model);
                        }
                }
            }

            // Monopole meshes 
            if (ShowTower && ShowMonopole && _monopoleMeshData != null)
            {
                // The shell, hole meshes and flange parts all carry the section's mesh data, so
                // selecting a section highlights its shell, flanges, gussets and holes together.
                foreach (var poleSection in _monopoleMeshData.Sections)
                {
                    // Add pole shell
                    if (poleSection.ShellMesh != null)
                    {
                        var model = CreateMonopoleMeshModel(poleSection.ShellMesh, LegColor, poleSection);
                        if (model != null)
                            modelGroup.Children.Add(model);
                    }

                    // Add flanges
                    if (poleSection.BottomFlange != null)
                        AddFlangeToModel(modelGroup, poleSection.BottomFlange, poleSection);

                    if (poleSection.TopFlange != null)
                        AddFlangeToModel(modelGroup, poleSection.TopFlange, poleSection);
                    
                    // Add holes in shell
                    for (int i = 0; i < poleSection.HoleInShellMeshes.Count; i ++)
                    {
                        var model = CreateMonopoleMeshModel(poleSection.HoleInShellMeshes[i], HoleInShellColor, poleSection);
                        if (model != null)
                            modelGroup.Children.Add(model);
                    }
                }
            }

            // Ladder meshes
            if (ShowLadders && _ladderMeshData != null)
            {
                foreach (var ladderMesh in _ladderMeshData)
                {
                    foreach (var member in ladderMesh.AllMembers)
                    {
                        var model = CreateMemberModel(member, LadderColor);
                        if (model != null)
                            modelGroup.Children.Add(model);
                    }
                }
            }
            
            // TxLine meshes
            if (ShowTxLines && _txLineMeshData != null)
            {
                foreach (var txLineMesh in _txLineMeshData)
                {
                    foreach (var member in txLineMesh.Lines)
                    {
                        var model = CreateMemberModel(member, TxLineColor);
                        if (model != null)
                            modelGroup.Children.Add(model);
                    }
                }
            }
            
            // Discrete Appurtenance meshes
            if (ShowDiscreteApps && _discreteAppMeshData != null)
            {
                foreach (var discreteAppMesh in _discreteAppMeshData)
                {
                    foreach (var member in discreteAppMesh.Members)
                    {
                        var model = CreateMemberModel(member, DiscreteAppColor);
                        if (model != null)
                            modelGroup.Children.Add(model);
                    }
                }
            }
            
            // Microwave Antenna meshes
            if (ShowMicrowaveAntennas && _microwaveMeshData != null)
            {
                foreach (var antennaMesh in _microwaveMeshData)
                {
                    var model = CreateAntennaModel(antennaMesh, MicrowaveAntennaColor);
                    if (model != null)
                        modelGroup.Children.Add(model);
                }
            }
            
            // Antenna meshes (other discrete appurtenances)
            if (ShowAntennas && _antennaMeshData != null)
            {
                foreach (var antennaMesh in _antennaMeshData)
                {
                    foreach (var member in antennaMesh.Members)
                    {
                        var model = CreateMemberModel(member, AntennaColor);
                        if (model != null)
                            modelGroup.Children.Add(model);
                    }
                }
            }

            // Antenna Mounts meshes
            if (ShowAntennaMounts && _antennaMountMeshData != null)
            {
                foreach (var mountMesh in _antennaMountMeshData)
                {
                    foreach (var member in mountMesh.Members)
                    {
                        var model = CreateMemberModel(member, AntennaMountColor);
                        if (model != null)
                            modelGroup.Children.Add(model);
                    }
                }
            }
            
            // Guy Cable meshes
            if (ShowGuyCables && _guyCableMeshData != null)
            {
                foreach (var guyMesh in _guyCableMeshData)
                {
                    // Each guy cable contributes a single member, its CableMember.
                    var model = CreateMemberModel(guyMesh.CableMember, GuyCableColor);
                    if (model != null)
                        modelGroup.Children.Add(model);
                }
            }
            
            // Outrigger meshes
            if (ShowOutriggers && _outriggerMeshData != null)
            {
                foreach (var outriggerMesh in _outriggerMeshData)
                {
                    foreach (var member in outriggerMesh.Members)
                    {
                        var model = CreateMemberModel(member, OutriggerColor);
                        if (model != null)
                            modelGroup.Children.Add(model);
                    }
                }
            }
            
            // Shrouds meshes
            if (ShowShrouds && _shroudMeshData != null)
            {
                foreach (var shroudMesh in _shroudMeshData)
                {
                    var model = CreateShroudMeshModel(shroudMesh);
                    if (model != null)
                        modelGroup.Children.Add(model);
                }
            }
            
            TowerModel = modelGroup;

            // Edges are extracted from the finished group, so they cover every visible part,
            // appurtenances included.
            if (RenderMode == RenderMode.SolidWithWireframe)
                WireframePoints = WireframeHelper.ExtractEdges(modelGroup);
            else
                WireframePoints = null;
            
        }
        
        /// <summary>
        /// Returns null for missing or empty meshes so RebuildVisuals can skip them. While any
        /// selection exists, only the selected shroud gets the selection color and every other
        /// shroud is dimmed, even when the selection is a member or an antenna. It uses
        /// CreateMaterial, so shrouds carry the emissive tint that members lack.
        /// </summary>
        private GeometryModel3D CreateShroudMeshModel(ShroudMeshData shroudMesh)
        {
            if (shroudMesh?.Mesh == null || shroudMesh.Mesh.Positions.Count == 0)
                return null;
    
            Color baseColor = ShroudColor;
    
            // Handle selection highlighting
            if (_selectedPropertyGridItems.Count > 0)
            {
                bool isSelected = _selectedPropertyGridItems.Any(item =>
                {
                    if (item is ShroudPropertyGridItem shroudItem)
                    {
                        var shroud = shroudItem.GetOriginalObject() as Shroud;
                        return shroud != null && shroud == shroudMesh.Shroud;
                    }
                    return false;
                });
        
                if (isSelected)
                {
                    baseColor = SelectionColor;
                }
                else
                {
                    baseColor = DimmedColor;
                }
            }
    
            var material = CreateMaterial(baseColor);
            var geometryModel = new GeometryModel3D
            {
                Geometry = shroudMesh.Mesh,
                Material = material,
                BackMaterial = material
            };

            // The Tag holds the mesh data so hit testing can find the shroud.
            geometryModel.SetValue(FrameworkContentElement.TagProperty, shroudMesh);
    
            return geometryModel;
        }
        
        /// <summary>
        /// A microwave antenna is one surface mesh, so selection, hover and the Tag all rely on its
        /// first member. An offset selection matches through _offsetToPolarMap.
        /// </summary>
        private GeometryModel3D CreateAntennaModel(ParabolicMeshData antennaMesh, Color baseColor)
        {
            if (antennaMesh.Mesh == null)
                return null;
    
            Color memberColor = baseColor;
            bool isSelected = false;
            bool hasSelection = _selectedPropertyGridItems.Count > 0;
    
            // Check if this antenna's group or individual antenna is selected
            if (hasSelection && antennaMesh.Members.Count > 0)
            {
                var memberData = antennaMesh.Members[0]; // Use first member to check selection
        
                // Check if any selected MicrowaveAntenna property grid items match this antenna
                foreach (var item in _selectedPropertyGridItems)
                {
                    if (item is MicrowaveAntennaPropertyGridItem antennaItem)
                    {
                        var selectedAntenna = (MicrowaveAntenna)antennaItem.GetOriginalObject();
                        
                        if (memberData.SourceObject is MicrowaveAntenna meshAntenna && meshAntenna == selectedAntenna)
                        {
                            isSelected = true;
                            break;
                        }
                    }
                    else if (item is MicrowaveAntennaOffsetPropertyGridItem offsetItem
                             && _offsetToPolarMap.TryGetValue(offsetItem.GetOriginalObject(), out var polarObj)
                             && memberData.SourceObject is MicrowaveAntenna offsetMeshAntenna && offsetMeshAntenna == polarObj)
                    {
                        isSelected = true;
                        break;
                    }
                }
            }
    
            // Apply color based on selection state
            if (isSelected)
            {
                memberColor = SelectionColor;
            }
            else if (hasSelection)
            {
                memberColor = DimmedColor;
            }
            else if (antennaMesh.Members.Count > 0 && antennaMesh.Members[0] == _hoveredMember)
            {
                memberColor = HoverColor;
            }
    
            // Create material
            var material = new DiffuseMaterial(new SolidColorBrush(memberColor));
    
            // Create geometry model
            var geometryModel = new GeometryModel3D
            {
                Geometry = antennaMesh.Mesh,
                Material = material,
                BackMaterial = material
            };

            // Store the first member as tag for compatibility with existing selection handling
            if (antennaMesh.Members.Count > 0)
            {
                // With no members the model carries no Tag.
                geometryModel.SetValue(FrameworkContentElement.TagProperty, antennaMesh.Members[0]);
            }
    
            return geometryModel;
        }

        /// <summary>
        /// Color precedence: a match in the selection list, then LightGray for everything else
        /// while the list is non-empty, then SelectedMember, then its group, then hover, then the
        /// base color. Hover therefore shows only when nothing is selected in either way.
        /// </summary>
        private GeometryModel3D CreateMemberModel(MemberData member, Color baseColor)
        {
            Color memberColor = baseColor;
            bool isSelected = false;
            bool hasSelection = _selectedPropertyGridItems.Count > 0;

            if (hasSelection)
            {
                // Scans the list until one item matches. Each case compares the member's
                // SourceObject with the object behind the grid item, going through
                // _offsetToPolarMap for offset items.
                foreach (var item in _selectedPropertyGridItems)
                {
                    switch (item)
                    {
                        case MemberPropertyGridItem memberItem:
                            if ((MemberData)memberItem.GetOriginalObject() == member)
                                isSelected = true;
                            break;
                        case LadderPropertyGridItem ladderItem:
                        {
                            var selectedLadder = (Ladder)ladderItem.GetOriginalObject();
                            if (member.SourceObject is Ladder meshLadder && meshLadder == selectedLadder)
                                isSelected = true;
                            break;
                        }
                        case TxLinePropertyGridItem txItem:
                        {
                            var selectedTx = (TxLine)txItem.GetOriginalObject();
                            if (member.SourceObject is TxLine meshTx && meshTx == selectedTx)
                                isSelected = true;
                            break;
                        }
                        case MicrowaveAntennaPropertyGridItem maItem:
                        {
                            var selectedMicrowave = (MicrowaveAntenna)maItem.GetOriginalObject();
                            if (member.SourceObject is MicrowaveAntenna meshMicrowave && meshMicrowave == selectedMicrowave)
                                isSelected = true;
                            break;
                        }
                        case DiscreteAppPropertyGridItem daItem:
                        {
                            var selectedApp = (DiscreteApp)daItem.GetOriginalObject();
                            // A grouped app highlights every member carrying its GroupID, so one
                            // grid item lights the whole group; only ungrouped apps compare
                            // objects.
                            if (selectedApp.GroupID != 0)
                            {
                                if (member.GroupID == selectedApp.GroupID)
                                    isSelected = true;
                            }
                            else
                            {
                                if (member.SourceObject is DiscreteApp meshApp && meshApp == selectedApp)
                                    isSelected = true;
                            }

                            break;
                        }

                        case PanelGeometryGridItem panelItem:
                        {
                            var selectedPanel = panelItem.GetPanelGeometry();
                            if (member.SourceObject is PanelGeometry mm && mm == selectedPanel)
                                isSelected = true;
                            break;
                        }
                        case AntennaPropertyGridItem antennaItem:
                        {
                            var selectedAntenna = (Antenna)antennaItem.GetOriginalObject();
                            if (member.SourceObject is Antenna mm && mm == selectedAntenna)
                                isSelected = true;
                            break;
                        }
                        case AntennaMountPropertyGridItem mountItem:
                        {
                            var selectedMount = (AntennaMount)mountItem.GetOriginalObject();
                            if (member.SourceObject is AntennaMount mm && mm == selectedMount)
                                isSelected = true;
                            break;
                        }
                        case GuyCablePropertyGridItem gcItem:
                        {
                            var selectedCable = (GuyCable)gcItem.GetOriginalObject();
                            // Cables match by elevation within 0.1, so selecting one cable
                            // highlights every cable at that level, matching the list
                            // SelectGuyCable builds.
                            if (member.SourceObject is GuyCable mm &&
                                Math.Abs(mm.Elevation - selectedCable.Elevation) < 0.1f)
                                isSelected = true;
                            break;
                        }
                        case OutriggerPropertyGridItem outItem:
                        {
                            var selectedOutrigger = (Outrigger)outItem.GetOriginalObject();
                            // An outrigger item lights three things: the cables at its guy
                            // elevation, its own members, and members with a negative GroupID
                            // whose source is this outrigger.
                            if (member.SourceObject is GuyCable mc &&
                                Math.Abs(mc.Elevation - selectedOutrigger.GuyElevation) < 0.1f)
                                isSelected = true;
                            if (member.SourceObject is Outrigger mm && mm == selectedOutrigger)
                                isSelected = true;
                            if (member.GroupID < 0 && member.SourceObject == selectedOutrigger)
                                isSelected = true;
                            break;
                        }

                        case LadderOffsetPropertyGridItem ladderOffsetItem:
                        {
                            var selectedOffset = (LadderOffset)ladderOffsetItem.GetOriginalObject();
                            if (_offsetToPolarMap.TryGetValue(selectedOffset, out var polarObj)
                                && member.SourceObject is Ladder meshLadder && meshLadder == polarObj)
                                isSelected = true;
                            break;
                        }

                        case TxLineOffsetPropertyGridItem txOffsetItem:
                        {
                            var selectedOffset = (TxLineOffset)txOffsetItem.GetOriginalObject();
                            if (_offsetToPolarMap.TryGetValue(selectedOffset, out var polarObj)
                                && member.SourceObject is TxLine meshTx && meshTx == polarObj)
                                isSelected = true;
                            break;
                        }

                        case DiscreteAppOffsetPropertyGridItem daOffsetItem:
                        {
                            var selectedOffset = (DiscreteAppOffset)daOffsetItem.GetOriginalObject();
                            // Grouped offset apps match on GroupID directly against the mesh
                            // members, without using the map.
                            if (selectedOffset.GroupID != 0)
                            {
                                if (member.GroupID == selectedOffset.GroupID)
                                    isSelected = true;
                            }
                            else if (_offsetToPolarMap.TryGetValue(selectedOffset, out var polarObj)
                                     && member.SourceObject is DiscreteApp meshApp && meshApp == polarObj)
                                isSelected = true;
                            break;
                        }

                        case MicrowaveAntennaOffsetPropertyGridItem maOffsetItem:
                        {
                            var selectedOffset = (MicrowaveAntennaOffset)maOffsetItem.GetOriginalObject();
                            if (_offsetToPolarMap.TryGetValue(selectedOffset, out var polarObj)
                                && member.SourceObject is MicrowaveAntenna meshAnt && meshAnt == polarObj)
                                isSelected = true;
                            break;
                        }

                        case AntennaOffsetPropertyGridItem antOffsetItem:
                        {
                            var selectedOffset = (AntennaOffset)antOffsetItem.GetOriginalObject();
                            if (_offsetToPolarMap.TryGetValue(selectedOffset, out var polarObj)
                                && member.SourceObject is Antenna meshAnt && meshAnt == polarObj)
                                isSelected = true;
                            break;
                        }

                        case AntennaMountOffsetPropertyGridItem mountOffsetItem:
                        {
                            var selectedOffset = (AntennaMountOffset)mountOffsetItem.GetOriginalObject();
                            if (_offsetToPolarMap.TryGetValue(selectedOffset, out var polarObj)
                                && member.SourceObject is AntennaMount meshMount && meshMount == polarObj)
                                isSelected = true;
                            break;
                        }
                    }

                    if (isSelected) break;
                }
            }

            if (isSelected)
                memberColor = SelectionColor;
            else if (hasSelection)
                memberColor = Colors.LightGray;
            else if (member == _selectedMember)
                memberColor = SelectionColor;
            else if (member.GroupID > 0 && member.GroupID == SelectedGroupID)
                memberColor = SelectionColor;
            else if (member == _hoveredMember)
                memberColor = HoverColor;

            // Build geometry for this member
            System.Windows.Media.Media3D.MeshGeometry3D memberMesh;

            // Wireframe mode ignores profiles and uses a tube of radius 0.1. A member without
            // Material also gets a tube, sized by GetDefaultRadius.
            if (RenderMode == RenderMode.Wireframe)
            {
                memberMesh = CreateTubeMesh(member.StartPoint, member.EndPoint, 0.1);
            }
            else if (member.Material != null)
            {
                // Any exception from the profile path falls back to a tube, so one profile that
                // cannot be built does not stop the whole rebuild.
                try
                {
                    memberMesh = CreateProfileMesh(member, Units);

                    // Profiles that arrive without normals get flat per-triangle normals.
                    if (memberMesh != null && memberMesh.Normals.Count == 0)
                    {
                        GenerateNormals(memberMesh);
                    }
                }
                catch
                {
                    // Fallback to simple tube if cross-section generation fails
                    double radius = GetDefaultRadius(member);
                    memberMesh = CreateTubeMesh(member.StartPoint, member.EndPoint, radius);
                }
            }
            else
            {
                double radius = GetDefaultRadius(member);
                memberMesh = CreateTubeMesh(member.StartPoint, member.EndPoint, radius);
            }

            if (memberMesh == null)
                return null;

            var material = new DiffuseMaterial(new SolidColorBrush(memberColor));

            var geometryModel = new GeometryModel3D
            {
                Geometry = memberMesh,
                Material = material,
                BackMaterial = material  // Front/back faces use the same diffuse material
            };

            // The Tag lets hit testing map a clicked model back to its MemberData.
            geometryModel.SetValue(FrameworkContentElement.TagProperty, member);

            return geometryModel;
        }
        
        /// <summary>
        /// Combines a diffuse base with an emissive copy at 15% of each channel, truncated: RGB
        /// (200, 100, 255) gives (30, 15, 38). The emissive color is built with FromRgb, so it is
        /// opaque even for the translucent DimmedColor.
        /// </summary>
        private System.Windows.Media.Media3D.Material CreateMaterial(Color color)
        {
            var materialGroup = new MaterialGroup();
            materialGroup.Children.Add(new DiffuseMaterial(new SolidColorBrush(color)));

            // Add subtle emissive tint (15% of base color)
            var ambientColor = Color.FromRgb(
                (byte)(color.R * 0.15),
                (byte)(color.G * 0.15),
                (byte)(color.B * 0.15)
            );
            materialGroup.Children.Add(new EmissiveMaterial(new SolidColorBrush(ambientColor)));

            return materialGroup;
        }
        
        /// <summary>
        /// Rewrites the mesh in place so that each triangle has three vertices of its own carrying
        /// its face normal. A box with 8 shared positions and 12 triangles comes out with 36
        /// positions, 36 normals and indices 0 to 35.
        /// </summary>
        private void GenerateNormals(MeshGeometry3D mesh)
        {
            if (mesh.Positions.Count == 0 || mesh.TriangleIndices.Count == 0)
                return;
    
            // Unshare vertices per triangle so each triangle gets its own
            // 3 vertices and its own face normal. This gives flat shading.

            var newPositions = new Point3DCollection();
            var newNormals = new Vector3DCollection();
            var newIndices = new Int32Collection();

            for (int i = 0; i < mesh.TriangleIndices.Count; i += 3)
            {
                int i0 = mesh.TriangleIndices[i];
                int i1 = mesh.TriangleIndices[i + 1];
                int i2 = mesh.TriangleIndices[i + 2];

                var v0 = mesh.Positions[i0];
                var v1 = mesh.Positions[i1];
                var v2 = mesh.Positions[i2];

                // Calculate face normal from this specific triangle
                var v0v1 = v1 - v0;
                var v0v2 = v2 - v0;
                var faceNormal = Vector3D.CrossProduct(v0v1, v0v2);
        
                // Near-degenerate triangles keep their nearly zero cross product instead of being
                // divided by a tiny length.
                if (faceNormal.Length > 0.0001)
                    faceNormal.Normalize();

                // Add unshared vertices with the face normal
                int baseIndex = newPositions.Count;
                newPositions.Add(v0);
                newPositions.Add(v1);
                newPositions.Add(v2);

                newNormals.Add(faceNormal);
                newNormals.Add(faceNormal);
                newNormals.Add(faceNormal);

                newIndices.Add(baseIndex);
                newIndices.Add(baseIndex + 1);
                newIndices.Add(baseIndex + 2);
            }

            // Replace the mesh data with the unshared version
            mesh.Positions = newPositions;
            mesh.Normals = newNormals;
            mesh.TriangleIndices = newIndices;
        }

        /// <summary>
        /// Extrudes a member's cross-section profile between its end points; the 3D view and the
        /// DXF export share it. Throws where the profile cannot be built.
        /// </summary>
        internal static System.Windows.Media.Media3D.MeshGeometry3D CreateProfileMesh(MemberData member, UnitSystem units)
        {
            var memberProfile =
                CrossSections.CrossSectionFactory.Create(member, units, 1);

            // Legs of three-legged towers are oriented by their facing azimuth
            double facingAzimuth = member.MemberType == MemberType.Leg
                                   && member.NumberOfLegs == 3
                                   && member.Material.MaterialType == MaterialType.Angle
                ? member.FacingAzimuth
                : double.NaN;

            // NaN is passed for every member except angle-section legs of three-legged towers.
            return memberProfile.CreateExtrudedMesh(
                member.StartPoint,
                member.EndPoint,
                member.Rotation,
                facingAzimuth);
        }

        /// <summary>
        /// Guy cables use half their diameter, converted to model units. A guy cable member whose
        /// source is not a GuyCable falls through to 0.3, and other types use fixed radii, the
        /// largest (1.0) for legs.
        /// </summary>
        private double GetDefaultRadius(MemberData member)
        {
            // Guy cable uses its actual diameter
            if (member.MemberType == MemberType.GuyCable)
            {
                if (member.SourceObject is GuyCable guyCable)
                {
                    return UnitConverter.ToModelUnits(guyCable.GuyDiameter / 2, Units);
                }
            }
            return member.MemberType switch
            {
                MemberType.Leg => 1.0,
                MemberType.Horizontal => 0.5,
                MemberType.Diagonal => 0.3,
                MemberType.SubHorizontal => 0.25,
                MemberType.SubDiagonal => 0.25,
                MemberType.InternalBracing => 0.3,
                _ => 0.3
            };
        }
        
        /// <summary>
        /// Builds an open tube with no end caps. Positions interleave the two rings, even indices
        /// on the start ring and odd on the end ring, so 8 segments give 16 positions and 16
        /// triangles (48 indices). A length under 0.001 returns an empty mesh rather than null.
        /// </summary>
        private MeshGeometry3D CreateTubeMesh(System.Windows.Media.Media3D.Point3D start, System.Windows.Media.Media3D.Point3D end, double radius, int segments = 8)
        {
            var mesh = new MeshGeometry3D();
            var direction = end - start;

            if (direction.Length < 0.001)
                return mesh;

            direction.Normalize();

            // Find perpendicular vectors
            var perpendicular = Vector3D.CrossProduct(
                Math.Abs(direction.Z) < 0.99 ? new Vector3D(0, 0, 1) : new Vector3D(1, 0, 0),
                direction);
            // The reference axis is Z unless the direction lies within about 8 degrees of the Z
            // axis (|Z| at least 0.99). In that case X is used, so the cross product does not
            // vanish.
            perpendicular.Normalize();

            // direction and perpendicular are unit vectors at right angles, so tangent is a unit
            // vector too and each ring is a circle of the given radius.
            var tangent = Vector3D.CrossProduct(direction, perpendicular);

            // Generate ring of vertices at start and end
            for (int i = 0; i < segments; i++)
            {
                double angle = 2 * Math.PI * i / segments;
                double cos = Math.Cos(angle);
                double sin = Math.Sin(angle);

                Vector3D offset = perpendicular * cos * radius + tangent * sin * radius;
                mesh.Positions.Add(start + offset);
                mesh.Positions.Add(end + offset);
            }

            // Generate triangles connecting the two rings
            for (int i = 0; i < segments; i++)
            {
                // next wraps the last segment back to ring vertex 0, closing the tube.
                int next = (i + 1) % segments;
                int start_i = i * 2;
                int end_i = i * 2 + 1;
                int next_start = next * 2;
                int next_end = next * 2 + 1;

                // Two triangles per segment
                mesh.TriangleIndices.Add(start_i);
                mesh.TriangleIndices.Add(end_i);
                mesh.TriangleIndices.Add(next_start);

                mesh.TriangleIndices.Add(next_start);
                mesh.TriangleIndices.Add(end_i);
                mesh.TriangleIndices.Add(next_end);
            }

            return mesh;
        }
        
        // Method supporting a monopole's flange meshes
        private void AddFlangeToModel(Model3DGroup modelGroup, Builders.Monopole.FlangeMeshData flangeData, Builders.Monopole.PoleSectionMeshData sectionData)
        {
            // Add flange plate
            if (flangeData.FlangeMesh != null)
            {
                // Every flange part is given the section's mesh data, so flanges highlight and
                // hit-test together with their section.
                var model = CreateMonopoleMeshModel(flangeData.FlangeMesh, FlangeColor, sectionData);
                if (model != null)
                    modelGroup.Children.Add(model);
            }
    
            // Add bolt holes
            foreach (var boltHoleMesh in flangeData.BoltHoleMeshes)
            {
                var model = CreateMonopoleMeshModel(boltHoleMesh, BoltHoleColor, sectionData);
                if (model != null)
                    modelGroup.Children.Add(model);
            }
    
            // Add gussets (if any)
            foreach (var gussetMesh in flangeData.GussetMeshes)
            {
                var model = CreateMonopoleMeshModel(gussetMesh, LegColor, sectionData);
                if (model != null)
                    modelGroup.Children.Add(model);
            }
        }

        // Method supporting a monopole's various meshes
        private GeometryModel3D CreateMonopoleMeshModel(MeshGeometry3D mesh, Color baseColor, Builders.Monopole.PoleSectionMeshData sectionData)
        {
            if (mesh == null || mesh.Positions.Count == 0)
                return null;
    
            Color color = baseColor;
    
            // Check if this pole section or its parts are selected
            if (_selectedPropertyGridItems.Count > 0)
            {
                // Any pole section, flange or gusset item tied to this section's mesh data selects
                // every mesh of the section. Everything else is dimmed while a selection exists.
                bool isSelected = _selectedPropertyGridItems.Any(item =>
                {
                    if (item is PoleSectionPropertyGridItem poleSectionItem)
                        return poleSectionItem.SectionMeshData == sectionData;
                    if (item is PoleFlangePropertyGridItem poleFlangeItem)
                        return poleFlangeItem.SectionMeshData == sectionData;
                    if (item is FlangeGussetPropertyGridItem flangeGussetItem)
                        return flangeGussetItem.SectionMeshData == sectionData;
                    return false;
                });

                if (isSelected)
                    color = SelectionColor;
                else
                    color = DimmedColor;
            }
    
            var material = CreateMaterial(color);
            var model = new GeometryModel3D
            {
                Geometry = mesh,
                Material = material,
                BackMaterial = material
            };

            // Store reference to section mesh data for potential hit testing
            model.SetValue(FrameworkContentElement.TagProperty, sectionData);
    
            return model;
        }
        
        /// <summary>
        /// Exports the current model group, so hidden parts stay out and selection colors appear as
        /// currently shown. With no project the name defaults to "Tower Model", the other text
        /// fields to null and the coordinates to 0.
        /// </summary>
        public void Export3DPdf(string filePath)
        {
            if (_towerModel == null)
                throw new InvalidOperationException("No 3D model available for export.");

            var options = new LANNENIA.Rendering.Export.Pdf3DExportOptions
            {
                ProjectName = _project?.Name ?? "Tower Model",
                BackgroundColor = System.Drawing.Color.White,
                ProjectTitle = _project?.Title,
                Owner = _project?.Owner,
                Location = _project?.Location,
                LocationID = _project?.LocationID,
                Fabricator = _project?.Fabricator,
                Installer = _project?.Installer,
                Client = _project?.Client,
                Comment = _project?.Comment, 
                Latitude = _project?.Latitude ?? 0,
                Longitude = _project?.Longitude ?? 0
            };

            var exportService = new LANNENIA.Rendering.Export.Pdf3DExportService();
            exportService.Export(_towerModel, filePath, options);
        }

        public bool CanExport3DPdf => _towerModel != null;

        /// <summary>
        /// Exports the cached mesh data rather than the model group, and the visibility switches
        /// are not passed to the service. Units are feet for Imperial and meters otherwise.
        /// </summary>
        public void ExportDxf(string filePath)
        {
            if (_tower == null)
                throw new InvalidOperationException("No tower data available for export.");
            
            var exportOptions = new LANNENIA.Rendering.Export.DxfExportOptions
            {
                Units = Units == UnitSystem.Imperial 
                    ? LANNENIA.Rendering.Export.DxfUnits.Feet 
                    : LANNENIA.Rendering.Export.DxfUnits.Meters
            };

            var exportService = new LANNENIA.Rendering.Export.DxfExportService();
            
            exportService.Export3DMeshes(
                towerMeshData: _towerMeshData,
                ladderMeshData: _ladderMeshData,
                discreteAppMeshData: _discreteAppMeshData,
                microwaveAntennaMeshData: _microwaveMeshData,
                txLineMeshData: _txLineMeshData,
                antennaMeshData: _antennaMeshData,
                antennaMountMeshData: _antennaMountMeshData,
                guyCableMeshData: _guyCableMeshData,
                outriggerMeshData: _outriggerMeshData,
                shroudMeshData: _shroudMeshData,
                monopoleMeshData: _monopoleMeshData,
                filePath: filePath, 
                options: exportOptions);
        }

        /// <summary>
        /// Needs a tower plus either lattice or monopole mesh, which means RebuildGeometry has run
        /// for that tower.
        /// </summary>
        public bool CanExportDxf => _tower != null && (_towerMeshData != null || _monopoleMeshData != null);
        
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name; setters that announce other
        /// properties pass nameof explicitly.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        
        /// <summary>
        /// Loads the imperial and metric files into their collections. A missing file clears its
        /// collection and shows a warning. An IOException shows the error and leaves the collection
        /// as it was; other exceptions propagate to the caller, here the constructor.
        /// </summary>
        private void LoadTxLineDB()
        {
            var paths = LANNENIA.Common.Helpers.LanneniaPaths.Instance;
            var sources = new[]
            {
                (Path: paths.TxLineImperialDbFile, Collection: TxLinesDBI),
                (Path: paths.TxLineMetricDbFile,   Collection: TxLinesDBM)
            };

            foreach (var (path, txlineDB) in sources)
            {
                if (File.Exists(path))
                {
                    try { LoadTxLinesDBInto(path, txlineDB); }
                    catch (IOException ex) { System.Windows.MessageBox.Show($"Could not open {Path.GetFileName(path)}: {ex.Message}"); }
                }
                else
                {
                    txlineDB.Clear();
                    System.Windows.MessageBox.Show($"Warning: {Path.GetFileName(path)} not found at {paths.TxLineDbPath}");
                }
            }
        }
        
        /// <summary>
        /// Reads the whole file before clearing, so a failed read leaves the old rows. It refills
        /// the same collection instance, so the builder and bindings keep their reference.
        /// </summary>
        private void LoadTxLinesDBInto(string path, System.Collections.Generic.ICollection<LANNENIA.Common.Helpers.TxLineDB.TxLineDBModel> txlineDB)
        {
            var repo = new LANNENIA.Common.Helpers.TxLineDB.TxLineRepository();
            var list = repo.LoadTxLines(path, out _);
            txlineDB.Clear();
            foreach (var item in list)
                txlineDB.Add(item);
        }
        
        /// <summary>
        /// Pairs converted objects with offset rows by position. It therefore depends on the
        /// converters returning results in the same order as the filtered rows, using the same
        /// filters. Pairing stops at the shorter of the two lists.
        /// </summary>
        private void BuildOffsetMapping(
            List<Ladder> ladders,
            List<TxLine> txLines, 
            List<DiscreteApp> discreteApps,
            List<MicrowaveAntenna> microwaveAntennas,
            List<Antenna> antennas,
            List<AntennaMount> mounts)
        {
            _polarToOffsetMap.Clear();
            _offsetToPolarMap.Clear();

            // Map ladders
            if (_tower.LaddersOffset != null)
            {
                // Ladders and feed lines are grouped by Group; each group of two or more rows yields one polar item,
                // and every offset row in the group maps back to that one item.
                var offsetGroups = _tower.LaddersOffset
                    .Where(l => l.IsCommentLine != "Y")
                    .GroupBy(l => l.Group)
                    .Where(g => g.Count() > 1) // the converter skips one-row groups
                    .ToList();

                // GroupBy keeps the order in which groups first appear. Rows in groups A, A, B, C,
                // C leave A and C after the filter, so ladders[0] pairs with A and ladders[1] with
                // C.
                for (int i = 0; i < Math.Min(ladders.Count, offsetGroups.Count); i++)
                {
                    // Ordering by elevation makes the lowest row the representative, the same row
                    // SelectLadder opens on.
                    var representative = offsetGroups[i].OrderBy(g => g.Elevation).ToList();
                    _polarToOffsetMap[ladders[i]] = representative.First(); // Representative for PropertyGrid
                    foreach (var offset in representative)
                        _offsetToPolarMap[offset] = ladders[i];
                }
            }

            // Map TxLines
            if (_tower.TxLinesOffset != null)
            {
                var offsetGroups = _tower.TxLinesOffset
                    .Where(t => t.IsCommentLine != "Y")
                    .GroupBy(t => t.Group)
                    .Where(g => g.Count() > 1) // the converter skips one-row groups
                    .ToList();

                for (int i = 0; i < Math.Min(txLines.Count, offsetGroups.Count); i++)
                {
                    var representative = offsetGroups[i].OrderBy(g => g.Elevation).ToList();
                    _polarToOffsetMap[txLines[i]] = representative.First();
                    foreach (var offset in representative)
                        _offsetToPolarMap[offset] = txLines[i];
                }
            }

            // Map DiscreteApps (1:1)
            if (_tower.DiscreteAppsOffset != null)
            {
                // Discrete apps pair one to one with non-comment rows by index, so the third
                // active row maps to the third converted app.
                var activeOffsetApps = _tower.DiscreteAppsOffset.Where(a => a.IsCommentLine != "Y").ToList();
                for (int i = 0; i < Math.Min(discreteApps.Count, activeOffsetApps.Count); i++)
                {
                    _polarToOffsetMap[discreteApps[i]] = activeOffsetApps[i];
                    _offsetToPolarMap[activeOffsetApps[i]] = discreteApps[i];
                }
            }

            // Map MicrowaveAntennas (1:1)
            if (_tower.MicrowaveAntennasOffset != null)
            {
                var activeOffsetAnts = _tower.MicrowaveAntennasOffset.Where(a => a.IsCommentLine != "Y").ToList();
                for (int i = 0; i < Math.Min(microwaveAntennas.Count, activeOffsetAnts.Count); i++)
                {
                    _polarToOffsetMap[microwaveAntennas[i]] = activeOffsetAnts[i];
                    _offsetToPolarMap[activeOffsetAnts[i]] = microwaveAntennas[i];
                }
            }

            // Map Antennas (1:1)
            if (_tower.AntennasOffset != null)
            {
                var activeOffsetAnts = _tower.AntennasOffset.Where(a => a.IsCommentLine != "Y").ToList();
                for (int i = 0; i < Math.Min(antennas.Count, activeOffsetAnts.Count); i++)
                {
                    _polarToOffsetMap[antennas[i]] = activeOffsetAnts[i];
                    _offsetToPolarMap[activeOffsetAnts[i]] = antennas[i];
                }
            }

            // Map AntennaMounts (1:1)
            if (_tower.AntennaMountsOffset != null)
            {
                var activeOffsetMounts = _tower.AntennaMountsOffset.Where(a => a.IsCommentLine != "Y").ToList();
                for (int i = 0; i < Math.Min(mounts.Count, activeOffsetMounts.Count); i++)
                {
                    _polarToOffsetMap[mounts[i]] = activeOffsetMounts[i];
                    _offsetToPolarMap[activeOffsetMounts[i]] = mounts[i];
                }
            }
        }

        private PlanView.ViewModels.PlanViewPanelViewModel _planViewPanel;
        /// <summary>
        /// Created on first access, which UpdatePlanViewSelection triggers on the first selection
        /// or rebuild. The panel is given this view model as its source.
        /// </summary>
        public PlanView.ViewModels.PlanViewPanelViewModel PlanViewPanel
        {
            get
            {
                if (_planViewPanel == null)
                    _planViewPanel = new PlanView.ViewModels.PlanViewPanelViewModel(this);
                return _planViewPanel;
            }
        }

        // Returns the offset source object for a converted polar object, if any.
        public object GetOffsetSourceObject(object polarObject)
        {
            if (polarObject == null) return null;
            // TryGetValue leaves null when there is no entry, so objects from polar mode return
            // null.
            _polarToOffsetMap.TryGetValue(polarObject, out var offsetObject);
            return offsetObject;
        }

        /// <summary>
        /// Matches by the mesh's Ladder reference. In offset mode, pass the converted ladder or use
        /// GetLadderMeshDataForOffset.
        /// </summary>
        public LadderMeshData GetLadderMeshData(Ladder ladder) =>
            ladder == null || _ladderMeshData == null
                ? null
                : _ladderMeshData.FirstOrDefault(m => m.Ladder == ladder);
        
        public TxLineMeshData GetTxLineMeshData(TxLine txLine) =>
            txLine == null || _txLineMeshData == null
                ? null
                : _txLineMeshData.FirstOrDefault(m => m.TxLine == txLine);
        
        /// <summary>
        /// Returns the first mesh that holds the app or shares its nonzero GroupID; ungrouped apps
        /// with GroupID 0 match only the mesh that holds them.
        /// </summary>
        public DiscreteAppMeshData GetDiscreteAppMeshData(DiscreteApp discreteApp)
        {
            if (discreteApp == null || _discreteAppMeshData == null)
                return null;
            
            foreach (var meshData in _discreteAppMeshData)
            {
                if (meshData.Members.Any(m => m.SourceObject == discreteApp))
                    return meshData;
                
                if (discreteApp.GroupID != 0 && meshData.GroupID == discreteApp.GroupID)
                    return meshData;
            }
            
            return null;
        }
        
        public DiscreteAppMeshData GetAntennaMeshData(Antenna antenna) =>
            antenna == null || _antennaMeshData == null
                ? null
                : _antennaMeshData.FirstOrDefault(m => 
                    m.Members.Any(member => member.SourceObject == antenna));
        
        public DiscreteAppMeshData GetMountMeshData(AntennaMount mount) =>
            mount == null || _antennaMountMeshData == null
                ? null
                : _antennaMountMeshData.FirstOrDefault(m => 
                    m.Members.Any(member => member.SourceObject == mount));

        /// <summary>
        /// Offset lookups go through _offsetToPolarMap, so they return null until an offset-mode
        /// rebuild has filled it. Any row of a grouped ladder finds the group's single mesh.
        /// </summary>
        public LadderMeshData GetLadderMeshDataForOffset(LadderOffset ladderOffset)
        {
            if (ladderOffset == null || _ladderMeshData == null)
                return null;

            if (_offsetToPolarMap.TryGetValue(ladderOffset, out var polarObj) && polarObj is Ladder polarLadder)
                return _ladderMeshData.FirstOrDefault(m => m.Ladder == polarLadder);

            return null;
        }

        public TxLineMeshData GetTxLineMeshDataForOffset(TxLineOffset txLineOffset)
        {
            if (txLineOffset == null || _txLineMeshData == null)
                return null;

            if (_offsetToPolarMap.TryGetValue(txLineOffset, out var polarObj) && polarObj is TxLine polarTxLine)
                return _txLineMeshData.FirstOrDefault(m => m.TxLine == polarTxLine);

            return null;
        }

        /// <summary>
        /// After mapping the row to its converted app, this applies the same two tests as
        /// GetDiscreteAppMeshData.
        /// </summary>
        public DiscreteAppMeshData GetDiscreteAppMeshDataForOffset(DiscreteAppOffset appOffset)
        {
            if (appOffset == null || _discreteAppMeshData == null)
                return null;

            if (_offsetToPolarMap.TryGetValue(appOffset, out var polarObj) && polarObj is DiscreteApp polarApp)
            {
                foreach (var meshData in _discreteAppMeshData)
                {
                    if (meshData.Members.Any(m => m.SourceObject == polarApp))
                        return meshData;
                    if (polarApp.GroupID != 0 && meshData.GroupID == polarApp.GroupID)
                        return meshData;
                }
            }

            return null;
        }

        public DiscreteAppMeshData GetAntennaMeshDataForOffset(AntennaOffset antennaOffset)
        {
            if (antennaOffset == null || _antennaMeshData == null)
                return null;

            if (_offsetToPolarMap.TryGetValue(antennaOffset, out var polarObj) && polarObj is Antenna polarAntenna)
                return _antennaMeshData.FirstOrDefault(m =>
                    m.Members.Any(member => member.SourceObject == polarAntenna));

            return null;
        }

        public DiscreteAppMeshData GetMountMeshDataForOffset(AntennaMountOffset mountOffset)
        {
            if (mountOffset == null || _antennaMountMeshData == null)
                return null;

            if (_offsetToPolarMap.TryGetValue(mountOffset, out var polarObj) && polarObj is AntennaMount polarMount)
                return _antennaMountMeshData.FirstOrDefault(m =>
                    m.Members.Any(member => member.SourceObject == polarMount));

            return null;
        }

        // Given an offset appurtenance, returns its converted polar counterpart, if any.

        public Ladder GetConvertedLadder(LadderOffset ladderOffset)
        {
            if (ladderOffset == null) return null;
            // Every row of a ladder group returns the same converted ladder.
            if (_offsetToPolarMap.TryGetValue(ladderOffset, out var polarObj) && polarObj is Ladder polarLadder)
                return polarLadder;
            return null;
        }

        public TxLine GetConvertedTxLine(TxLineOffset txLineOffset)
        {
            if (txLineOffset == null) return null;
            if (_offsetToPolarMap.TryGetValue(txLineOffset, out var polarObj) && polarObj is TxLine polarTxLine)
                return polarTxLine;
            return null;
        }

        public object GetConvertedPolarObject(object offsetSource)
        {
            if (offsetSource == null) return null;
            _offsetToPolarMap.TryGetValue(offsetSource, out var converted);
            return converted;
        }
        /// <summary>
        /// Returns the stored list itself rather than a copy; each rebuild replaces it.
        /// </summary>
        public List<DiscreteApp> GetConvertedDiscreteApps() => _convertedDiscreteApps;

        public MonopoleMeshData GetMonopoleMeshData() => _monopoleMeshData;

        public PoleSectionMeshData GetPoleSectionMeshData(PoleSection section) =>
            section == null || _monopoleMeshData == null
                ? null
                : _monopoleMeshData.Sections.FirstOrDefault(s => s.PoleSection == section);

        /// <summary>
        /// Returns the field itself, which is null before the first rebuild.
        /// GetOutriggerMeshDataAtElevation returns an empty list in that case instead.
        /// </summary>
        public List<GuyCableMeshData> GetGuyCableMeshData() => _guyCableMeshData;

        public List<DiscreteAppMeshData> GetOutriggerMeshData() => _outriggerMeshData;

        // Returns the outrigger mesh groups attached to the guy cables at the given elevation
        public List<DiscreteAppMeshData> GetOutriggerMeshDataAtElevation(float guyElevation) =>
            _outriggerMeshData == null
                ? new List<DiscreteAppMeshData>()
                : _outriggerMeshData.Where(g =>
                    g.Members.Any(m => m.SourceObject is Outrigger o && Math.Abs(o.GuyElevation - guyElevation) < 0.1f)).ToList();
        
        #region: Plan View Selection Bridge
        /// <summary>
        /// Sends the current grid item, which may be null, to the plan view. Reading PlanViewPanel
        /// creates the panel if it does not exist yet.
        /// </summary>
        private void UpdatePlanViewSelection()
        {
            PlanViewPanel.OnSelectionChanged(SelectedPropertyGridItem);
        }
        #endregion
    }
}
