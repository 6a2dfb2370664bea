/*
 * Shows one or two plan-view canvases side by side, driven by a PlanViewPanelViewModel held in a
 * dependency property. A DataContext of that type is copied into ViewModel, and each change of
 * ViewModel moves the event subscriptions from the old instance to the new one. ShowDualView sets
 * the second grid column's width, and ViewsUpdated zooms the visible canvases to fit.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using LANNENIA.Rendering.PlanView.ViewModels;
using LANNENIA.Rendering.PlanView.Controls;

namespace LANNENIA.Rendering.PlanView.Controls
{
    /// <summary>
    /// Interaction logic for PlanViewPanel.xaml
    /// </summary>
    public partial class PlanViewPanel : UserControl
    {
        /// <summary>
        /// The change callback runs for every assignment, whether from binding, DataContext or
        /// code, so event wiring always follows the current view model.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register(
                nameof(ViewModel),
                typeof(PlanViewPanelViewModel),
                typeof(PlanViewPanel),
                new PropertyMetadata(null, OnViewModelChanged));

        /// <summary>
        /// The plan view panel view model.
        /// </summary>
        public PlanViewPanelViewModel ViewModel
        {
            get => (PlanViewPanelViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PlanViewPanel"/> class.
        /// </summary>
        public PlanViewPanel()
        {
            InitializeComponent();
            DataContextChanged += OnDataContextChanged;
        }

        private static void OnViewModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is PlanViewPanel panel)
            {
                panel.OnViewModelChanged(e.OldValue as PlanViewPanelViewModel, e.NewValue as PlanViewPanelViewModel);
            }
        }

        private void OnViewModelChanged(PlanViewPanelViewModel oldViewModel, PlanViewPanelViewModel newViewModel)
        {
            if (oldViewModel != null)
            {
                // Detaching here keeps a replaced view model's events from still reaching this
                // panel.
                oldViewModel.PropertyChanged -= OnViewModelPropertyChanged;
                oldViewModel.ViewsUpdated -= OnViewsUpdated;
            }

            if (newViewModel != null)
            {
                newViewModel.PropertyChanged += OnViewModelPropertyChanged;
                newViewModel.ViewsUpdated += OnViewsUpdated;
                // Applies the current ShowDualView at once, because the PropertyChanged handler
                // only sees later changes.
                UpdateLayout(newViewModel.ShowDualView);
            }
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Any other DataContext value leaves ViewModel, and its subscriptions, as they were.
            if (e.NewValue is PlanViewPanelViewModel vm)
            {
                ViewModel = vm;
            }
        }

        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(PlanViewPanelViewModel.ShowDualView))
            {
                // A null ViewModel falls back to single view.
                UpdateLayout(ViewModel?.ShowDualView ?? false);
            }
        }

        private void OnViewsUpdated(object sender, EventArgs e)
        {
            // Auto-zoom to fit after rebuild
            PrimaryCanvas.ZoomToFit();
            // The secondary canvas is zoomed only in dual view; otherwise its column has zero
            // width.
            if (ViewModel?.ShowDualView ?? false)
            {
                SecondaryCanvas.ZoomToFit();
            }
        }

        private void UpdateLayout(bool showDualView)
        {
            if (showDualView)
            {
                SecondColumnDef.Width = new GridLength(1, GridUnitType.Star);
            }
            else
            {
                // Zero width hides the second column while SecondaryCanvas stays in the visual
                // tree.
                SecondColumnDef.Width = new GridLength(0);
            }
        }

        /// <summary>
        /// Zooms both canvases to fit.
        /// </summary>
        public void ZoomToFit()
        {
            PrimaryCanvas.ZoomToFit();
            if (ViewModel?.ShowDualView ?? false)
            {
                SecondaryCanvas.ZoomToFit();
            }
        }
    }
}
