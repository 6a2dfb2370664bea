/*
 * Collects settings for stacking copies of a component, or its group, above or below it at a fixed
 * elevation gap. With a tower, the reference elevation is the lowest of the group's members;
 * without one, it is the component's own elevation. UpdatePreview lists up to eight target
 * elevations as the inputs change. BtnApply_Click validates the inputs, stores CopyCount, Gap and
 * DirectionUp, and sets DialogResult. The gap is read in the unit shown by the labels: feet for
 * Imperial, metres for anything else.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using LANNENIA.Core.Enums;
using LANNENIA.Core.Models;
using LANNENIA.Rendering.Services;

namespace LANNENIA.Rendering.Views
{
    public partial class DistributeVerticalDialog : Window
    {
        /// <summary>
        /// This holds the lowest elevation in the group, and every preview elevation is offset from
        /// it.
        /// </summary>
        private readonly float _refElevation;
        private readonly int _groupSize;
        /// <summary>
        /// Imperial gives "ft"; any other UnitSystem value gives "m".
        /// </summary>
        private readonly string _unitLabel;

        /// <summary>
        /// These defaults remain if Apply never succeeds.
        /// </summary>
        public int CopyCount { get; private set; } = 3;
        public float Gap { get; private set; } = 10f;
        public bool DirectionUp { get; private set; } = true;

        public DistributeVerticalDialog(object component, Tower tower, UnitSystem units)
        {
            InitializeComponent();

            _unitLabel = units == UnitSystem.Imperial ? "ft" : "m";

            string typeName = ComponentDistributionService.GetComponentTypeName(component);
            float refAz = ComponentDistributionService.GetAzimuth(component);

            if (tower != null)
            {
                // For groups, show the lowest elevation as the reference and group size
                var group = ComponentDistributionService.ResolveGroup(tower, component);
                _groupSize = group.Count;
                // Min throws on an empty sequence, so ResolveGroup must return at least one member
                // here.
                _refElevation = group.Min(m => ComponentDistributionService.GetElevation(m));

                string elevRange = ComponentDistributionService.GetGroupElevationRange(tower, component);
                TxtComponentInfo.Text = _groupSize > 1
                    ? $"Group: {typeName} ({_groupSize} items, Az. {refAz:F1}°)"
                    : $"Component: {typeName} at Az. {refAz:F1}°";
                TxtCurrentElevation.Text = _groupSize > 1
                    ? $"Group Elevation Range: {elevRange} {_unitLabel} (ref: {_refElevation:F2})"
                    : $"Elevation: {_refElevation:F2} {_unitLabel}";
            }
            else
            {
                _groupSize = 1;
                _refElevation = ComponentDistributionService.GetElevation(component);
                TxtComponentInfo.Text = $"Component: {typeName} at Az. {refAz:F1}°";
                TxtCurrentElevation.Text = $"Elevation: {_refElevation:F2} {_unitLabel}";
            }

            TxtGapLabel.Text = "Elevation Gap (" + _unitLabel + "):";

            TxtCopyCount.TextChanged += (s, e) => UpdatePreview();
            TxtGap.TextChanged += (s, e) => UpdatePreview();

            UpdatePreview();
        }

        private void UpdatePreview()
        {
            if (TxtPreview == null)
                return;

            if (!int.TryParse(TxtCopyCount.Text, out int count) || count < 1)
            {
                TxtPreview.Text = "Enter a valid number of copies (≥ 1)";
                return;
            }

            // The gap must be strictly positive, because direction comes separately from the radio
            // buttons.
            if (!float.TryParse(TxtGap.Text, out float gap) || gap <= 0)
            {
                TxtPreview.Text = "Enter a valid positive gap value";
                return;
            }

            if (count > 50)
            {
                TxtPreview.Text = "Maximum 50 copies allowed";
                return;
            }

            bool dirUp = RbUp.IsChecked ?? false;
            // The sign applies the direction: +1 stacks upward, -1 downward.
            float dir = dirUp ? 1f : -1f;

            var lines = new List<string>();
            // At most eight elevations are listed.
            for (int i = 1; i <= System.Math.Min(count, 8); i++)
            {
                // For example, with reference 20 and gap 10, going up gives 30, 40, 50 and going
                // down gives 10, 0, -10. There is no floor at zero.
                float newElev = _refElevation + i * gap * dir;
                lines.Add($"{newElev:F2}");
            }

            string dirStr = dirUp ? "↑" : "↓";
            string preview = $"{count} cop{(count == 1 ? "y" : "ies")} {dirStr} at elev. " + string.Join(", ", lines) + $" {_unitLabel}";

            // For example, 12 copies list eight elevations followed by "(+4 more)".
            if (count > 8)
                preview += $" ... (+{count - 8} more)";

            // The total is copies times group size; for example, 3 copies of a 2-item group
            // creates 6 items.
            if (_groupSize > 1)
                preview += $"\n→ {count * _groupSize} total items created ({_groupSize} per copy)";

            TxtPreview.Text = preview;
        }

        /// <summary>
        /// Both direction radio buttons route here, so a switch refreshes the preview immediately.
        /// </summary>
        private void Direction_Changed(object sender, RoutedEventArgs e)
        {
            UpdatePreview();
        }

        private void NumericOnly_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            // Only whole numbers can be typed here; pasted text bypasses this handler, so Apply
            // parses again.
            e.Handled = !int.TryParse(e.Text, out _);
        }

        private void DecimalOnly_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            var text = e.Text;
            foreach (char c in text)
            {
                // The sign and point may appear anywhere, and a malformed result such as "--" is
                // caught by float.TryParse.
                if (!char.IsDigit(c) && c != '.' && c != '-')
                {
                    e.Handled = true;
                    return;
                }
            }
        }

        private void BtnApply_Click(object sender, RoutedEventArgs e)
        {
            // Apply checks the count, then the 50-copy cap, then the gap. The first failure shows
            // a warning, focuses that box and keeps the dialog open.
            if (!int.TryParse(TxtCopyCount.Text, out int count) || count < 1)
            {
                System.Windows.MessageBox.Show("Please enter a valid number of copies (1 or more).", "Validation Error",
                    System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                TxtCopyCount.Focus();
                return;
            }

            if (count > 50)
            {
                System.Windows.MessageBox.Show("Maximum 50 copies allowed.", "Validation Error",
                    System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                TxtCopyCount.Focus();
                return;
            }

            if (!float.TryParse(TxtGap.Text, out float gap) || gap <= 0)
            {
                System.Windows.MessageBox.Show("Please enter a valid positive gap value.", "Validation Error",
                    System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                TxtGap.Focus();
                return;
            }

            CopyCount = count;
            Gap = gap;
            // A null or unchecked Up button means the copies go downward.
            DirectionUp = RbUp.IsChecked ?? false;

            // Setting this closes the dialog, and ShowDialog returns true.
            DialogResult = true;
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Cancel leaves every property at its default.
            DialogResult = false;
        }
    }
}
