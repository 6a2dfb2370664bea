/*
 * Builds the 2D plan-view drawings shown beside the 3D tower view for whatever item is selected in
 * the property grid. OnSelectionChanged clears both canvases and picks a build method by the
 * selected item's type. Each build method fills one or both PlanViewCanvasViewModel instances in
 * the same order: a tower cross-section at the chosen elevation, then the item's projected shapes
 * from a specialised plan builder, then a bounds recalculation. The tower, units, colours, mesh
 * data and offset-to-polar conversions are all read from the wrapped Tower3DViewModel rather than
 * stored here. Colour changes on that view model are re-raised here and fire ViewsUpdated so
 * listeners can redraw.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Media;
using LANNENIA.Core.Enums;
using LANNENIA.Core.Models;
using LANNENIA.Rendering.Builders.DiscreteAppurtenance;
using LANNENIA.Rendering.Builders.LadderGeometry;
using LANNENIA.Rendering.Builders.Monopole;
using LANNENIA.Rendering.Builders.PlanView;
using LANNENIA.Rendering.Builders.TxLineGeometry;
using LANNENIA.Rendering.Helpers;
using LANNENIA.Rendering.PlanView.Builders;
using LANNENIA.Rendering.ViewModels;

namespace LANNENIA.Rendering.PlanView.ViewModels
{
    /// <summary>
    /// ViewModel for the PlanViewPanel which contains two PlanViewCanvas instances
    /// for displaying plan view at Top and Bottom elevations.
    /// </summary>
    public class PlanViewPanelViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// The one source for tower data, units, azimuth, colours, mesh data and offset
        /// conversions. The forwarding properties and build methods read through it at call time
        /// instead of caching its values.
        /// </summary>
        private readonly Tower3DViewModel _tower3DViewModel;
        private bool _isVisible;
        private bool _showDualView;

        /// <summary>
        /// Both canvases are created once and never replaced, and each selection rebuilds their
        /// contents in place. PrimaryView is used by every build path, while SecondaryView is
        /// filled only by the dual-view paths (Ladder, TxLine, monopole sections and their offset
        /// forms).
        /// </summary>
        public PlanViewCanvasViewModel PrimaryView { get; } = new();
        public PlanViewCanvasViewModel SecondaryView { get; } = new();

        /// <summary>
        /// The setter raises PropertyChanged only when the value actually changes, so repeated
        /// assignments of the same value during a rebuild cause no extra notifications.
        /// </summary>
        public bool IsVisible
        {
            get => _isVisible;
            set { if (_isVisible != value) { _isVisible = value; OnPropertyChanged(); } }
        }

        /// <summary>
        /// True for the two-elevation paths: Ladder, TxLine, pole section, flange and gusset, and
        /// converted offset ladders and TxLines. Each build method that gets past its null checks
        /// sets this explicitly.
        /// </summary>
        public bool ShowDualView
        {
            get => _showDualView;
            set { if (_showDualView != value) { _showDualView = value; OnPropertyChanged(); } }
        }

        /// <summary>
        /// These are read-through properties: every read fetches the current value from
        /// _tower3DViewModel, so a colour or unit change there shows on the next read.
        /// </summary>
        public Tower? Tower => _tower3DViewModel.Tower;
        public UnitSystem Units => _tower3DViewModel.Units;
        public float TowerAzimuth => _tower3DViewModel.TowerAzimuth;
        public Color LegColor => _tower3DViewModel.LegColor;
        public Color LadderColor => _tower3DViewModel.LadderColor;
        public Color TxLineColor => _tower3DViewModel.TxLineColor;
        public Color DiscreteAppColor => _tower3DViewModel.DiscreteAppColor;
        public Color AntennaColor => _tower3DViewModel.AntennaColor;
        public Color AntennaMountColor => _tower3DViewModel.AntennaMountColor;
        public Color MicrowaveAntennaColor => _tower3DViewModel.MicrowaveAntennaColor;
        public Color FlangeColor => _tower3DViewModel.FlangeColor;
        public Color BoltHoleColor => _tower3DViewModel.BoltHoleColor;
        public Color GuyCableColor => _tower3DViewModel.GuyCableColor;
        public Color OutriggerColor => _tower3DViewModel.OutriggerColor;
        public Color SelectionColor => _tower3DViewModel.SelectionColor;

        public event PropertyChangedEventHandler? PropertyChanged;

        public PlanViewPanelViewModel(Tower3DViewModel tower3DViewModel)
        {
            // A null view model is rejected up front because every member of this class depends on
            // it.
            _tower3DViewModel = tower3DViewModel ?? throw new ArgumentNullException(nameof(tower3DViewModel));
            // This subscription is how colour changes in the 3D view model reach this view model's
            // bindings; see OnTower3DViewModelPropertyChanged.
            _tower3DViewModel.PropertyChanged += OnTower3DViewModelPropertyChanged;
        }

        /// <summary>
        /// Entry point for selection changes. Both canvases are wiped first so no shapes from the
        /// previous selection survive, and then the item type decides which build method runs.
        /// ViewsUpdated is raised on every call, including calls that leave the panel hidden.
        /// </summary>
        public void OnSelectionChanged(PropertyGridItemBase? selectedItem)
        {
            PrimaryView.Clear();
            SecondaryView.Clear();
            // OffsetGeometry is reset separately from Clear. Only the offset build paths set it
            // again, through SetOffsetGeometry, so plain selections draw without offset geometry.
            PrimaryView.OffsetGeometry = null;
            SecondaryView.OffsetGeometry = null;

            // A null item means nothing is selected, so the panel is hidden, left with empty
            // canvases, and collapsed to a single view.
            if (selectedItem == null)
            {
                IsVisible = false;
                ShowDualView = false;
                return;
            }

            IsVisible = true;
            // Units are pushed to both canvases before any builder runs, on every selection, so
            // the canvases match the current unit system.
            PrimaryView.Units = Units;
            SecondaryView.Units = Units;

            // Most cases unwrap the underlying model with GetOriginalObject and an as-cast. An
            // unexpected model type therefore arrives as null, and each build method answers null
            // by hiding the panel.
            switch (selectedItem)
            {
                case LadderPropertyGridItem ladderItem:
                    BuildLadderPlanViews(ladderItem.GetOriginalObject() as Ladder);
                    break;
                case TxLinePropertyGridItem txLineItem:
                    BuildTxLinePlanViews(txLineItem.GetOriginalObject() as TxLine);
                    break;
                case DiscreteAppPropertyGridItem discreteAppItem:
                    BuildDiscretePlanView(discreteAppItem.GetOriginalObject() as DiscreteApp);
                    break;
                case AntennaPropertyGridItem antennaItem:
                    BuildAntennaPlanView(antennaItem.GetOriginalObject() as Antenna);
                    break;
                case AntennaMountPropertyGridItem mountItem:
                    BuildMountPlanView(mountItem.GetOriginalObject() as AntennaMount);
                    break;
                case MicrowaveAntennaPropertyGridItem microwaveItem:
                    BuildMicrowavePlanView(microwaveItem.GetOriginalObject() as MicrowaveAntenna);
                    break;
                // Pole sections, pole flanges and flange gussets share one path. They carry
                // PoleSectionMeshData directly instead of a model object, and each draws the
                // section at its bottom and top elevations.
                case PoleSectionPropertyGridItem sectionItem:
                    BuildMonopoleSectionPlanViews(sectionItem.SectionMeshData);
                    break;
                case PoleFlangePropertyGridItem flangeItem:
                    BuildMonopoleSectionPlanViews(flangeItem.SectionMeshData);
                    break;
                case FlangeGussetPropertyGridItem gussetItem:
                    BuildMonopoleSectionPlanViews(gussetItem.SectionMeshData);
                    break;
                // Guy cables and outriggers both end in BuildCombinedCableOutriggerView, so
                // selecting either one shows every cable and outrigger found at that guy elevation
                // together.
                case GuyCablePropertyGridItem guyCableItem:
                    BuildGuyCableOutriggerPlanView(guyCableItem.GetOriginalObject() as GuyCable);
                    break;
                case OutriggerPropertyGridItem outriggerItem:
                    BuildOutriggerCablePlanView(outriggerItem.GetOriginalObject() as Outrigger);
                    break;
                // Offset items are first converted to their polar equivalents by the 3D view
                // model; see the BuildOffset methods.
                case LadderOffsetPropertyGridItem ladderOffsetItem:
                    BuildOffsetLadderPlanViews(ladderOffsetItem.GetOriginalObject() as LadderOffset);
                    break;
                case TxLineOffsetPropertyGridItem txLineOffsetItem:
                    BuildOffsetTxLinePlanViews(txLineOffsetItem.GetOriginalObject() as TxLineOffset);
                    break;
                case DiscreteAppOffsetPropertyGridItem discreteAppOffsetItem:
                    BuildOffsetDiscretePlanView(discreteAppOffsetItem.GetOriginalObject() as DiscreteAppOffset);
                    break;
                case AntennaOffsetPropertyGridItem antennaOffsetItem:
                    BuildOffsetAntennaPlanView(antennaOffsetItem.GetOriginalObject() as AntennaOffset);
                    break;
                case AntennaMountOffsetPropertyGridItem mountOffsetItem:
                    BuildOffsetMountPlanView(mountOffsetItem.GetOriginalObject() as AntennaMountOffset);
                    break;
                case MicrowaveAntennaOffsetPropertyGridItem microwaveOffsetItem:
                    BuildOffsetMicrowavePlanView(microwaveOffsetItem.GetOriginalObject() as MicrowaveAntennaOffset);
                    break;
                // Any other item type has no plan view, so the panel is hidden.
                default:
                    IsVisible = false;
                    ShowDualView = false;
                    break;
            }

            // Notify that views have been updated
            ViewsUpdated?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Event raised when plan views have been rebuilt with new selection.
        /// </summary>
        public event EventHandler? ViewsUpdated;

        #region Build Methods

        /// <summary>
        /// Draws a Ladder at both ends of its run: PrimaryView at ElevationBottom and SecondaryView
        /// at ElevationTop, each with the tower cross-section at that height. The mesh data is
        /// looked up once and shared by both views. If the lookup returns null, only the
        /// cross-sections are drawn.
        /// </summary>
        private void BuildLadderPlanViews(Ladder? ladder)
        {
            if (ladder == null || Tower == null)
            {
                IsVisible = false;
                return;
            }

            ShowDualView = true;

            // Find mesh data for cross-section bounds
            var meshData = FindLadderMeshData(ladder);

            // Build Primary view at bottom elevation
            PrimaryView.Title = "Bottom Elevation";
            PrimaryView.Elevation = ladder.ElevationBottom;
            // The false/true flag passed here and for the top view tells the ladder builder which
            // end of the run it is drawing.
            BuildPlanViewAtElevation(PrimaryView, ladder.ElevationBottom, ladder, meshData, false);

            // Build Secondary view at top elevation
            SecondaryView.Title = "Top Elevation";
            SecondaryView.Elevation = ladder.ElevationTop;
            BuildPlanViewAtElevation(SecondaryView, ladder.ElevationTop, ladder, meshData, true);
        }

        /// <summary>
        /// Uses the same two-view layout as BuildLadderPlanViews, for a TxLine and its
        /// TxLineMeshData.
        /// </summary>
        private void BuildTxLinePlanViews(TxLine? txLine)
        {
            if (txLine == null || Tower == null)
            {
                IsVisible = false;
                return;
            }

            ShowDualView = true;

            // Find mesh data for cross-section bounds
            var meshData = FindTxLineMeshData(txLine);

            // Build Primary view at bottom elevation
            PrimaryView.Title = "Bottom Elevation";
            PrimaryView.Elevation = txLine.ElevationBottom;
            BuildPlanViewAtElevation(PrimaryView, txLine.ElevationBottom, txLine, meshData, false);

            // Build Secondary view at top elevation
            SecondaryView.Title = "Top Elevation";
            SecondaryView.Elevation = txLine.ElevationTop;
            BuildPlanViewAtElevation(SecondaryView, txLine.ElevationTop, txLine, meshData, true);
        }

        /// <summary>
        /// Single view of a DiscreteApp at its own Elevation. When the item belongs to a group,
        /// every member of the group is drawn on the same canvas.
        /// </summary>
        private void BuildDiscretePlanView(DiscreteApp? discreteApp)
        {
            if (discreteApp == null || Tower == null)
            {
                IsVisible = false;
                return;
            }

            ShowDualView = false;

            // For example, GroupID 0 returns just this item, while GroupID 4 returns every
            // non-comment DiscreteApp in group 4, sorted by Elevation and then LocationAzimuth.
            var groupedApps = GetGroupedDiscreteApps(discreteApp);

            PrimaryView.Title = "Plan View";
            PrimaryView.Elevation = discreteApp.Elevation;
            BuildPlanViewForDiscreteApps(PrimaryView, discreteApp.Elevation, groupedApps);
        }

        /// <summary>
        /// Single view of an Antenna. A null mesh result still draws the tower cross-section, but
        /// adds no antenna shapes.
        /// </summary>
        private void BuildAntennaPlanView(Antenna? antenna)
        {
            if (antenna == null || Tower == null)
            {
                IsVisible = false;
                return;
            }

            ShowDualView = false;

            var meshData = FindAntennaMeshData(antenna);

            PrimaryView.Title = "Plan View";
            PrimaryView.Elevation = antenna.Elevation;
            BuildPlanViewForAntenna(PrimaryView, antenna.Elevation, antenna, meshData);
        }

        /// <summary>
        /// Works like BuildAntennaPlanView, for an AntennaMount with its own mesh lookup and
        /// colour.
        /// </summary>
        private void BuildMountPlanView(AntennaMount? mount)
        {
            if (mount == null || Tower == null)
            {
                IsVisible = false;
                return;
            }

            ShowDualView = false;

            var meshData = FindMountMeshData(mount);

            PrimaryView.Title = "Plan View";
            PrimaryView.Elevation = mount.Elevation;
            BuildPlanViewForMount(PrimaryView, mount.Elevation, mount, meshData);
        }

        /// <summary>
        /// No mesh lookup is needed here, because MicrowavePlanBuilder works from the model object
        /// alone.
        /// </summary>
        private void BuildMicrowavePlanView(MicrowaveAntenna? microwave)
        {
            if (microwave == null || Tower == null)
            {
                IsVisible = false;
                return;
            }

            ShowDualView = false;

            PrimaryView.Title = "Plan View";
            PrimaryView.Elevation = microwave.Elevation;
            BuildPlanViewForMicrowave(PrimaryView, microwave.Elevation, microwave);
        }

        /// <summary>
        /// Draws a monopole section at its actual bottom and top elevations. The boolean passed to
        /// BuildSectionPlanView selects bottom (false) or top (true) leg geometry. This path draws
        /// only what BuildSectionPlanView returns and does not call AddTowerCrossSectionShapes.
        /// </summary>
        private void BuildMonopoleSectionPlanViews(PoleSectionMeshData? sectionData)
        {
            if (sectionData == null || Tower == null)
            {
                IsVisible = false;
                return;
            }

            ShowDualView = true;  // Show both Top and Bottom views

            // One builder serves both elevations, since its constructor inputs (tower, view model,
            // units, azimuth) are the same for both.
            var builder = new MonopolePlanBuilder(Tower, _tower3DViewModel, Units, TowerAzimuth);

            // Build Primary view at bottom elevation
            PrimaryView.Title = $"Bottom Elev. ({sectionData.ActualBottomElevation:F2})";
            // Titles show the elevation to two decimals, so 45.5 becomes "Bottom Elev. (45.50)".
            // The canvas Elevation is a float, so the double is narrowed here.
            PrimaryView.Elevation = (float)sectionData.ActualBottomElevation;
            var bottomShapes = builder.BuildSectionPlanView(
                sectionData,
                sectionData.ActualBottomElevation,
                false,  // use bottom leg geometry
                LegColor,
                _tower3DViewModel.FlangeColor,
                _tower3DViewModel.BoltHoleColor);
            // Shapes are added before RecalculateBounds so the bounds cover everything the builder
            // returned.
            PrimaryView.AddShapes(bottomShapes);
            PrimaryView.RecalculateBounds();

            // Build Secondary view at top elevation
            SecondaryView.Title = $"Top Elev. ({sectionData.ActualTopElevation:F2})";
            SecondaryView.Elevation = (float)sectionData.ActualTopElevation;
            var topShapes = builder.BuildSectionPlanView(
                sectionData,
                sectionData.ActualTopElevation,
                true,  // use top leg geometry
                LegColor,
                _tower3DViewModel.FlangeColor,
                _tower3DViewModel.BoltHoleColor);
            SecondaryView.AddShapes(topShapes);
            SecondaryView.RecalculateBounds();
        }

        /// <summary>
        /// Selecting a guy cable draws the view at the cable's Elevation and includes all cables
        /// and outriggers matched there, not only the selected cable.
        /// </summary>
        private void BuildGuyCableOutriggerPlanView(GuyCable? cable)
        {
            if (cable == null || Tower == null)
            {
                IsVisible = false;
                return;
            }

            ShowDualView = false;

            float elevation = cable.Elevation;
            PrimaryView.Title = $"Guy Elevation {elevation:F2}";
            PrimaryView.Elevation = elevation;
            BuildCombinedCableOutriggerView(PrimaryView, elevation);
        }

        /// <summary>
        /// Builds combined view of cables and outriggers at same elevation.
        /// </summary>
        private void BuildCombinedCableOutriggerView(PlanViewCanvasViewModel viewModel, float elevation)
        {
            // Unlike the entry-point build methods, a null tower here returns without hiding the
            // panel; the callers have already checked it.
            if (Tower == null) return;

            // Add tower cross-section ONCE
            AddTowerCrossSectionShapes(viewModel, elevation);

            // Get tower face width at this elevation
            double faceWidth = _tower3DViewModel.GetTowerFaceWidthPublic(elevation);

            // Find matching guy cables at this elevation
            var cables = Tower.GuyCables?.Where(g => Math.Abs(g.Elevation - elevation) < 0.1f).ToList()
                ?? new List<GuyCable>();

            // Build and add cable shapes
            if (cables.Count > 0)
            {
                // The builder is created only when at least one cable matched. Matching uses a 0.1
                // tolerance: at elevation 120.0, a cable at 120.05 is included and one at 120.25
                // is not. The face width at this elevation is passed along with the matched
                // cables.
                var cableBuilder = new GuyCablePlanBuilder(Units);
                var cableShapes = cableBuilder.BuildCableSchematic(cables, faceWidth, GuyCableColor);
                viewModel.AddShapes(cableShapes);
            }

            // Get outrigger mesh data from 3D view model
            var outriggerMeshData = _tower3DViewModel.GetOutriggerMeshDataAtElevation(elevation);

            // Build and add outrigger shapes
            if (outriggerMeshData.Count > 0)
            {
                // A second GuyCablePlanBuilder draws outriggers from the mesh data the 3D view
                // model returns for this elevation. An empty list adds nothing, which leaves only
                // the cross-section and any cables.
                var outriggerBuilder = new GuyCablePlanBuilder(Units);
                var outriggerShapes = outriggerBuilder.BuildOutriggerProjection(outriggerMeshData, OutriggerColor);
                viewModel.AddShapes(outriggerShapes);
            }

            // Complete bounds calculation
            viewModel.RecalculateBounds();
        }

        /// <summary>
        /// Selecting an outrigger draws at its GuyElevation through the same combined view as a guy
        /// cable. When the two elevations match, selecting the cable or the outrigger gives the
        /// same drawing and title.
        /// </summary>
        private void BuildOutriggerCablePlanView(Outrigger? outrigger)
        {
            if (outrigger == null || Tower == null)
            {
                IsVisible = false;
                return;
            }

            ShowDualView = false;

            float elevation = outrigger.GuyElevation;
            PrimaryView.Title = $"Guy Elevation {elevation:F2}";
            PrimaryView.Elevation = elevation;
            BuildCombinedCableOutriggerView(PrimaryView, elevation);
        }

        /// <summary>
        /// The 3D view model first converts the offset to a polar Ladder. If conversion fails, only
        /// the tower cross-section at the offset's Elevation is shown. Otherwise the usual two-view
        /// ladder drawing is built, with offset geometry set on each canvas.
        /// </summary>
        private void BuildOffsetLadderPlanViews(LadderOffset? ladderOffset)
        {
            if (ladderOffset == null || Tower == null)
            {
                IsVisible = false;
                return;
            }

            var ladder = _tower3DViewModel.GetConvertedLadder(ladderOffset);
            if (ladder == null)
            {
                ShowDualView = false;
                PrimaryView.Title = "Plan View";
                PrimaryView.Elevation = ladderOffset.Elevation;
                AddTowerCrossSectionShapes(PrimaryView, ladderOffset.Elevation);
                PrimaryView.RecalculateBounds();
                return;
            }

            // Mesh data comes from the offset-specific lookup rather than FindLadderMeshData.
            var meshData = _tower3DViewModel.GetLadderMeshDataForOffset(ladderOffset);

            ShowDualView = true;

            PrimaryView.Title = "Bottom Elevation";
            PrimaryView.Elevation = ladder.ElevationBottom;
            // Offset geometry is computed separately for each end, because leg count and face
            // width are read at each elevation.
            SetOffsetGeometry(PrimaryView, ladder.ElevationBottom);
            BuildPlanViewAtElevation(PrimaryView, ladder.ElevationBottom, ladder, meshData, false);

            SecondaryView.Title = "Top Elevation";
            SecondaryView.Elevation = ladder.ElevationTop;
            SetOffsetGeometry(SecondaryView, ladder.ElevationTop);
            BuildPlanViewAtElevation(SecondaryView, ladder.ElevationTop, ladder, meshData, true);
        }

        /// <summary>
        /// Works like BuildOffsetLadderPlanViews for a TxLineOffset. Its fallback also sets offset
        /// geometry on PrimaryView before drawing the cross-section.
        /// </summary>
        private void BuildOffsetTxLinePlanViews(TxLineOffset? txLineOffset)
        {
            if (txLineOffset == null || Tower == null)
            {
                IsVisible = false;
                return;
            }

            var txLine = _tower3DViewModel.GetConvertedTxLine(txLineOffset);
            if (txLine == null)
            {
                ShowDualView = false;
                PrimaryView.Title = "Plan View";
                PrimaryView.Elevation = txLineOffset.Elevation;
                SetOffsetGeometry(PrimaryView, txLineOffset.Elevation);
                AddTowerCrossSectionShapes(PrimaryView, txLineOffset.Elevation);
                PrimaryView.RecalculateBounds();
                return;
            }

            var meshData = _tower3DViewModel.GetTxLineMeshDataForOffset(txLineOffset);

            ShowDualView = true;

            PrimaryView.Title = "Bottom Elevation";
            PrimaryView.Elevation = txLine.ElevationBottom;
            SetOffsetGeometry(PrimaryView, txLine.ElevationBottom);
            BuildPlanViewAtElevation(PrimaryView, txLine.ElevationBottom, txLine, meshData, false);

            SecondaryView.Title = "Top Elevation";
            SecondaryView.Elevation = txLine.ElevationTop;
            SetOffsetGeometry(SecondaryView, txLine.ElevationTop);
            BuildPlanViewAtElevation(SecondaryView, txLine.ElevationTop, txLine, meshData, true);
        }

        /// <summary>
        /// GetConvertedPolarObject returns the polar form, and the as-cast yields null when it is
        /// not a DiscreteApp. In that case only the cross-section and the offset geometry are
        /// drawn.
        /// </summary>
        private void BuildOffsetDiscretePlanView(DiscreteAppOffset? appOffset)
        {
            if (appOffset == null || Tower == null)
            {
                IsVisible = false;
                return;
            }

            ShowDualView = false;

            var convertedApp = _tower3DViewModel.GetConvertedPolarObject(appOffset) as DiscreteApp;
            if (convertedApp != null)
            {
                // Grouping uses the converted list from the 3D view model, so group members are
                // also drawn in their polar form.
                var groupedApps = GetGroupedConvertedDiscreteApps(convertedApp);
                PrimaryView.Title = "Plan View";
                PrimaryView.Elevation = appOffset.Elevation;
                SetOffsetGeometry(PrimaryView, appOffset.Elevation);
                BuildPlanViewForDiscreteApps(PrimaryView, appOffset.Elevation, groupedApps);
            }
            else
            {
                PrimaryView.Title = "Plan View";
                PrimaryView.Elevation = appOffset.Elevation;
                SetOffsetGeometry(PrimaryView, appOffset.Elevation);
                AddTowerCrossSectionShapes(PrimaryView, appOffset.Elevation);
                PrimaryView.RecalculateBounds();
            }
        }

        /// <summary>
        /// Follows the same pattern as BuildOffsetDiscretePlanView for an AntennaOffset. Mesh data
        /// is fetched only after a successful conversion.
        /// </summary>
        private void BuildOffsetAntennaPlanView(AntennaOffset? antennaOffset)
        {
            if (antennaOffset == null || Tower == null)
            {
                IsVisible = false;
                return;
            }

            ShowDualView = false;

            var convertedApp = _tower3DViewModel.GetConvertedPolarObject(antennaOffset) as Antenna;
            if (convertedApp != null)
            {
                var meshData = _tower3DViewModel.GetAntennaMeshDataForOffset(antennaOffset);

                PrimaryView.Title = "Plan View";
                PrimaryView.Elevation = antennaOffset.Elevation;
                SetOffsetGeometry(PrimaryView, antennaOffset.Elevation);
                BuildPlanViewForAntenna(PrimaryView, antennaOffset.Elevation, convertedApp, meshData);
            }
            else
            {
                PrimaryView.Title = "Plan View";
                PrimaryView.Elevation = antennaOffset.Elevation;
                SetOffsetGeometry(PrimaryView, antennaOffset.Elevation);
                AddTowerCrossSectionShapes(PrimaryView, antennaOffset.Elevation);
                PrimaryView.RecalculateBounds();
            }
        }

        /// <summary>
        /// Follows the same pattern for an AntennaMountOffset, with mount mesh data and colour.
        /// </summary>
        private void BuildOffsetMountPlanView(AntennaMountOffset? mountOffset)
        {
            if (mountOffset == null || Tower == null)
            {
                IsVisible = false;
                return;
            }

            ShowDualView = false;

            var convertedApp = _tower3DViewModel.GetConvertedPolarObject(mountOffset) as AntennaMount;
            if (convertedApp != null)
            {
                var meshData = _tower3DViewModel.GetMountMeshDataForOffset(mountOffset);

                PrimaryView.Title = "Plan View";
                PrimaryView.Elevation = mountOffset.Elevation;
                SetOffsetGeometry(PrimaryView, mountOffset.Elevation);
                BuildPlanViewForMount(PrimaryView, mountOffset.Elevation, convertedApp, meshData);
            }
            else
            {
                PrimaryView.Title = "Plan View";
                PrimaryView.Elevation = mountOffset.Elevation;
                SetOffsetGeometry(PrimaryView, mountOffset.Elevation);
                AddTowerCrossSectionShapes(PrimaryView, mountOffset.Elevation);
                PrimaryView.RecalculateBounds();
            }
        }

        /// <summary>
        /// Follows the same pattern for a MicrowaveAntennaOffset. As in BuildMicrowavePlanView, no
        /// mesh data is needed.
        /// </summary>
        private void BuildOffsetMicrowavePlanView(MicrowaveAntennaOffset? mwOffset)
        {
            if (mwOffset == null || Tower == null)
            {
                IsVisible = false;
                return;
            }

            ShowDualView = false;

            var convertedApp = _tower3DViewModel.GetConvertedPolarObject(mwOffset) as MicrowaveAntenna;
            if (convertedApp != null)
            {
                PrimaryView.Title = "Plan View";
                PrimaryView.Elevation = mwOffset.Elevation;
                SetOffsetGeometry(PrimaryView, mwOffset.Elevation);
                BuildPlanViewForMicrowave(PrimaryView, mwOffset.Elevation, convertedApp);
            }
            else
            {
                PrimaryView.Title = "Plan View";
                PrimaryView.Elevation = mwOffset.Elevation;
                SetOffsetGeometry(PrimaryView, mwOffset.Elevation);
                AddTowerCrossSectionShapes(PrimaryView, mwOffset.Elevation);
                PrimaryView.RecalculateBounds();
            }
        }

        /// <summary>
        /// Converted counterpart of GetGroupedDiscreteApps. GroupID 0, a null list or an empty list
        /// returns only the given item. Otherwise the result comes only from the converted list, so
        /// it holds the given item only if that list does, and comment lines are not filtered out.
        /// An empty result makes BuildPlanViewForDiscreteApps return without drawing anything.
        /// </summary>
        private List<DiscreteApp> GetGroupedConvertedDiscreteApps(DiscreteApp convertedApp)
        {
            var convertedApps = _tower3DViewModel.GetConvertedDiscreteApps();
            if (convertedApp.GroupID == 0 || convertedApps == null || convertedApps.Count == 0)
            {
                return new List<DiscreteApp> { convertedApp };
            }

            return convertedApps
                .Where(da => da.GroupID == convertedApp.GroupID)
                .OrderBy(da => da.Elevation)
                .ThenBy(da => da.LocationAzimuth)
                .ToList();
        }

        #endregion

        #region Shape Building Methods

        /// <summary>
        /// Shared worker for the Ladder and TxLine paths. The appurtenance is drawn only when
        /// meshData has the matching mesh type. A null or mismatched meshData skips the projection
        /// and leaves only the tower outline.
        /// </summary>
        private void BuildPlanViewAtElevation(PlanViewCanvasViewModel viewModel, double elevation,
            object appurtenance, object? meshData, bool isTopElevation)
        {
            if (Tower == null)
                return;

            // Add tower cross-section outline (full face width)
            AddTowerCrossSectionShapes(viewModel, elevation);

            // Add appurtenance projection
            switch (appurtenance)
            {
                case Ladder ladder when meshData is LadderMeshData ladderMeshData:
                    var ladderBuilder = new LadderPlanBuilder(Units);
                    var ladderShapes = ladderBuilder.Build(ladder, ladderMeshData, elevation, isTopElevation, LadderColor);
                    viewModel.AddShapes(ladderShapes);
                    break;

                case TxLine txLine when meshData is TxLineMeshData txLineMeshData:
                    var txLineBuilder = new TxLinePlanBuilder(Units);
                    var txLineShapes = txLineBuilder.Build(txLine, txLineMeshData, elevation, isTopElevation, TxLineColor);
                    viewModel.AddShapes(txLineShapes);
                    break;
            }

            // Bounds are recalculated last so they take in both the cross-section and the
            // appurtenance shapes.
            viewModel.RecalculateBounds();
        }

        /// <summary>
        /// Chooses the outline builder by tower type: monopoles use MonopolePlanBuilder and all
        /// other towers use TowerCrossSectionBuilder, and both receive TowerAzimuth. Bounds are not
        /// recalculated here, so callers call RecalculateBounds after adding their own shapes.
        /// </summary>
        private void AddTowerCrossSectionShapes(PlanViewCanvasViewModel viewModel, double elevation)
        {
            if (Tower == null)
                return;

            if (_tower3DViewModel.IsMonopole)
            {
                var monopoleBuilder = new MonopolePlanBuilder(Tower, _tower3DViewModel, Units, TowerAzimuth);
                var shapes = monopoleBuilder.BuildCrossSectionAtElevation(elevation);
                viewModel.AddShapes(shapes);
            }
            else
            {
                var towerBuilder = new TowerCrossSectionBuilder(Tower, _tower3DViewModel, Units, TowerAzimuth);
                var shapes = towerBuilder.BuildAtElevation(elevation);
                viewModel.AddShapes(shapes);
            }
        }

        private void BuildPlanViewForDiscreteApps(PlanViewCanvasViewModel viewModel, double elevation,
            List<DiscreteApp> discreteApps)
        {
            // An empty list returns before anything is added, and RecalculateBounds is skipped as
            // well.
            if (Tower == null || discreteApps.Count == 0)
                return;

            AddTowerCrossSectionShapes(viewModel, elevation);

            // The mesh of the first list item is used for the whole group. In a grouped list that
            // item is the lowest one, with the smallest azimuth breaking ties.
            // ProjectionPlanBuilder receives the full list together with that one mesh.
            var meshData = FindDiscreteAppMeshData(discreteApps[0]);
            if (meshData != null)
            {
                var builder = new ProjectionPlanBuilder(Units);
                var shapes = builder.BuildDiscrete(meshData, discreteApps, DiscreteAppColor);
                viewModel.AddShapes(shapes);
            }

            viewModel.RecalculateBounds();
        }

        private void BuildPlanViewForAntenna(PlanViewCanvasViewModel viewModel, double elevation,
            Antenna antenna, DiscreteAppMeshData? meshData)
        {
            if (Tower == null)
                return;

            AddTowerCrossSectionShapes(viewModel, elevation);

            // The cross-section above is always drawn, and antenna shapes are added only when mesh
            // data was found.
            if (meshData != null)
            {
                var builder = new ProjectionPlanBuilder(Units);
                var shapes = builder.BuildAntenna(meshData, antenna, AntennaColor);
                viewModel.AddShapes(shapes);
            }

            viewModel.RecalculateBounds();
        }

        private void BuildPlanViewForMount(PlanViewCanvasViewModel viewModel, double elevation,
            AntennaMount mount, DiscreteAppMeshData? meshData)
        {
            if (Tower == null)
                return;

            AddTowerCrossSectionShapes(viewModel, elevation);

            if (meshData != null)
            {
                var builder = new ProjectionPlanBuilder(Units);
                var shapes = builder.BuildMount(meshData, mount, AntennaMountColor);
                viewModel.AddShapes(shapes);
            }

            viewModel.RecalculateBounds();
        }

        private void BuildPlanViewForMicrowave(PlanViewCanvasViewModel viewModel, double elevation,
            MicrowaveAntenna microwave)
        {
            if (Tower == null)
                return;

            AddTowerCrossSectionShapes(viewModel, elevation);

            // MicrowavePlanBuilder takes no elevation or mesh, so the elevation here is used only
            // for the cross-section.
            var builder = new MicrowavePlanBuilder(Units);
            var shapes = builder.Build(microwave, MicrowaveAntennaColor);
            viewModel.AddShapes(shapes);

            viewModel.RecalculateBounds();
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// This and the next few Find methods are thin wrappers over the 3D view model's mesh
        /// lookups. Each may return null, which the callers treat as drawing the tower outline
        /// only.
        /// </summary>
        private LadderMeshData? FindLadderMeshData(Ladder ladder)
        {
            return _tower3DViewModel.GetLadderMeshData(ladder);
        }

        private TxLineMeshData? FindTxLineMeshData(TxLine txLine)
        {
            return _tower3DViewModel.GetTxLineMeshData(txLine);
        }

        private DiscreteAppMeshData? FindDiscreteAppMeshData(DiscreteApp discreteApp)
        {
            return _tower3DViewModel.GetDiscreteAppMeshData(discreteApp);
        }

        private DiscreteAppMeshData? FindAntennaMeshData(Antenna antenna)
        {
            return _tower3DViewModel.GetAntennaMeshData(antenna);
        }

        private DiscreteAppMeshData? FindMountMeshData(AntennaMount mount)
        {
            return _tower3DViewModel.GetMountMeshData(mount);
        }

        /// <summary>
        /// Grouping for unconverted apps. GroupID 0 means ungrouped, and a tower with no
        /// DiscreteApps list also yields just the given item. Otherwise the group is read from
        /// Tower.DiscreteApps, without entries whose IsCommentLine is "Y", and sorted by Elevation
        /// then LocationAzimuth.
        /// </summary>
        private List<DiscreteApp> GetGroupedDiscreteApps(DiscreteApp discreteApp)
        {
            if (discreteApp.GroupID == 0 || Tower?.DiscreteApps == null)
            {
                return new List<DiscreteApp> { discreteApp };
            }

            return Tower.DiscreteApps
                .Where(da => da.GroupID == discreteApp.GroupID && da.IsCommentLine != "Y")
                .OrderBy(da => da.Elevation)
                .ThenBy(da => da.LocationAzimuth)
                .ToList();
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Only properties whose names end in "Color" are re-raised, under the same name, matching
        /// the forwarding colour properties above. While the panel is visible, ViewsUpdated then
        /// fires so the drawn shapes can be refreshed. Other property changes on the 3D view model
        /// are not passed on here.
        /// </summary>
        private void OnTower3DViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // Refresh colors when they change
            if (e.PropertyName?.EndsWith("Color") == true)
            {
                OnPropertyChanged(e.PropertyName);
                if (IsVisible)
                {
                    ViewsUpdated?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            // CallerMemberName supplies the property name when this is called from a setter, so
            // IsVisible and ShowDualView raise their own names.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Sets the offset leg geometry on a view model for depth arrows and tower outline display.
        /// </summary>
        private void SetOffsetGeometry(PlanViewCanvasViewModel view, double elevation)
        {
            // A null tower leaves the view's offset geometry and lookup untouched.
            if (Tower == null) return;

            // Leg count and face width are read at this exact elevation, so the two ends of an
            // offset ladder or TxLine can get different geometry.
            int legCount = _tower3DViewModel.GetTowerNumberOfLegsPublic(elevation);
            double faceWidth = _tower3DViewModel.GetTowerFaceWidthPublic(elevation);

            // Fewer than three legs, or a face width of zero or less, gives no offset geometry.
            // The geometry and the lookup are cleared together.
            if (legCount < 3 || faceWidth <= 0)
            {
                view.OffsetGeometry = null;
                view.PolarToOffsetLookup = null;
                return;
            }

            // Geometry is built from the leg count, face width, TowerAzimuth and TowerType. The
            // lookup delegate below calls back into the 3D view model each time it runs, so it
            // resolves polar objects against that view model's current state.
            view.OffsetGeometry = OffsetPlanGeometry.Create(legCount, faceWidth, TowerAzimuth, Tower.TowerType);

            // Provide the lookup to resolve polar objects back to their offset source
            view.PolarToOffsetLookup = polarObj => _tower3DViewModel.GetOffsetSourceObject(polarObj);
        }

        #endregion
    }
}
