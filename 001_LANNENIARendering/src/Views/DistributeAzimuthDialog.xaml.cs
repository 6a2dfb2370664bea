/*
 * Collects settings for copying a component, or the group it belongs to, around a tower at a fixed
 * azimuth step. The constructor reads the base azimuth, orientation and group size through
 * ComponentDistributionService, then wires the text boxes to UpdatePreview. UpdatePreview lists up
 * to six resulting azimuth and orientation pairs as the user types. BtnApply_Click validates the
 * same inputs again, copies them into the public properties and sets DialogResult to true. The
 * properties keep their defaults unless Apply succeeds, so callers should read them only after a
 * true result.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using LANNENIA.Core.Models;
using LANNENIA.Rendering.Services;

namespace LANNENIA.Rendering.Views
{
    public partial class DistributeAzimuthDialog : Window
    {
        /// <summary>
        /// These are captured once at construction, and every preview line is computed from them.
        /// </summary>
        private readonly float _baseAzimuth;
        private readonly float _baseOrientation;
        private readonly int _groupSize;

        /// <summary>
        /// Apply sets all five properties together, and only after every check passes.
        /// </summary>
        public int CopyCount { get; private set; } = 2;
        public float AzimuthIncrement { get; private set; } = 120f;
        public bool AutoRotateOrientation { get; private set; } = true;
        public float OrientationIncrement { get; private set; }
        public bool KeepOffset { get; private set; } = true;

        public DistributeAzimuthDialog(object component, Tower tower)
        {
            InitializeComponent();

            string typeName = ComponentDistributionService.GetComponentTypeName(component);
            _baseAzimuth = ComponentDistributionService.GetAzimuth(component);
            _baseOrientation = ComponentDistributionService.GetOrientationHorizontal(component);

            // Without a tower, the component is treated as a group of one.
            _groupSize = tower != null
                ? ComponentDistributionService.GetGroupSize(tower, component)
                : 1;

            // Without a tower, the label shows the component's own elevation to two decimals
            // instead of a group range.
            string elevationInfo = tower != null
                ? ComponentDistributionService.GetGroupElevationRange(tower, component)
                : $"{ComponentDistributionService.GetElevation(component):F2}";

            TxtComponentInfo.Text = _groupSize > 1
                ? $"Group: {typeName} ({_groupSize} items, Elev. {elevationInfo})"
                : $"Component: {typeName} at Elev. {elevationInfo}";

            TxtCurrentAzimuth.Text = $"Current Azimuth: {_baseAzimuth:F1}°";
            TxtCurrentOrientation.Text = $"Current Orientation: {_baseOrientation:F1}°";

            // Each keystroke in these boxes rebuilds the preview.
            TxtCopyCount.TextChanged += (s, e) => UpdatePreview();
            TxtAzimuthIncrement.TextChanged += (s, e) => UpdatePreview();
            TxtOrientationIncrement.TextChanged += (s, e) => UpdatePreview();

            UpdatePreview();
        }

        private void UpdatePreview()
        {
            // The method returns early when the preview element is not assigned yet, which can
            // happen if an event fires while the markup is still loading.
            if (TxtPreview == null)
                return;

            // The checks run in order (count, azimuth, then the 50-copy cap), and only the first
            // failure is shown.
            if (!int.TryParse(TxtCopyCount.Text, out int count) || count < 1)
            {
                TxtPreview.Text = "Enter a valid number of copies (≥ 1)";
                return;
            }

            if (!float.TryParse(TxtAzimuthIncrement.Text, out float azInc))
            {
                TxtPreview.Text = "Enter a valid azimuth increment";
                return;
            }

            if (count > 50)
            {
                TxtPreview.Text = "Maximum 50 copies allowed";
                return;
            }

            // A null IsChecked counts as unchecked.
            bool autoRotate = ChkAutoRotateOrientation.IsChecked ?? false;
            float orientInc = 0f;
            // With auto-rotate off, an unparseable orientation increment previews as 0 rather than
            // as an error. Apply rejects it.
            if (!autoRotate && !float.TryParse(TxtOrientationIncrement.Text, out orientInc))
            {
                orientInc = 0f;
            }

            var previewLines = new List<string>();
            // At most six copies are listed. For example, with base azimuth 30 and step 120, copy
            // 2 gets 30 + 2 × 120 = 270 before NormalizeAzimuth.
            for (int i = 1; i <= System.Math.Min(count, 6); i++)
            {
                float newAz = ComponentDistributionService.NormalizeAzimuth(_baseAzimuth + i * azInc);
                float newOrient;
                if (autoRotate)
                {
                    // Auto-rotate adds the azimuth step to the orientation as well, so the gap
                    // between orientation and azimuth stays as on the base before normalization,
                    // and the orientation box is ignored.
                    newOrient = ComponentDistributionService.NormalizeAzimuth(_baseOrientation + i * azInc);
                }
                else
                {
                    newOrient = ComponentDistributionService.NormalizeAzimuth(_baseOrientation + i * orientInc);
                }
                previewLines.Add($"  Copy {i}: Az {newAz:F1}° → Orient {newOrient:F1}°");
            }

            // A count of 1 gives "1 copy"; any other count gives "N copies".
            string preview = $"{count} cop{(count == 1 ? "y" : "ies")}:\n" + string.Join("\n", previewLines);

            // For example, 10 copies show six lines followed by "(+4 more)".
            if (count > 6)
                preview += $"\n  ... (+{count - 6} more)";

            // The total is copies times group size; for example, 4 copies of a 3-item group gives
            // 12 items.
            if (_groupSize > 1)
                preview += $"\n→ {count * _groupSize} total items ({_groupSize} per copy)";

            TxtPreview.Text = preview;
        }

        /// <summary>
        /// The orientation input is disabled while auto-rotate is on, because the increment is
        /// unused then. The null check covers events raised during loading.
        /// </summary>
        private void ChkAutoRotateOrientation_Changed(object sender, RoutedEventArgs e)
        {
            if (TxtOrientationIncrement == null || LblOrientationIncrement == null)
                return;
            bool autoRotate = ChkAutoRotateOrientation.IsChecked ?? false;
            TxtOrientationIncrement.IsEnabled = !autoRotate;
            LblOrientationIncrement.IsEnabled = !autoRotate;
            LblOrientationIncrement.Foreground = autoRotate ? System.Windows.Media.Brushes.Gray : System.Windows.Media.Brushes.Black;
            UpdatePreview();
        }

        private void NumericOnly_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            // Any typed text that does not parse as an integer is rejected, which blocks signs and
            // separators. Pasted text does not pass through this handler, so Apply still parses.
            e.Handled = !int.TryParse(e.Text, out _);
        }

        private void DecimalOnly_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            // Digits, '.' and '-' are accepted in any position, so text such as "1-." can be
            // typed. The later float.TryParse rejects it.
            var text = e.Text;
            foreach (char c in text)
            {
                if (!char.IsDigit(c) && c != '.' && c != '-')
                {
                    e.Handled = true;
                    return;
                }
            }
        }

        private void BtnApply_Click(object sender, RoutedEventArgs e)
        {
            // On each failure, a warning is shown, the offending box gets focus, and the dialog
            // stays open.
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

            if (!float.TryParse(TxtAzimuthIncrement.Text, out float azimuthIncrement))
            {
                System.Windows.MessageBox.Show("Please enter a valid azimuth increment.", "Validation Error",
                    System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                TxtAzimuthIncrement.Focus();
                return;
            }

            float orientationIncrement = 0f;
            bool autoRotate = ChkAutoRotateOrientation.IsChecked ?? false;
            // The orientation increment is only validated when auto-rotate is off; otherwise it
            // stays 0.
            if (!autoRotate)
            {
                if (!float.TryParse(TxtOrientationIncrement.Text, out orientationIncrement))
                {
                    System.Windows.MessageBox.Show("Please enter a valid orientation increment.", "Validation Error",
                        System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                    TxtOrientationIncrement.Focus();
                    return;
                }
            }

            CopyCount = count;
            AzimuthIncrement = azimuthIncrement;
            AutoRotateOrientation = autoRotate;
            OrientationIncrement = orientationIncrement;
            // KeepOffset is read straight from the checkbox and plays no part in the preview.
            KeepOffset = ChkKeepOffset.IsChecked ?? false;

            // Setting DialogResult closes a dialog opened with ShowDialog, and ShowDialog then
            // returns this value.
            DialogResult = true;
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
