// Stand-in for Syncfusion.Windows.Tools.Controls.DropDownButtonAdv, written from LANNENIA's callers
// (Views/Tower3DView.xaml: x:Name, Label, Margin): a toggle button showing Label that opens its
// Content in a Popup below it (the popup closes on a click outside).
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Syncfusion.Windows.Tools.Controls
{
    public class DropDownButtonAdv : ContentControl
    {
        public static readonly DependencyProperty LabelProperty = DependencyProperty.Register(
            nameof(Label), typeof(string), typeof(DropDownButtonAdv), new PropertyMetadata(null));

        private static readonly ControlTemplate DefaultTemplate = (ControlTemplate)XamlReader.Parse(@"
<ControlTemplate TargetType='ContentControl'
    xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation'
    xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml'>
  <Grid>
    <ToggleButton x:Name='Toggle' Padding='6,2'>
      <StackPanel Orientation='Horizontal'>
        <TextBlock Text='{Binding Label, RelativeSource={RelativeSource TemplatedParent}}' />
        <TextBlock Text=' &#x25BE;' />
      </StackPanel>
    </ToggleButton>
    <Popup IsOpen='{Binding IsChecked, ElementName=Toggle, Mode=TwoWay}' StaysOpen='False'
           PlacementTarget='{Binding ElementName=Toggle}' Placement='Bottom'>
      <Border Background='White' BorderBrush='Gray' BorderThickness='1' Padding='4'>
        <ContentPresenter />
      </Border>
    </Popup>
  </Grid>
</ControlTemplate>");

        public DropDownButtonAdv() => Template = DefaultTemplate;

        public string Label
        {
            get => (string)GetValue(LabelProperty);
            set => SetValue(LabelProperty, value);
        }
    }
}
