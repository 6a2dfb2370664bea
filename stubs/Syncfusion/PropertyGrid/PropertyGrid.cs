// Stand-in for Syncfusion.Windows.PropertyGrid (PropertyGrid, PropertyItem, PropertyViewItem,
// ITypeEditor, CustomEditor, AutoGeneratingPropertyGridItemEventArgs), written from LANNENIA's
// callers (Views/Tower3DView.xaml(.cs), Views/MaterialCompositeEditorDataGrid.cs,
// ViewModels/MaterialDropDownEditor.cs). The grid lists SelectedObject's browsable properties
// (TypeDescriptor: DisplayName, Description, Category, ReadOnly, Browsable(false) honoured) in
// category groups, as name + editor rows. Named properties use the registered ITypeEditor
// (Create(PropertyInfo) then Attach); the rest get a TextBox, CheckBox or ComboBox bound two-way
// to PropertyItem.Value, which writes back to the object.
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace Syncfusion.Windows.PropertyGrid
{
    public interface ITypeEditor
    {
        void Attach(PropertyViewItem property, PropertyItem info);
        void Detach(PropertyViewItem property);
        object Create(PropertyInfo propertyInfo);
        object Create(PropertyDescriptor propertyDescriptor);
        /// <summary>
        /// This stub's grid never calls this method, so an editor's answer has no effect.
        /// Syncfusion's grid asks it whether the grid itself should handle a key press.
        /// </summary>
        bool ShouldPropertyGridTryToHandleKeyDown(Key key);
    }

    public class CustomEditor
    {
        public ITypeEditor Editor { get; set; }
        public ObservableCollection<string> Properties { get; } = new ObservableCollection<string>();
    }

    public class CustomEditorCollection : ObservableCollection<CustomEditor> { }

    public delegate void AutoGeneratingPropertyGridItemEventHandler(object sender, AutoGeneratingPropertyGridItemEventArgs e);

    /// <summary>
    /// Syncfusion's event args also carry Cancel, which stops a property's row being generated.
    /// These args have no Cancel, so every browsable property always gets a row.
    /// </summary>
    public class AutoGeneratingPropertyGridItemEventArgs : EventArgs
    {
        internal AutoGeneratingPropertyGridItemEventArgs(string displayName, string description)
        {
            DisplayName = displayName;
            Description = description;
        }

        public string DisplayName { get; set; }
        public string Description { get; }
    }

    /// <summary>One property of the selected object; Value reads and writes the object's property.</summary>
    public class PropertyItem : INotifyPropertyChanged
    {
        private readonly PropertyDescriptor _descriptor;

        internal PropertyItem(object selectedObject, PropertyDescriptor descriptor)
        {
            SelectedObject = selectedObject;
            _descriptor = descriptor;
        }

        public object SelectedObject { get; }

        public object Value
        {
            get => _descriptor.GetValue(SelectedObject);
            set
            {
                if (_descriptor.IsReadOnly) return;
                Type type = Nullable.GetUnderlyingType(_descriptor.PropertyType) ?? _descriptor.PropertyType;
                if (value is string s && type != typeof(string))
                    value = _descriptor.Converter.ConvertFrom(null, CultureInfo.CurrentCulture, s);
                else if (value != null && !type.IsInstanceOfType(value) && value is IConvertible)
                    value = Convert.ChangeType(value, type, CultureInfo.CurrentCulture);
                _descriptor.SetValue(SelectedObject, value);
                OnPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        internal void OnPropertyChanged([CallerMemberName] string name = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name ?? nameof(Value)));
    }

    /// <summary>The row element hosting one property's editor.</summary>
    public class PropertyViewItem : ContentControl { }

    public class PropertyGrid : ContentControl
    {
        public static readonly DependencyProperty SelectedObjectProperty = DependencyProperty.Register(
            nameof(SelectedObject), typeof(object), typeof(PropertyGrid),
            new PropertyMetadata(null, (d, e) => ((PropertyGrid)d).OnSelectedObjectChanged(e.OldValue)));

        private readonly Grid _rows = new Grid { Margin = new Thickness(2) };
        private readonly List<(ITypeEditor Editor, PropertyViewItem View)> _attached = new();
        private readonly Dictionary<string, PropertyItem> _items = new();

        public PropertyGrid()
        {
            _rows.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star), MinWidth = 60 });
            _rows.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star), MinWidth = 60 });
            Content = new ScrollViewer { VerticalScrollBarVisibility = ScrollBarVisibility.Auto, Content = _rows };
        }

        public object SelectedObject
        {
            get => GetValue(SelectedObjectProperty);
            set => SetValue(SelectedObjectProperty, value);
        }

        public CustomEditorCollection CustomEditorCollection { get; } = new CustomEditorCollection();

        public event AutoGeneratingPropertyGridItemEventHandler AutoGeneratingPropertyGridItem;

        /// <summary>Rebuilds every row from the selected object's current values.</summary>
        public void RefreshPropertygrid() => Build();

        private void OnSelectedObjectChanged(object old)
        {
            if (old is INotifyPropertyChanged o) o.PropertyChanged -= SelectedObject_PropertyChanged;
            if (SelectedObject is INotifyPropertyChanged n) n.PropertyChanged += SelectedObject_PropertyChanged;
            Build();
        }

        private void SelectedObject_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(e.PropertyName)) { foreach (var i in _items.Values) i.OnPropertyChanged(nameof(PropertyItem.Value)); }
            else if (_items.TryGetValue(e.PropertyName, out var item)) item.OnPropertyChanged(nameof(PropertyItem.Value));
        }

        private void Build()
        {
            foreach (var (editor, view) in _attached) editor.Detach(view);
            _attached.Clear();
            _items.Clear();
            _rows.Children.Clear();
            _rows.RowDefinitions.Clear();

            object target = SelectedObject;
            if (target == null) return;
            var props = TypeDescriptor.GetProperties(target, new Attribute[] { BrowsableAttribute.Yes }).Cast<PropertyDescriptor>();
            foreach (var group in props.GroupBy(p => p.Category))
            {
                AddRow(new TextBlock
                {
                    Text = group.Key, FontWeight = FontWeights.Bold, Padding = new Thickness(4, 2, 4, 2),
                    Background = new SolidColorBrush(Color.FromRgb(230, 230, 230))
                }, null);
                foreach (var pd in group)
                {
                    var args = new AutoGeneratingPropertyGridItemEventArgs(pd.DisplayName, pd.Description);
                    AutoGeneratingPropertyGridItem?.Invoke(this, args);
                    var item = new PropertyItem(target, pd);
                    _items[pd.Name] = item;
                    var label = new TextBlock
                    {
                        Text = args.DisplayName, Margin = new Thickness(8, 2, 4, 2), VerticalAlignment = VerticalAlignment.Center,
                        TextTrimming = TextTrimming.CharacterEllipsis,
                        ToolTip = string.IsNullOrEmpty(args.Description) ? null : args.Description
                    };
                    AddRow(label, CreateEditor(target, pd, item));
                }
            }
        }

        private FrameworkElement CreateEditor(object target, PropertyDescriptor pd, PropertyItem item)
        {
            var custom = CustomEditorCollection.FirstOrDefault(c => c.Editor != null && c.Properties.Contains(pd.Name));
            if (custom != null)
            {
                var info = target.GetType().GetProperty(pd.Name);
                object control = info != null ? custom.Editor.Create(info) : custom.Editor.Create(pd);
                var view = new PropertyViewItem { Content = control };
                custom.Editor.Attach(view, item);
                _attached.Add((custom.Editor, view));
                return view;
            }

            var binding = new Binding(nameof(PropertyItem.Value))
            {
                Source = item,
                Mode = pd.IsReadOnly ? BindingMode.OneWay : BindingMode.TwoWay,
                ValidatesOnExceptions = true
            };
            Type type = Nullable.GetUnderlyingType(pd.PropertyType) ?? pd.PropertyType;
            FrameworkElement editor;
            if (type == typeof(bool))
            {
                editor = new CheckBox { IsEnabled = !pd.IsReadOnly, VerticalAlignment = VerticalAlignment.Center };
                editor.SetBinding(CheckBox.IsCheckedProperty, binding);
            }
            else if (type.IsEnum)
            {
                editor = new ComboBox { ItemsSource = Enum.GetValues(type), IsEnabled = !pd.IsReadOnly };
                editor.SetBinding(ComboBox.SelectedItemProperty, binding);
            }
            else if (type == typeof(string) || pd.Converter.CanConvertFrom(typeof(string)))
            {
                editor = new TextBox { IsReadOnly = pd.IsReadOnly, VerticalContentAlignment = VerticalAlignment.Center };
                editor.SetBinding(TextBox.TextProperty, binding);
            }
            else
            {
                editor = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
                editor.SetBinding(TextBlock.TextProperty, new Binding(nameof(PropertyItem.Value)) { Source = item, Mode = BindingMode.OneWay });
            }
            editor.Margin = new Thickness(2, 1, 2, 1);
            return editor;
        }

        private void AddRow(FrameworkElement label, FrameworkElement editor)
        {
            int row = _rows.RowDefinitions.Count;
            _rows.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            Grid.SetRow(label, row);
            if (editor == null) Grid.SetColumnSpan(label, 2);
            _rows.Children.Add(label);
            if (editor == null) return;
            Grid.SetRow(editor, row);
            Grid.SetColumn(editor, 1);
            _rows.Children.Add(editor);
        }
    }
}
