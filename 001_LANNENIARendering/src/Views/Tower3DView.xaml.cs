/*
 * Hosts an interactive HelixToolkit 3D view of a tower beside a property grid and a plan view
 * panel, and keeps a Tower3DViewModel in step with the control's dependency properties. Tower,
 * Project, azimuth and units values come in through static property callbacks that copy them into
 * the view model, which builds the geometry. Mouse clicks are hit-tested against the viewport, and
 * the object tagged on the first hit model is routed to the view model's matching Select method.
 * Shift+right-click opens a menu whose actions change the tower through
 * ComponentDistributionService, rebuild the geometry and raise DataModifiedIn3D. Camera helpers
 * frame top, front and isometric views from sizes read from the tower's panels or pole sections.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Media3D;
using LANNENIA.Core.Models;
using LANNENIA.Core.Enums;
using LANNENIA.Rendering.Builders;
using LANNENIA.Rendering.ViewModels;
using HelixToolkit.Wpf;
using Microsoft.Win32;
using Syncfusion.Windows.PropertyGrid;
using LANNENIA.Rendering.PlanView.Controls;
using LANNENIA.Rendering.Services; 
using LANNENIA.Rendering.Builders.Monopole;
using LANNENIA.Rendering.Common;

using LANNENIA.Rendering.Builders.ShroudGeometry;
using System.Windows.Threading;

namespace LANNENIA.Rendering.Views
{
    /// <summary>
    /// 3D Tower Viewer control using HelixToolkit WPF.
    /// </summary>
    public partial class Tower3DView : UserControl
    {
        /// <summary>
        /// Registered with OnTowerChanged, so every new value is pushed into the view model. The
        /// null default raises no callback, so until a value is set the view model keeps whatever
        /// Tower it already has.
        /// </summary>
        public static readonly DependencyProperty TowerProperty =
            DependencyProperty.Register(nameof(Tower), typeof(Tower), typeof(Tower3DView),
                new PropertyMetadata(null, OnTowerChanged));

        /// <summary>
        /// Setting a project also copies its units and azimuth into the view model. Clearing the
        /// project passes null through and leaves those two values unchanged.
        /// </summary>
        public static readonly DependencyProperty ProjectProperty =
            DependencyProperty.Register(nameof(Project), typeof(Project), typeof(Tower3DView),
                new PropertyMetadata(null, OnProjectChanged));

        /// <summary>
        /// Typed float, so a value set from code must be a float, because WPF rejects a boxed
        /// double for this property. The 0 default never reaches the view model, since a default
        /// value raises no change callback.
        /// </summary>
        public static readonly DependencyProperty TowerAzimuthProperty =
            DependencyProperty.Register(nameof(TowerAzimuth), typeof(float), typeof(Tower3DView),
                new PropertyMetadata(0f, OnTowerAzimuthChanged));

        /// <summary>
        /// Forwarded to the view model on change. The control also reads this value itself when
        /// sizing monopole views and when adding unit suffixes in the property grid.
        /// </summary>
        public static readonly DependencyProperty UnitsProperty =
            DependencyProperty.Register(nameof(Units), typeof(UnitSystem), typeof(Tower3DView),
                new PropertyMetadata(UnitSystem.Imperial, OnUnitsChanged));

        /// <summary>
        /// Plain CLR wrapper. Bindings and styles go straight through the dependency property and
        /// skip it, so any logic has to live in the change callbacks.
        /// </summary>
        public Tower? Tower
        {
            get => (Tower?)GetValue(TowerProperty);
            set => SetValue(TowerProperty, value);
        }

        public Project? Project
        {
            get => (Project?)GetValue(ProjectProperty);
            set => SetValue(ProjectProperty, value);
        }

        public float TowerAzimuth
        {
            get => (float)GetValue(TowerAzimuthProperty);
            set => SetValue(TowerAzimuthProperty, value);
        }

        public UnitSystem Units
        {
            get => (UnitSystem)GetValue(UnitsProperty);
            set => SetValue(UnitsProperty, value);
        }

        /// <summary>
        /// Raised from the view model's selection event, with the member wrapped in
        /// MemberSelectedEventArgs. A null member means the selection was cleared.
        /// </summary>
        public event EventHandler<MemberSelectedEventArgs>? MemberSelected;
        /// <summary>
        /// Raised for every hover report, including null. Only a non-null member updates the info
        /// text.
        /// </summary>
        public event EventHandler<MemberSelectedEventArgs>? MemberHovered;

        /// <summary>
        /// Near and far planes for the orthographic cameras built by the top and front views. The
        /// negative near distance keeps parts of the tower that lie behind the camera position from
        /// being clipped.
        /// </summary>
        private const float PlaneNearDistance = -10000.0f;
        private const float PlaneFarDistance = 10000.0f;

        /// <summary>
        /// Created in the constructor and also assigned as DataContext. The static callbacks reach
        /// it through the view instance. Button handlers go through DataContext and do nothing if a
        /// parent replaces it.
        /// </summary>
        private Tower3DViewModel _viewModel;

        private const int HOVER_THROTTLE_MS = 50;

        private OptimizedHitTester _hitTester = new();
        private DateTime _lastHoverHitTest = DateTime.MinValue;
        private bool _octreeNeedsRebuild = true;

        /// <summary>
        /// Raised after edits made in this view reach the tower: property-grid apply, plan-view
        /// auto-apply, distribution, mirror, copy, duplicate, align and delete. Selection changes
        /// and plain refreshes do not raise it.
        /// </summary>
        public event EventHandler? DataModifiedIn3D;

        public Tower3DView()
        {
            // Must run first, so that the named elements used below exist. Any event it fires,
            // such as a combo box selection, runs before _viewModel is assigned.
            InitializeComponent();

            _viewModel = new Tower3DViewModel();
            // DataContext points at the control's own view model, so XAML bindings and the
            // DataContext checks in the handlers both see that instance.
            DataContext = _viewModel;

            // Every GeometryRebuilt event sets the flag again, whatever triggered the rebuild.
            _viewModel.GeometryRebuilt += (s, e) => { _octreeNeedsRebuild = true; };

            // Has to come after InitializeComponent, because it adds editors to the named
            // PropertyGridControl.
            SetupPropertyGridCustomEditors();

            // Both view model events are forwarded to the control's public events and also update
            // the member info text.
            _viewModel.MemberSelected += ViewModel_MemberSelected;
            _viewModel.MemberHovered += ViewModel_MemberHovered;

            // The camera follows UseOrthographic (Options drop-down), starting from its default.
            Viewport.Orthographic = _viewModel.UseOrthographic;
            // Subscribed after the direct assignment above. From here on, changes of
            // UseOrthographic go through ViewModel_PropertyChanged, which also reframes the model.
            _viewModel.PropertyChanged += ViewModel_PropertyChanged;

            // Wire up PlanViewPanel events
            SetupPlanViewEvents();

            // The front view is set on Loaded and not here, because its framing divides by the
            // viewport's ActualWidth and ActualHeight, which are only known after layout.
            Loaded += Tower3DView_Loaded;
        }

        private void SetupPlanViewEvents()
        {
            // Both plan canvases share the same handlers. A change from either one refreshes the
            // property grid, and an auto-apply request from either one runs the same apply path.
            if (PlanViewPanelControl != null)
            {
                // ObjectPropertiesChanged only refreshes the grid, and only when the grid shows a
                // wrapper of that exact instance. The comparison is by reference, because both
                // sides are typed object.
                PlanViewPanelControl.PrimaryCanvas.ObjectPropertiesChanged +=
                    OnPlanViewObjectChanged;
                PlanViewPanelControl.SecondaryCanvas.ObjectPropertiesChanged +=
                    OnPlanViewObjectChanged;

                // Wire up auto-apply events
                PlanViewPanelControl.PrimaryCanvas.AutoApplyRequested +=
                    OnAutoApplyRequested;
                PlanViewPanelControl.SecondaryCanvas.AutoApplyRequested +=
                    OnAutoApplyRequested;
            }
        }

        /// <summary>
        /// Setup custom editors for material properties
        /// </summary>
        private void SetupPropertyGridCustomEditors()
        {
            // Original materials (not companion)
            string[] materialEditableFields = {
        "MaterialLegsID", "MaterialDiagonalID", "MaterialHorizontalID",
        "MaterialRailID", "MaterialRungID", "MaterialSafetyRailID",
        "DiscreteAppMaterialID", "FlangeMaterialType", "GussetMaterialType",
        "PoleMaterialID", "OutrigLowerMaterialID", "OutrigUpperMaterialID"
    };

            // Each listed name gets its own CustomEditor holding a fresh editor instance. The
            // editor is attached by property name, so each entry has to match a property name
            // exposed by the grid items.
            foreach (var fieldName in materialEditableFields)
            {
                var editor = new CustomEditor
                {
                    Editor = new MaterialCompositeEditorDataGrid() // this class reads [PropertyID] + [MaterialTypeId]
                };
                editor.Properties.Add(fieldName);
                PropertyGridControl.CustomEditorCollection.Add(editor);
            }
        }


        /// <summary>
        /// Handle auto-apply request from plan view with visual feedback
        /// </summary>
        private void OnAutoApplyRequested(object? sender, PlanViewCanvas.AutoApplyEventArgs e)
        {
            // Returns silently when DataContext is not the view model type. Inside the busy
            // action, the grid's pending edits are applied first, and then the changed object is
            // selected again so the plan view redraws from the updated model.
            if (!(DataContext is Tower3DViewModel viewModel)) return;

            try
            {
                // Show busy indicator during auto-apply
                BusyIndicator.Run("Applying changes...", () =>
                {
                    // Trigger property grid apply logic
                    viewModel.ApplyPropertyChanges();

                    // Refresh plan view to show updated positions/sizes
                    RefreshPlanViewForObject(e.ChangedObject, viewModel);
                });

                // Update status
                TxtStatus.Text = "Plan view changes auto-applied";

                // Notify parent window that 3D view data has been modified
                DataModifiedIn3D?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                // A failure is shown as a warning. Because the throw skips the lines after Run,
                // DataModifiedIn3D is not raised in this case.
                MessageBox.Show($"Error auto-applying plan view changes: {ex.Message}",
                    "Auto-Apply Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                TxtStatus.Text = "Error auto-applying changes";
            }
        }

        /// <summary>
        /// Selecting the object again is how the plan view gets refreshed. Only the six listed
        /// types are handled. Any other object, such as a panel or guy cable, falls through and
        /// leaves the plan view as it is.
        /// </summary>
        private void RefreshPlanViewForObject(object changedObject, Tower3DViewModel viewModel)
        {
            switch (changedObject)
            {
                case DiscreteApp da:
                    viewModel.SelectDiscreteApp(da);
                    break;
                case Ladder ladder:
                    viewModel.SelectLadder(ladder);
                    break;
                case TxLine txLine:
                    viewModel.SelectTxLine(txLine);
                    break;
                case Antenna antenna:
                    viewModel.SelectAntenna(antenna);
                    break;
                case AntennaMount mount:
                    viewModel.SelectMount(mount);
                    break;
                case MicrowaveAntenna microwave:
                    viewModel.SelectMicrowaveAntenna(microwave);
                    break;
            }
        }

        /// <summary>
        /// Handle object property changes from the plan view
        /// </summary>
        private void OnPlanViewObjectChanged(object? sender, PlanViewCanvas.ObjectPropertiesChangedEventArgs e)
        {
            // Update the property grid if needed to reflect changes
            RefreshPropertyGridForObject(e.ChangedObject);
        }

        /// <summary>
        /// Refresh property grid if it's showing the changed object
        /// </summary>
        private void RefreshPropertyGridForObject(object changedObject)
        {
            // Check if PropertyGrid is showing a property object that references this object
            if (PropertyGridControl.SelectedObject is Rendering.ViewModels.PropertyGridItemBase propObj &&
                propObj.GetOriginalObject() == changedObject)
            {
                // Refresh the property grid
                PropertyGridControl.RefreshPropertygrid();
            }
        }

        private void BtnPrevious_Click(object sender, RoutedEventArgs e)
        {
            // Navigation is delegated to the view model. Nothing happens when DataContext is not
            // that type.
            if (DataContext is Tower3DViewModel viewModel)
            {
                viewModel.NavigateToPrevious();
            }
        }

        private void BtnNext_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext is Tower3DViewModel viewModel)
            {
                viewModel.NavigateToNext();
            }
        }

        private void BtnApply_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext is Tower3DViewModel viewModel)
            {
                try
                {
                    // Applies the grid's edits, then selects the wrapped object again so the plan
                    // view shows the new values. On an exception the status shows the error text
                    // and no modification event is raised.
                    viewModel.ApplyPropertyChanges();

                    // Refresh plan view to show updated positions
                    object? currentObject = GetCurrentPropertyGridObject();
                    if (currentObject != null)
                    {
                        RefreshPlanViewForObject(currentObject, viewModel);
                    }

                    TxtStatus.Text = "Changes applied successfully";

                    // Notify parent window that 3D view data has been modified
                    DataModifiedIn3D?.Invoke(this, EventArgs.Empty);
                }
                catch (Exception ex)
                {
                    MessageBox.Show($"Error applying changes: {ex.Message}",
                        "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    TxtStatus.Text = "Error applying changes";
                }
            }
        }

        private object? GetCurrentPropertyGridObject()
        {
            // Unwraps the grid's selected item to the model object it edits. Returns null when
            // nothing is selected or the selection is not a PropertyGridItemBase.
            if (PropertyGridControl.SelectedObject is Rendering.ViewModels.PropertyGridItemBase propObj)
            {
                return propObj.GetOriginalObject();
            }
            return null;
        }

        private void BtnClearSelection_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext is Tower3DViewModel viewModel)
            {
                // Clears the view model selection only; the member info text is left as it was.
                viewModel.ClearSelection();
                TxtStatus.Text = "Selection cleared";
            }
        }

        private void Tower3DView_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs once the control has a real size, so the front-view framing can use the
            // viewport's measured size.
            SetFrontView();
        }

        private static void OnTowerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Static because WPF property callbacks are static; the view instance is recovered
            // from d.
            if (d is Tower3DView view)
            {
                Tower? oldTower = e.OldValue as Tower;
                Tower? newTower = e.NewValue as Tower;

                // Only clear plan view if tower actually changed (sync new project)
                // NOT when tower was already set and HasDataChanges triggers a refresh
                if (oldTower != null && newTower != null && oldTower != newTower)
                {
                    // Selection and the plan panel are reset only when one tower replaces another.
                    // Going from null to a tower, or from a tower to null, keeps them.
                    view._viewModel.ClearSelection();
                    if (view._viewModel.PlanViewPanel != null)
                    {
                        view._viewModel.PlanViewPanel.IsVisible = false;
                    }
                }

                // The new value, including null, always reaches the view model. The status line is
                // then recomputed from the resulting mesh data.
                view._viewModel.Tower = newTower;
                view.UpdateStatus();
            }
        }

        private static void OnProjectChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is Tower3DView view)
            {
                var project = e.NewValue as Project;
                // Sync the view model's Project property
                view._viewModel.Project = project;

                // Units and azimuth come from the project here. If the Units or TowerAzimuth
                // properties are also set, whichever callback runs last decides the view model's
                // value.
                if (project is not null)
                {
                    view._viewModel.Units = project.Units;
                    view._viewModel.TowerAzimuth = project.TowerAzimuth;
                }
            }
        }

        private static void OnTowerAzimuthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is Tower3DView view)
            {
                // The unboxing cast relies on the float type registered for this property.
                view._viewModel.TowerAzimuth = (float)e.NewValue;
            }
        }

        private static void OnUnitsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is Tower3DView view)
            {
                // Same pattern as the azimuth callback, with the UnitSystem enum.
                view._viewModel.Units = (UnitSystem)e.NewValue;
            }
        }

        private void ViewModel_MemberSelected(object? sender, MemberData? member)
        {
            MemberSelected?.Invoke(this, new MemberSelectedEventArgs(member));
            // A null member clears the info text through UpdateMemberInfo.
            UpdateMemberInfo(member);
        }

        private void ViewModel_MemberHovered(object? sender, MemberData? member)
        {
            MemberHovered?.Invoke(this, new MemberSelectedEventArgs(member));
            // Moving off every member leaves the last member's info showing, because null never
            // reaches UpdateMemberInfo.
            if (member is not null)
            {
                UpdateMemberInfo(member);
            }
        }

        /// <summary>
        /// Switching the camera type keeps the viewing direction and frames the model again, since
        /// the new camera takes over the old one's position but not its framing.
        /// </summary>
        private void ViewModel_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Comparing with the viewport's current value avoids a reframe when the flag is set to
            // the value already in use, including the value assigned in the constructor.
            if (e.PropertyName == nameof(Tower3DViewModel.UseOrthographic) && Viewport.Orthographic != _viewModel.UseOrthographic)
            {
                Viewport.Orthographic = _viewModel.UseOrthographic;
                // ZoomExtents takes an animation time in milliseconds. Here the camera animates
                // over 500 ms until the whole model fits.
                Viewport.ZoomExtents(500);
            }
        }

        private void BtnZoomFit_Click(object sender, RoutedEventArgs e)
        {
            // Same 500 ms fit-to-model animation as after a camera type change.
            Viewport.ZoomExtents(500);
        }

        private void BtnViewTop_Click(object sender, RoutedEventArgs e)
        {
            SetTopView();
        }

        private void BtnViewFront_Click(object sender, RoutedEventArgs e)
        {
            SetFrontView();
        }

        private void BtnViewIso_Click(object sender, RoutedEventArgs e)
        {
            SetIsometricView();
        }

        private void BtnRefresh_Click(object sender, RoutedEventArgs e)
        {
            // Rebuilds the whole model from the view model's current tower inside the busy
            // indicator, then recounts panels and members for the status line.
            BusyIndicator.Run("Selecting...", () => { _viewModel.RebuildGeometry(); });
            UpdateStatus();
        }

        private void BtnSave3DPdf_Click(object sender, RoutedEventArgs e)
        {
            // Export is refused before any dialog opens when the view model reports there is
            // nothing to export.
            if (!_viewModel.CanExport3DPdf)
            {
                MessageBox.Show("No 3D model available for export.\n" +
                    "Please load and sync a project first.",
                    "3D PDF Export", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // Build default filename from project name
            var defaultName = !string.IsNullOrWhiteSpace(_viewModel.Project?.Name)
                ? _viewModel.Project.Name
                : "TowerModel_3D";

            // The project name, when not blank, becomes the suggested file name. Otherwise a fixed
            // default is used.
            var dialog = new SaveFileDialog
            {
                Filter = "PDF Files (*.pdf)|*.pdf",
                Title = "Save Interactive 3D PDF",
                FileName = defaultName
            };

            // ShowDialog returns a nullable bool, so comparing with true treats both cancel and
            // null as no.
            if (dialog.ShowDialog() == true)
            {
                try
                {
                    // The status line and the success message follow only if the export returns
                    // without throwing.
                    BusyIndicator.Run("Exporting 3D PDF...", () =>
                    {
                        _viewModel.Export3DPdf(dialog.FileName);
                    });

                    TxtStatus.Text = $"3D PDF exported: {Path.GetFileName(dialog.FileName)}";

                    MessageBox.Show($"Interactive 3D PDF exported successfully to:\n{dialog.FileName}\n\n" +
                        "Open with Adobe Acrobat Reader to view the 3D model.",
                        "3D PDF Export", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                catch (FileNotFoundException ex) when (ex.Message.Contains("IDTFConverter"))
                {
                    // Only a missing-file error whose message names the converter tool gets this
                    // warning, and its text is shown as is. Any other failure, including other
                    // missing files, falls to the general handler below.
                    MessageBox.Show(ex.Message, "IDTFConverter Not Found",
                        MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                catch (Exception ex)
                {
                    MessageBox.Show($"3D PDF export failed: {ex.Message}",
                        "3D PDF Export Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        private void BtnSaveDxf_Click(object sender, RoutedEventArgs e)
        {
            // Same guard as the 3D PDF export, but it checks the DXF export flag.
            if (!_viewModel.CanExportDxf)
            {
                MessageBox.Show("No tower geometry available for export.\n" +
                    "Please load and sync a project first.",
                    "DXF Export", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // Build default filename from project name
            var defaultName = !string.IsNullOrWhiteSpace(_viewModel.Project?.Name)
                ? _viewModel.Project.Name
                : "TowerExport";

            // DefaultExt makes the dialog append .dxf when the user types a name without an
            // extension.
            var dialog = new SaveFileDialog
            {
                Filter = "DXF Files (*.dxf)|*.dxf",
                Title = "Save DXF File",
                DefaultExt = ".dxf",
                FileName = defaultName
            };

            if (dialog.ShowDialog() == true)
            {
                try
                {
                    // The status and success message are shown only when the export returns
                    // normally; any exception goes to the error box.
                    BusyIndicator.Run("Exporting DXF...", () =>
                    {
                        _viewModel.ExportDxf(dialog.FileName);
                    });
                    TxtStatus.Text = $"DXF exported: {Path.GetFileName(dialog.FileName)}";

                    MessageBox.Show($"DXF exported successfully to:\n{dialog.FileName}",
                        "DXF Export", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                catch (Exception ex)
                {
                    MessageBox.Show($"DXF export failed: {ex.Message}",
                        "DXF Export Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        private void BtnInfo_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The help PDF is an embedded resource addressed by a pack URI. A null result from
                // the lookup gets its own message, and an exception ends in the catch below.
                var resourceUri = new Uri("pack://application:,,,/LANNENIA.Rendering;component/Resources/3d_viewer_help.pdf", UriKind.Absolute);
                var resourceStream = Application.GetResourceStream(resourceUri);

                if (resourceStream == null)
                {
                    MessageBox.Show("Help file not found.",
                        "Help", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // The resource is copied to a fixed name in the temp folder and overwritten on
                // each click, because the shell can only open a file on disk. UseShellExecute
                // hands it to the default viewer. If that viewer still holds the previous copy
                // open, the write can throw and the catch reports it.
                var tempPath = Path.Combine(Path.GetTempPath(), "3d_viewer_help.pdf");
                using (var fileStream = new FileStream(tempPath, FileMode.Create, FileAccess.Write))
                {
                    resourceStream.Stream.CopyTo(fileStream);
                }

                // Open the PDF with the default PDF viewer
                Process.Start(new ProcessStartInfo
                {
                    FileName = tempPath,
                    UseShellExecute = true
                });
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Unable to open help file: {ex.Message}",
                    "Help Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void CmbRenderMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // _viewModel can still be null here, because a selection change raised during
            // InitializeComponent runs before the constructor assigns it.
            if (_viewModel == null) return;

            if (CmbRenderMode.SelectedIndex >= 0)
            {
                // The cast maps the item's position straight onto RenderMode, so the combo's items
                // must stay in the same order as the enum's values. An index of -1 (no selection)
                // is skipped.
                _viewModel.RenderMode = (RenderMode)CmbRenderMode.SelectedIndex;
            }
        }

        private void Viewport_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Marks every wheel event over the viewport as handled, so it stops bubbling to
            // ancestor elements.
            e.Handled = true;
        }

        private void Viewport_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Left clicks only. The tag on the first hit decides the action. A MemberData with a
            // source object is routed to the matching Select method, and a MemberData without one
            // selects the member itself. Other tags are checked for pole sections and shrouds, and
            // empty space clears the selection.
            if (!(DataContext is Tower3DViewModel viewModel)) return;

            if (e.ChangedButton != MouseButton.Left) return;

            // The position is taken relative to the viewport, because the hit tests below work in
            // its coordinates.
            Point mousePos = e.GetPosition(Viewport);

            // Try to hit test
            var member = GetHitMember(mousePos);
            if (member is not null)
            {
                if (member.SourceObject is not null)
                {
                    object sourceObject = member.SourceObject;

                    // Handle DiscreteApp specially
                    if (sourceObject is DiscreteApp discreteApp)
                    {
                        // Typed selections run inside the busy indicator. The info text is written
                        // after Run returns.
                        BusyIndicator.Run("Selecting...", () => { viewModel.SelectDiscreteApp(discreteApp); });
                        TxtMemberInfo.Text = $"Discrete App - Group: {discreteApp.GroupID}";
                    }
                    else if (sourceObject is Ladder ladder)
                    {
                        BusyIndicator.Run("Selecting...", () => { viewModel.SelectLadder(ladder); });
                        // A ladder from 10 to 40.5 shows "Ladder - 10.00 to 40.50".
                        TxtMemberInfo.Text = $"Ladder - {ladder.ElevationBottom:F2} to {ladder.ElevationTop:F2}";
                    }
                    else if (sourceObject is TxLine txLine)
                    {
                        BusyIndicator.Run("Selecting...", () => { viewModel.SelectTxLine(txLine); });
                        TxtMemberInfo.Text = $"TxLine - {txLine.ElevationBottom:F2} to {txLine.ElevationTop:F2}";
                    }
                    else if (sourceObject is Antenna antenna)
                    {
                        BusyIndicator.Run("Selecting...", () => { viewModel.SelectAntenna(antenna); });
                        TxtMemberInfo.Text = $"Antenna Group ID - {antenna.GroupID}";
                    }
                    else if (sourceObject is AntennaMount mount)
                    {
                        BusyIndicator.Run("Selecting...", () => { viewModel.SelectMount(mount); });
                        TxtMemberInfo.Text = $"Mount Group ID - {mount.MountID}";
                    }
                    else if (sourceObject is MicrowaveAntenna microwave)
                    {
                        BusyIndicator.Run("Selecting...", () => { viewModel.SelectMicrowaveAntenna(microwave); });
                        TxtMemberInfo.Text = $"Antenna - {microwave.Type}";
                    }
                    else if (sourceObject is PanelGeometry panel)
                    {
                        // v1.68: Find mast material for this panel's elevation range
                        var mastMaterial = FindMastMaterialForPanel(panel, member);
                        // Without a matching mast material, the click falls back to plain member
                        // selection, and the info text names the member type instead of an
                        // elevation range.
                        if (mastMaterial != null)
                        {
                            BusyIndicator.Run("Selecting...", () => { viewModel.SelectPanel(panel, mastMaterial); });
                            TxtMemberInfo.Text = $"Panel {panel.Type} - Elevation: {panel.ElevationBottom:F2} to {panel.ElevationTop:F2}";
                        }
                        else
                        {
                            BusyIndicator.Run("Selecting...", () => { viewModel.SelectMember(member); });
                            TxtMemberInfo.Text = $"{member.MemberType} - Panel {panel.Type}";
                        }
                    }
                    else if (sourceObject is GuyCable guyCable)
                    {
                        BusyIndicator.Run("Selecting...", () => { viewModel.SelectGuyCable(guyCable); });
                        // Elevation is shown with two decimals and azimuth with one.
                        TxtMemberInfo.Text = $"Guy Cable - Elev: {guyCable.Elevation:F2}, Az: {guyCable.GuyAzimuth:F1} ";
                    }
                    else if (sourceObject is Outrigger outrigger)
                    {
                        BusyIndicator.Run("Selecting...", () => { viewModel.SelectOutrigger(outrigger); });
                        TxtMemberInfo.Text = $"Outrigger - Guy Elev: {outrigger.GuyElevation:F2}";
                    }
                    else
                    {
                        // An unrecognised source object is selected as a plain member, without the
                        // busy indicator.
                        viewModel.SelectMember(member);
                        TxtMemberInfo.Text = $"{member.MemberType}";
                    }
                }
                else
                {
                    // A member with no source object shows its own length, with two decimals.
                    viewModel.SelectMember(member);
                    TxtMemberInfo.Text = $"{member.MemberType} - Length: {member.Length:F2}";
                }
            }
            else
            {
                // Check for monopole section tag
                var tag = GetHitTag(mousePos);
                // Reached only when the first hit carries no MemberData tag. GetHitTag repeats the
                // hit test at the same point and inspects the raw tag.
                if (tag is PoleSectionMeshData sectionData)
                {
                    BusyIndicator.Run("Selecting...", () => { viewModel.SelectMonopoleSection(sectionData); });
                    // A pole section without a name shows "?" in its place.
                    TxtMemberInfo.Text = $"Pole Section - {sectionData.PoleSection?.SectionName ?? "?"} ({sectionData.ActualBottomElevation:F2} to {sectionData.ActualTopElevation:F2})";
                }
                // Check for shroud tag
                else if (tag is ShroudMeshData shroudData && shroudData.Shroud != null)
                {
                    // A shroud tag whose Shroud is null is treated like empty space and clears the
                    // selection.
                    BusyIndicator.Run("Selecting...", () => { viewModel.SelectShroud(shroudData.Shroud); });
                    TxtMemberInfo.Text = $"Shroud - {shroudData.Shroud.ElevationBottom:F2} to {shroudData.Shroud.ElevationTop:F2}";
                }
                else
                {
                    viewModel.ClearSelection();
                    TxtMemberInfo.Text = "";
                }
            }
        }

        /// <summary>
        /// Find the correct mast material for a panel.
        /// First tries the SourceSubObject (set during tower building), then falls back to elevation matching.
        /// </summary>
        private MastMaterial? FindMastMaterialForPanel(PanelGeometry panel, MemberData member)
        {
            // v1.68: First, check if SourceSubObject already has the correct material
            // This is set during tower building and should be the most reliable
            if (member.SourceSubObject is MastMaterial mm)
            {
                // A material attached while the tower was built takes priority over any elevation
                // match.
                return mm;
            }

            // Fallback: Find by elevation range from ViewModel's Tower
            if (DataContext is Tower3DViewModel vm && vm.Tower?.MastMaterials != null)
            {
                // Picks the first mast material whose range holds the panel's whole range, ends
                // included. For a panel from 20 to 40, a material from 0 to 50 matches. Materials
                // from 0 to 30 and 30 to 60 each cover only part of it, so the result is null.
                return vm.Tower.MastMaterials.FirstOrDefault(m =>
                    panel.ElevationBottom >= m.ElevationBottom &&
                    panel.ElevationTop <= m.ElevationTop);
            }

            // Also null when DataContext is not the view model, or when the tower has no mast
            // materials list.
            return null;
        }

        private void Viewport_MouseMove(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Get the MemberData attached to the first model hit at the given position
        /// </summary>
        private MemberData? GetHitMember(Point mousePos)
        {
            // Only the first entry of HelixToolkit's hit list is examined. If its tag is not
            // MemberData, the result is null even when a model further along carries one. Tags are
            // read through FrameworkContentElement.TagProperty, so the geometry builders must
            // store them with that same property.
            var hits = Viewport3DHelper.FindHits(Viewport.Viewport, mousePos);
            if (hits != null && hits.Count > 0)
            {
                if (hits[0].Model is GeometryModel3D model)
                {
                    return model.GetValue(FrameworkContentElement.TagProperty) as MemberData;
                }
            }
            return null;
        }

        /// <summary>
        /// Extract the Tag from a hit result
        /// </summary>
        private object? GetHitTag(Point mousePos)
        {
            // Same first-hit rule, but the tag is returned whatever its type, so the caller can
            // test for section or shroud mesh data.
            var hits = Viewport3DHelper.FindHits(Viewport.Viewport, mousePos);
            if (hits != null && hits.Count > 0)
            {
                if (hits[0].Model is GeometryModel3D model)
                {
                    return model.GetValue(FrameworkContentElement.TagProperty);
                }
            }
            return null;
        }

        /// <summary>
        /// Handle shift+right-click on a tower component to show the distribution context menu.
        /// </summary>
        private void Viewport_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Only handle shift+right-click
            if (!Keyboard.Modifiers.HasFlag(ModifierKeys.Shift)) return;
            // Runs in the tunnelling preview phase, so it sees the click before the viewport's own
            // right-button handling. HasFlag also passes when Ctrl or Alt are held together with
            // Shift.
            if (!(DataContext is Tower3DViewModel viewModel)) return;
            if (viewModel.Tower == null) return;

            Point mousePos = e.GetPosition(Viewport);

            // Hit test the clicked component
            object? sourceObject = ResolveClickedSourceObject(mousePos);
            // A click that resolves to no object, or to a component the service does not accept,
            // leaves the event unhandled, so right-click behaves as usual.
            if (sourceObject == null || !ComponentDistributionService.IsDistributableComponent(sourceObject)) return;

            // Suppress default context menu
            e.Handled = true;

            ShowDistributionContextMenu(sourceObject, viewModel, mousePos);
        }

        /// <summary>
        /// Resolve the actual data model object (DiscreteApp, GuyCable, etc.) from a 3D hit test.
        /// </summary>
        private object? ResolveClickedSourceObject(Point mousePos)
        {
            // Try MemberData first (most components)
            var member = GetHitMember(mousePos);
            // The member's source object goes through TowerObject before it is returned.
            if (member?.SourceObject != null) return TowerObject(member.SourceObject);

            // Try tag-based hits
            if (GetHitTag(mousePos) is MemberData throttledMember && throttledMember.SourceObject != null)
                return TowerObject(throttledMember.SourceObject);

            // TowerObject is a local function declared after the return, which C# allows. On a
            // monopole, or with any location format other than 1, the clicked object is returned
            // unchanged.
            return null;

            // In offset location mode a lattice tower is drawn from polar copies that are not in
            // the tower; the actions must work on the offset row a copy was made from (null when
            // there is none, so no menu opens for an unmapped copy).
            object? TowerObject(object source) =>
                _viewModel.Tower?.AppurtenanceLocationFormat == 1 && !_viewModel.IsMonopole
                    ? _viewModel.GetOffsetSourceObject(source)
                    : source;
        }

        /// <summary>
        /// Show the distribution context menu for the given component.
        /// </summary>
        private void ShowDistributionContextMenu(object sourceObject, Tower3DViewModel viewModel, Point mousePos)
        {
            // Tower is non-null here because the caller has already returned when it was null.
            // Group state and size are read once, when the menu opens, and reused in the header
            // and delete captions.
            var tower = viewModel.Tower!;

            var typeName = ComponentDistributionService.GetComponentTypeName(sourceObject);
            bool isGrouped = ComponentDistributionService.IsGrouped(tower, sourceObject);
            int groupSize = ComponentDistributionService.GetGroupSize(tower, sourceObject);

            var contextMenu = new ContextMenu();

            // Header
            var groupInfo = isGrouped ? $" (Group: {groupSize} items)" : "";
            // The disabled bold header only labels the menu. A group of three shows " (Group: 3
            // items)" after the type name.
            var headerItem = new MenuItem
            {
                Header = $"{typeName}{groupInfo}",
                IsEnabled = false,
                FontWeight = FontWeights.Bold
            };
            contextMenu.Items.Add(headerItem);
            contextMenu.Items.Add(new Separator());

            // Distribute Around Tower (Azimuth)
            var azimuthItem = new MenuItem { Header = "Distribute Around Tower (Azimuth)..." };
            // Each item's lambda captures sourceObject and viewModel, so a click acts on the
            // component that was resolved when the menu opened.
            azimuthItem.Click += (s, e) => ExecuteDistributeAzimuth(sourceObject, viewModel);
            contextMenu.Items.Add(azimuthItem);

            // Distribute Vertically
            var verticalItem = new MenuItem { Header = "Distribute Vertically..." };
            verticalItem.Click += (s, e) => ExecuteDistributeVertical(sourceObject, viewModel);
            contextMenu.Items.Add(verticalItem);

            contextMenu.Items.Add(new Separator());

            // Mirror to Opposite Side
            var mirrorItem = new MenuItem { Header = "Mirror (Opposite Side)" };
            mirrorItem.Click += (s, e) => ExecuteMirror(sourceObject, viewModel);
            contextMenu.Items.Add(mirrorItem);

            // Copy to All Faces (only if tower has 3+ legs)
            float clickedElevation = ComponentDistributionService.GetElevation(sourceObject);
            // The leg count is taken at the clicked component's elevation. The face-copy item and
            // both align items appear only when it is at least three, and 4 legs gives "Copy to
            // All Faces (4 faces)".
            int numLegs = viewModel.GetTowerNumberOfLegsPublic(clickedElevation);
            if (numLegs >= 3)
            {
                var copyAllItem = new MenuItem { Header = $"Copy to All Faces ({numLegs} faces)" };
                copyAllItem.Click += (s, e) => ExecuteCopyToAllFaces(sourceObject, viewModel, numLegs);
                contextMenu.Items.Add(copyAllItem);
            }

            // Duplicate
            var dupItem = new MenuItem { Header = "Duplicate" };
            dupItem.Click += (s, e) => ExecuteDuplicate(sourceObject, viewModel);
            contextMenu.Items.Add(dupItem);

            contextMenu.Items.Add(new Separator());

            // Align Options (only if tower has 3+ legs)
            if (numLegs >= 3)
            {
                var alignFaceItem = new MenuItem { Header = "Align to Nearest Face" };
                alignFaceItem.Click += (s, e) => ExecuteAlignToFace(sourceObject, viewModel, numLegs);
                contextMenu.Items.Add(alignFaceItem);

                var alignLegItem = new MenuItem { Header = "Align to Nearest Leg" };
                alignLegItem.Click += (s, e) => ExecuteAlignToLeg(sourceObject, viewModel, numLegs);
                contextMenu.Items.Add(alignLegItem);
            }

            contextMenu.Items.Add(new Separator());

            // Delete
            var deleteItem = new MenuItem
            {
                Header = isGrouped ? $"Delete Group ({groupSize} items)" : "Delete Component"
            };
            deleteItem.Click += (s, e) => ExecuteDelete(sourceObject, viewModel);
            contextMenu.Items.Add(deleteItem);

            // The menu is opened from code, with the viewport as placement target and the default
            // placement at the mouse. It is built anew on every Shift+right-click.
            contextMenu.PlacementTarget = Viewport;
            contextMenu.IsOpen = true;
        }

        private void ExecuteDistributeAzimuth(object source, Tower3DViewModel viewModel)
        {
            // Owned by the control's window so it stays in front of it. Cancelling returns before
            // anything changes.
            var dialog = new DistributeAzimuthDialog(source, viewModel.Tower!)
            {
                Owner = Window.GetWindow(this)
            };

            if (dialog.ShowDialog() != true) return;

            try
            {
                // Written inside the busy action and read after it, so the status text relies on
                // Run having finished the action when it returns.
                int addedCount = 0;
                BusyIndicator.Run("Distributing around tower...", () =>
                {
                    // The service builds the copies from the dialog's count, azimuth step, offset,
                    // orientation and rotation settings. AddToTower inserts them and reports how
                    // many it added, and the geometry is rebuilt before the count is shown.
                    var newObjects = ComponentDistributionService.DistributeAzimuth(
                        viewModel.Tower!,
                        source,
                        copyCount: dialog.CopyCount,
                        azimuthIncrement: dialog.AzimuthIncrement,
                        keepOffset: dialog.KeepOffset,
                        autoRotateOrientation: dialog.AutoRotateOrientation,
                        orientationIncrement: dialog.OrientationIncrement);

                    addedCount = ComponentDistributionService.AddToTower(viewModel.Tower!, newObjects);
                    viewModel.RebuildGeometry();
                });

                TxtStatus.Text = $"Created {addedCount} component(s) via azimuth distribution";
                DataModifiedIn3D?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error distributing components: {ex.Message}",
                    "Distribution Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void ExecuteDistributeVertical(object source, Tower3DViewModel viewModel)
        {
            // The dialog receives the view model's units together with the tower. Copies are
            // placed up or down from the source by the chosen gap.
            var dialog = new DistributeVerticalDialog(source, viewModel.Tower!, viewModel.Units)
            {
                Owner = Window.GetWindow(this)
            };

            if (dialog.ShowDialog() != true) return;

            try
            {
                int addedCount = 0;
                BusyIndicator.Run("Distributing vertically...", () =>
                {
                    var newObjects = ComponentDistributionService.DistributeVertical(
                        viewModel.Tower!,
                        source,
                        copyCount: dialog.CopyCount,
                        gap: dialog.Gap,
                        directionUp: dialog.DirectionUp);

                    addedCount = ComponentDistributionService.AddToTower(viewModel.Tower!, newObjects);
                    viewModel.RebuildGeometry();
                });

                TxtStatus.Text = $"Created {addedCount} component(s) via vertical distribution";
                DataModifiedIn3D?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error distributing components: {ex.Message}",
                    "Distribution Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void ExecuteMirror(object source, Tower3DViewModel viewModel)
        {
            try
            {
                int addedCount = 0;
                BusyIndicator.Run("Mirroring component...", () =>
                {
                    // No dialog is shown. The service produces the opposite-side copy straight
                    // away, and the status reports how many objects were added.
                    var newObjects = ComponentDistributionService.Mirror(viewModel.Tower!, source);
                    addedCount = ComponentDistributionService.AddToTower(viewModel.Tower!, newObjects);
                    viewModel.RebuildGeometry();
                });

                TxtStatus.Text = $"Mirrored: {addedCount} component(s) created at opposite azimuth";
                DataModifiedIn3D?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error mirroring component: {ex.Message}",
                    "Mirror Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// numFaces is the leg count captured when the menu opened, not a value read again here.
        /// </summary>
        private void ExecuteCopyToAllFaces(object source, Tower3DViewModel viewModel, int numFaces)
        {
            // Dispatch as a separate work item so WPF can fully close the context menu
            // before the MessageBox steals keyboard focus (prevents RoutedCommand crash)
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                // The tower is read when this deferred action runs, not when the item was clicked.
                // The box is owned by the control's window.
                var result = MessageBox.Show(
                    Window.GetWindow(this),
                    $"This will create copies on all {numFaces} tower faces.\nProceed?",
                    "Copy to All Faces",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Question);

                if (result != MessageBoxResult.Yes) return;

                try
                {
                    int addedCount = 0;
                    BusyIndicator.Run("Copying to all faces...", () =>
                    {
                        var newObjects = ComponentDistributionService.CopyToAllFaces(
                            viewModel.Tower!, source, numFaces);
                        addedCount = ComponentDistributionService.AddToTower(viewModel.Tower!, newObjects);
                        viewModel.RebuildGeometry();
                    });

                    TxtStatus.Text = $"Copied to all faces: {addedCount} component(s) created";
                    DataModifiedIn3D?.Invoke(this, EventArgs.Empty);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(Window.GetWindow(this),
                        $"Error copying to faces: {ex.Message}",
                        "Copy to Faces Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }));
        }

        private void ExecuteDuplicate(object source, Tower3DViewModel viewModel)
        {
            try
            {
                int addedCount = 0;
                BusyIndicator.Run("Duplicating...", () =>
                {
                    // Like the other creating actions, the copy is added to the tower and counted
                    // before the rebuild.
                    var newObjects = ComponentDistributionService.Duplicate(viewModel.Tower!, source);
                    addedCount = ComponentDistributionService.AddToTower(viewModel.Tower!, newObjects);
                    viewModel.RebuildGeometry();
                });

                TxtStatus.Text = $"Duplicated: {addedCount} component(s) created";
                DataModifiedIn3D?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error duplicating component: {ex.Message}",
                    "Duplicate Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void ExecuteAlignToFace(object source, Tower3DViewModel viewModel, int numFaces)
        {
            try
            {
                BusyIndicator.Run("Aligning to face...", () =>
                {
                    // Moves the existing component in place, so no count is reported. The tower
                    // azimuth is passed so the service can take the tower's rotation into account.
                    ComponentDistributionService.AlignToNearestFace(
                        viewModel.Tower!, source, numFaces, viewModel.TowerAzimuth);
                    viewModel.RebuildGeometry();
                });

                TxtStatus.Text = "Aligned to nearest face";
                DataModifiedIn3D?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error aligning component: {ex.Message}",
                    "Align Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void ExecuteAlignToLeg(object source, Tower3DViewModel viewModel, int numLegs)
        {
            try
            {
                BusyIndicator.Run("Aligning to leg...", () =>
                {
                    // Same as aligning to a face, but uses the leg count and the nearest-leg
                    // service call.
                    ComponentDistributionService.AlignToNearestLeg(
                        viewModel.Tower!, source, numLegs, viewModel.TowerAzimuth);
                    viewModel.RebuildGeometry();
                });

                TxtStatus.Text = "Aligned to nearest leg";
                DataModifiedIn3D?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error aligning component: {ex.Message}",
                    "Align Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void ExecuteDelete(object source, Tower3DViewModel viewModel)
        {
            // Dispatch as a separate work item so WPF can fully close the context menu
            // before the MessageBox steals keyboard focus (prevents RoutedCommand crash)
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                // Group state is read again when the deferred action runs, so the prompt matches
                // the tower at that moment. A group of four asks "Delete the entire group of 4 …
                // items?".
                bool isGrouped = ComponentDistributionService.IsGrouped(viewModel.Tower!, source);
                int groupSize = ComponentDistributionService.GetGroupSize(viewModel.Tower!, source);
                string typeName = ComponentDistributionService.GetComponentTypeName(source);

                string message = isGrouped
                    ? $"Delete the entire group of {groupSize} {typeName} items?"
                    : $"Delete this {typeName}?";

                var result = MessageBox.Show(
                    Window.GetWindow(this),
                    message,
                    "Confirm Delete",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Warning);

                if (result != MessageBoxResult.Yes) return;

                try
                {
                    int removedCount = 0;
                    BusyIndicator.Run("Deleting...", () =>
                    {
                        // The service returns how many components it removed, which the status
                        // line then shows.
                        removedCount = ComponentDistributionService.DeleteComponent(
                            viewModel.Tower!, source);
                        viewModel.RebuildGeometry();
                    });

                    // Selection and member info are cleared after the rebuild, so neither keeps
                    // showing the removed component.
                    viewModel.ClearSelection();
                    TxtStatus.Text = $"Deleted {removedCount} component(s)";
                    TxtMemberInfo.Text = "";
                    DataModifiedIn3D?.Invoke(this, EventArgs.Empty);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(Window.GetWindow(this),
                        $"Error deleting component: {ex.Message}",
                        "Delete Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }));
        }

        #region Three Standard Plane Views

        /// <summary>
        /// Gets the tower bounding height from the built mesh data
        /// </summary>
        private double GetTowerHeight()
        {
            // Returns 200 when neither lattice nor monopole mesh data exists. A lattice tower
            // takes the highest panel top and needs at least one panel, since Max throws on an
            // empty sequence. A monopole takes the assembly with the highest base and adds the
            // length of its section, so a base of 100 with a section 40 long gives 140.
            double height = 0;
            if (_viewModel.TowerMeshData == null && _viewModel.GetMonopoleMeshData() == null)
                return 200.0;

            if (_viewModel.TowerMeshData != null)
            {
                // Find max height from panels
                height = _viewModel.Tower.PanelGeometries.Max(p => p.ElevationTop);
            }
            else if (_viewModel.GetMonopoleMeshData() != null)
            {
                // Find max height from monopole sections
                var mast = _viewModel.Tower.PoleAssemblies.MaxBy(p => p.ElevationBase);
                float maxElev = mast?.ElevationBase ?? 0;
                var sectionName = mast?.SectionName ?? "";
                // With no section name the height stays 0. With a name that matches no section,
                // the height is the base elevation alone.
                if (sectionName != "")
                {
                    // Section names are matched after trimming both sides and ignoring case, so "
                    // P1 " and "p1" match.
                    var section = _viewModel.Tower.PoleSections.FirstOrDefault(p =>
                        p.SectionName.Trim().Equals(sectionName.Trim(), StringComparison.OrdinalIgnoreCase));
                    float sectionHeight = section?.Length ?? 0;
                    height = maxElev + sectionHeight;
                }
            }
            return height;
        }

        /// <summary>
        /// Gets the tower bounding width from the built mesh data
        /// v1.68.07: Fixed to handle mixed-size monopoles correctly
        /// </summary>
        private double GetTowerWidth()
        {
            // Returns 20 without mesh data. Lattice towers use the widest bottom face width as
            // stored. Monopoles use the bottom diameter of the section on the lowest assembly,
            // converted to model units with the control's Units value.
            double width = 0;
            if (_viewModel.TowerMeshData == null && _viewModel.GetMonopoleMeshData() == null)
                return 20.0;

            if (_viewModel.TowerMeshData != null)
            {
                // Find max width from panels (lattice towers - correct)
                width = _viewModel.Tower.PanelGeometries.Max(p => p.FaceWidthBottom);
            }
            else if (_viewModel.GetMonopoleMeshData() != null)
            {
                // v1.68.07: Find the SMALLEST pole (lowest elevation) for camera width
                // This ensures the camera widens to show larger poles going up
                // Using MaxBy would get the largest pole and not adjust for mixed sizes
                var minPole = _viewModel.Tower.PoleAssemblies.MinBy(p => p.ElevationBase);
                var sectionName = minPole?.SectionName ?? "";
                if (sectionName != "")
                {
                    var section = _viewModel.Tower.PoleSections.FirstOrDefault(p =>
                        p.SectionName.Trim().Equals(sectionName.Trim(), StringComparison.OrdinalIgnoreCase));
                    // DiameterBottom is the smallest possible diameter for this pole
                    // Using this gives us enough coverage for the worst case
                    var poleDiameter = section?.DiameterBottom ?? 0;
                    width = UnitConverter.ToModelUnits(poleDiameter, Units);
                }
            }
            return width;
        }

        /// <summary>
        /// Gets the tower center point
        /// </summary>
        private Point3D GetTowerCenter()
        {
            // The default centre is (0, 0, 50) when there is no mesh data or no members. X and Y
            // are always 0, so every view assumes the tower stands on the Z axis.
            if (_viewModel.TowerMeshData == null && _viewModel.GetMonopoleMeshData() == null)
                return new Point3D(0, 0, 50);

            // For tower or monopole, calculate center from min/max bounds
            if (_viewModel.TowerMeshData != null)
            {
                var members = _viewModel.TowerMeshData.AllMembers.ToList();
                if (!members.Any()) return new Point3D(0, 0, 50);

                // Both ends of every member count, so members spanning Z 0 to 120 give a centre at
                // Z 60.
                double minZ = members.Min(m => Math.Min(m.StartPoint.Z, m.EndPoint.Z));
                double maxZ = members.Max(m => Math.Max(m.StartPoint.Z, m.EndPoint.Z));

                return new Point3D(0, 0, (minZ + maxZ) / 2);
            }
            else
            {
                // A monopole's centre is half of the height computed above, which rests on the
                // base and section lookup there.
                double height = GetTowerHeight();
                return new Point3D(0, 0, height / 2);
            }
        }

        /// <summary>
        /// In orthographic mode a fresh camera replaces the current one. In perspective mode the
        /// existing camera is moved, and a camera of any other type is left untouched while only
        /// the target changes.
        /// </summary>
        private void SetTopView()
        {
            // Camera looks down at the XY plane (from +Z above)
            // Tower height is along Z, so we need to frame Width x Depth

            Point3D center = GetTowerCenter();
            double towerWidth = GetTowerWidth();
            double towerDepth = towerWidth;  // Square towers are symmetric
            double height = GetTowerHeight();

            if (Viewport.Orthographic)
            {
                // For orthographic: Width is the larger of tower width or depth
                // Add padding and account for aspect ratio
                double aspectRatio = Viewport.ActualWidth / Viewport.ActualHeight;
                // An orthographic Width spans the horizontal axis, and the visible height is Width
                // divided by the aspect ratio, so the depth requirement is scaled by that ratio.
                // Width 20 at aspect 1.5 needs 22 for X and 33 for Y. 33 wins and leaves 22
                // visible vertically.
                double requiredWidthForX = towerWidth * 1.1;  // 10% padding
                double requiredWidthForY = towerDepth * 1.1 * aspectRatio;
                double orthoWidth = Math.Max(requiredWidthForX, requiredWidthForY);

                // The camera is placed 100 above the centre. The negative near plane still draws
                // the parts of a taller tower that rise above the camera.
                var camera = new OrthographicCamera
                {
                    // For plan view: position above along Z looking down
                    Position = new Point3D(center.X, center.Y, center.Z + 100),
                    LookDirection = new Vector3D(0, 0, -1),  // Looking down -Z
                    UpDirection = new Vector3D(0, 1, 0),     // Y is up in the view
                    Width = orthoWidth,
                    NearPlaneDistance = PlaneNearDistance,
                    FarPlaneDistance = PlaneFarDistance
                };
                Viewport.Camera = camera;
            }
            else
            {
                var camera = Viewport.Camera as PerspectiveCamera;
                if (camera is not null)
                {
                    double distance = CalculateOptimalDistanceTopView(towerWidth, towerDepth, camera.FieldOfView);
                    // Sits the fitting distance above the tower top, which is half the height
                    // above the centre.
                    double zPos = center.Z + (height / 2) + distance;

                    camera.Position = new Point3D(center.X, center.Y, zPos);
                    camera.LookDirection = new Vector3D(0, 0, -1);  // Looking down -Z
                    camera.UpDirection = new Vector3D(0, 1, 0);     // Y is up
                }
            }

            if (Viewport.CameraController is not null)
            {
                // The controller target becomes the centre that later mouse rotation and zoom work
                // around.
                Viewport.CameraController.CameraTarget = center;
            }
        }

        /// <summary>
        /// Calculate the optimal distance for top view camera using FOV
        /// </summary>
        private double CalculateOptimalDistanceTopView(double towerWidth, double towerDepth, double fieldOfViewDegrees)
        {
            // Half of each padded size divided by the tangent of half the field of view gives the
            // distance. At 45 degrees, aspect 1.5 and a square tower 20 wide, depth needs 11 /
            // 0.414 = 26.6 and width needs 11 / (0.414 × 1.5) = 17.7, so 26.6 is returned.
            double aspectRatio = Viewport.ActualWidth / Viewport.ActualHeight;
            double fovRadiansVertical = fieldOfViewDegrees * Math.PI / 180;

            // For top view, vertical FOV covers depth (Y), horizontal FOV covers width (X)

            // Distance to fit depth (Y-axis) vertically
            double depthRequiredHalfHeight = (towerDepth * 1.1) / 2.0;
            double distanceForDepth = depthRequiredHalfHeight / Math.Tan(fovRadiansVertical / 2);

            // Horizontal FOV
            double fovRadiansHorizontal = 2 * Math.Atan(Math.Tan(fovRadiansVertical / 2) * aspectRatio);

            // Distance to fit width (X-axis) horizontally
            double widthRequiredHalfWidth = (towerWidth * 1.1) / 2.0;
            double distanceForWidth = widthRequiredHalfWidth / Math.Tan(fovRadiansHorizontal / 2);

            // Use the larger distance to ensure both dimensions fit
            return Math.Max(distanceForDepth, distanceForWidth);
        }

        /// <summary>
        /// Looks along +Y from in front of the centre with Z up, so the tower's height runs up the
        /// screen.
        /// </summary>
        private void SetFrontView()
        {
            Point3D center = GetTowerCenter();
            double height = GetTowerHeight();
            double width = GetTowerWidth();

            if (Viewport.Orthographic)
            {
                double aspectRatio = Viewport.ActualWidth / Viewport.ActualHeight;
                // The visible height is Width divided by the aspect ratio, so height is scaled by
                // that ratio before padding. Height 150 and width 20 at aspect 1.6 give max(20,
                // 240) × 1.1 = 264, which shows 165 vertically, that is 150 plus 10%.
                double requiredWidth = Math.Max(width, height * aspectRatio) * 1.1;

                var camera = new OrthographicCamera
                {
                    Position = new Point3D(center.X, center.Y - 100, center.Z),
                    LookDirection = new Vector3D(0, 1, 0),
                    UpDirection = new Vector3D(0, 0, 1),
                    Width = requiredWidth,
                    NearPlaneDistance = PlaneNearDistance,
                    FarPlaneDistance = PlaneFarDistance
                };
                Viewport.Camera = camera;
            }
            else
            {
                var camera = Viewport.Camera as PerspectiveCamera;
                if (camera is not null)
                {
                    // The camera is moved back along -Y by the distance that fits both height and
                    // width.
                    double distance = CalculateOptimalDistance(height, width, camera.FieldOfView);
                    camera.Position = new Point3D(center.X, center.Y - distance, center.Z);
                    camera.LookDirection = new Vector3D(0, 1, 0);
                    camera.UpDirection = new Vector3D(0, 0, 1);
                }
            }

            if (Viewport.CameraController is not null)
            {
                Viewport.CameraController.CameraTarget = center;
            }
        }

        /// <summary>
        /// Calculate the optimal distance for camera to fit both tower height and width in view
        /// </summary>
        private double CalculateOptimalDistance(double towerHeight, double towerWidth, double fieldOfViewDegrees)
        {
            // Uses the same tangent method as the top view, with height on the vertical axis. At
            // 45 degrees and aspect 1.6, height 150 needs 82.5 / 0.414 = 199.2 and width 20 needs
            // 11 / 0.663 = 16.6, so the camera stands 199.2 away.
            double aspectRatio = Viewport.ActualWidth / Viewport.ActualHeight;
            double fovRadiansVertical = fieldOfViewDegrees * Math.PI / 180;

            // Distance to fit height vertically
            double heightRequiredHalfHeight = (towerHeight * 1.1) / 2.0;
            double distanceForHeight = heightRequiredHalfHeight / Math.Tan(fovRadiansVertical / 2);

            // Calculate horizontal FOV from vertical FOV and aspect ratio
            double fovRadiansHorizontal = 2 * Math.Atan(Math.Tan(fovRadiansVertical / 2) * aspectRatio);

            // Distance to fit width horizontally
            double widthRequiredHalfWidth = (towerWidth * 1.1) / 2.0;
            double distanceForWidth = widthRequiredHalfWidth / Math.Tan(fovRadiansHorizontal / 2);

            // Return whichever distance requires the camera to be further back (safer, more conservative view)
            // This ensures both height and width fit in view
            return Math.Max(distanceForHeight, distanceForWidth);
        }

        /// <summary>
        /// Places a perspective camera at X 150, Y -150 and 100 above the centre, aimed at the
        /// centre. ZoomExtents then changes the distance to fit the model and keeps that direction.
        /// Only a perspective camera is moved; the target and the zoom apply in either mode.
        /// </summary>
        private void SetIsometricView()
        {
            Point3D center = GetTowerCenter();

            // Isometric: azimuth 45deg, elevation 30deg
            double distance = 150;
            double x = distance;
            double y = -distance;
            double z = center.Z + 100;

            var camera = Viewport.Camera as PerspectiveCamera;
            if (camera is not null)
            {
                camera.Position = new Point3D(x, y, z);
                // The look vector runs from the new position to the centre, so its length equals
                // the camera-to-centre distance.
                camera.LookDirection = center - camera.Position;
                camera.UpDirection = new Vector3D(0, 0, 1);
            }

            if (Viewport.CameraController is not null)
            {
                Viewport.CameraController.CameraTarget = center;
            }

            Viewport.ZoomExtents(500);
        }

        #endregion


        public void Refresh()
        {
            // Public entry for hosts. It rebuilds from the view model's current tower and then
            // refreshes the status line.
            _viewModel.RebuildGeometry();
            UpdateStatus();
        }

        public void ResetView()
        {
            // Clears selection, hides the plan panel and empties the view model's tower before
            // rebuilding and reframing. Only the view model's Tower is cleared. The control's
            // Tower property keeps its value, so setting that same tower again raises no change
            // callback.
            _viewModel.ClearSelection();
            if (_viewModel.PlanViewPanel != null)
            {
                _viewModel.PlanViewPanel.IsVisible = false;
            }
            _viewModel.Tower = null;
            _viewModel.RebuildGeometry();
            SetFrontView();
            TxtStatus.Text = "No tower loaded";
            TxtMemberInfo.Text = "";
            _octreeNeedsRebuild = true;
        }

        public void SelectMember(MemberData member)
        {
            // Sets the view model's selected member directly, bypassing hit testing and the typed
            // Select methods.
            _viewModel.SelectedMember = member;
        }

        public TowerMeshData? GetMeshData()
        {
            return _viewModel.TowerMeshData;
        }

        /// <summary>
        /// Exposes the control's own view model, so a host can call it directly.
        /// </summary>
        public Tower3DViewModel ViewModel => _viewModel;

        private void UpdateStatus()
        {
            _octreeNeedsRebuild = true;
            // Counts come from the built mesh data, not the tower model. AllMembers is enumerated
            // to count it, while Panels exposes a Count.
            var meshData = _viewModel.TowerMeshData;
            if (meshData is null)
            {
                TxtStatus.Text = "No tower loaded";
                return;
            }

            int memberCount = meshData.AllMembers.Count();
            int panelCount = meshData.Panels.Count;

            TxtStatus.Text = $"Panels: {panelCount}, Members: {memberCount}";
        }

        private void UpdateMemberInfo(MemberData? member)
        {
            if (member is null)
            {
                TxtMemberInfo.Text = "";
                return;
            }

            // Shows the material's type code, falls back to the MaterialType enum name when the
            // code is null, and shows "No material" when there is no material.
            string materialInfo = member.Material is null ? "No material" : member.Material.MaterialTypeCode ?? member.Material.MaterialType.ToString();
            TxtMemberInfo.Text = $"{member.MemberType} | Length: {member.Length:F2} | {materialInfo}";
        }

        private void Viewport_MouseMove_1(object sender, MouseEventArgs e)
        {

        }

        private void PropertyGridControl_AutoGeneratingPropertyGridItem(object sender, AutoGeneratingPropertyGridItemEventArgs e)
        {
            // Only process if the selected object is one of our property items
            if (!(PropertyGridControl.SelectedObject is PropertyGridItemBase))
                return;

            // Check if the property description contains unit indicators
            if (!string.IsNullOrEmpty(e.Description))
            {
                string? unitSuffix = null;

                // Only grid items derived from PropertyGridItemBase get suffixes, and the first
                // marker found in the description decides. "ft/m" gives ft or m, "in/mm" gives in
                // or mm, and "degrees" gives deg. in any unit system. In metric, an item named
                // Elevation with "ft/m" in its description shows as "Elevation (m)". Units is read
                // when items are generated, so the names change only when the grid generates them
                // again.
                if (e.Description.Contains("ft/m"))
                    unitSuffix = Units == UnitSystem.Imperial ? "ft" : "m";
                else if (e.Description.Contains("in/mm"))
                    unitSuffix = Units == UnitSystem.Imperial ? "in" : "mm";
                else if (e.Description.Contains("degrees"))
                    unitSuffix = "deg.";

                // Append unit to DisplayName if we found one
                if (unitSuffix != null)
                {
                    e.DisplayName = $"{e.DisplayName} ({unitSuffix})";
                }
            }
        }

        private void PlanViewPanelControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // When PlanViewPanel visibility changes, adjust grid row sizes
            if ((bool)e.NewValue)
            {
                // Plan view becoming visible - activate splitter and plan row
                RowSplitter.Height = GridLength.Auto;
                // A visible plan view takes a quarter of the height and the 3D view three
                // quarters, with the plan row at least 100 units high and the splitter row sized
                // to its content.
                Row3D.Height = new GridLength(3, GridUnitType.Star);
                RowPlan.Height = new GridLength(1, GridUnitType.Star);
                RowPlan.MinHeight = 100;
            }
            else
            {
                // Plan view hiding - collapse plan row and splitter
                RowPlan.Height = new GridLength(0);
                // Hiding gives the plan and splitter rows zero height, and the 3D row takes all
                // the remaining space.
                RowPlan.MinHeight = 0;
                RowSplitter.Height = new GridLength(0);
                Row3D.Height = new GridLength(1, GridUnitType.Star);
            }
        }
    }
}
