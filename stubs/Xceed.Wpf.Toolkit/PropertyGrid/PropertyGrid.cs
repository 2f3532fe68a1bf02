// A stand-in for the Extended WPF Toolkit's PropertyGrid: lists the browsable properties of SelectedObject, one editor each.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
using Xceed.Wpf.Toolkit.PropertyGrid.Editors;

namespace Xceed.Wpf.Toolkit.PropertyGrid
{
  public class PropertyItemEventArgs : EventArgs
  {
    public PropertyItem PropertyItem { get; private set; }

    public PropertyItemEventArgs(PropertyItem item)
    {
      PropertyItem = item;
    }
  }

  public class PropertyItem : ContentControl
  {
    public static readonly DependencyProperty ValueProperty =
        DependencyProperty.Register("Value", typeof(object), typeof(PropertyItem),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));

    public object Value { get { return GetValue(ValueProperty); } set { SetValue(ValueProperty, value); } }
    public object Instance { get; private set; }
    public string DisplayName { get; set; }
    public string Description { get; set; }
    internal PropertyDescriptor Descriptor { get; private set; }

    internal PropertyItem(object instance, PropertyDescriptor descriptor)
    {
      Instance = instance;
      DisplayName = descriptor.DisplayName;
      Description = descriptor.Description;
      Value = descriptor.GetValue(instance);
      Descriptor = descriptor; // set after Value, so the first value is not written back
    }

    private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      var item = (PropertyItem)d;
      if (item.Descriptor == null || item.Descriptor.IsReadOnly)
        return;
      var value = e.NewValue;
      if (value != null && !item.Descriptor.PropertyType.IsInstanceOfType(value))
        value = item.Descriptor.Converter.ConvertFrom(value);
      item.Descriptor.SetValue(item.Instance, value);
    }
  }

  public class PropertyGrid : ContentControl
  {
    public static readonly DependencyProperty SelectedObjectProperty =
        DependencyProperty.Register("SelectedObject", typeof(object), typeof(PropertyGrid),
            new UIPropertyMetadata(null, (d, e) => ((PropertyGrid)d).Fill()));

    public object SelectedObject { get { return GetValue(SelectedObjectProperty); } set { SetValue(SelectedObjectProperty, value); } }
    public IList Properties { get; } = new List<PropertyItem>();
    /// <summary>
    /// The toolkit's search box filters the list of properties; this one only scrolls to the first
    /// match.
    /// </summary>
    public bool ShowSearchBox { get { return _search.Visibility == Visibility.Visible; } set { _search.Visibility = value ? Visibility.Visible : Visibility.Collapsed; } }

    public event EventHandler<PropertyItemEventArgs> PreparePropertyItem;

    private readonly TextBox _search = new TextBox();
    private readonly StackPanel _rows = new StackPanel();

    public PropertyGrid()
    {
      // The search box scrolls to the first property whose name contains the typed text.
      _search.TextChanged += (s, e) =>
        Properties.Cast<PropertyItem>().FirstOrDefault(p => p.DisplayName.IndexOf(_search.Text, StringComparison.OrdinalIgnoreCase) >= 0)?.BringIntoView();
      var panel = new DockPanel();
      DockPanel.SetDock(_search, Dock.Top);
      panel.Children.Add(_search);
      panel.Children.Add(new ScrollViewer { Content = _rows });
      Content = panel;
    }

    private void Fill()
    {
      Properties.Clear();
      _rows.Children.Clear();
      if (SelectedObject == null)
        return;
      var descriptors = TypeDescriptor.GetProperties(SelectedObject).Cast<PropertyDescriptor>()
          .Where(p => p.IsBrowsable).OrderBy(p => p.Category).ThenBy(p => p.DisplayName);
      foreach (var descriptor in descriptors)
      {
        var item = new PropertyItem(SelectedObject, descriptor);
        PreparePropertyItem?.Invoke(this, new PropertyItemEventArgs(item));

        var row = new Grid { ToolTip = item.Description };
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
        row.Children.Add(new TextBlock { Text = item.DisplayName, Margin = new Thickness(2) });
        var editor = CreateEditor(item);
        Grid.SetColumn(editor, 1);
        row.Children.Add(editor);
        item.Content = row;

        Properties.Add(item);
        _rows.Children.Add(item);
      }
    }

    private static FrameworkElement CreateEditor(PropertyItem item)
    {
      var binding = new Binding("Value") { Source = item, Mode = item.Descriptor.IsReadOnly ? BindingMode.OneWay : BindingMode.TwoWay };
      var editorAttribute = item.Descriptor.Attributes.OfType<EditorAttribute>().FirstOrDefault();
      var editorType = editorAttribute == null ? null : Type.GetType(editorAttribute.EditorTypeName);
      if (editorType != null && typeof(ITypeEditor).IsAssignableFrom(editorType))
        return ((ITypeEditor)Activator.CreateInstance(editorType)).ResolveEditor(item);

      var itemsSource = item.Descriptor.Attributes.OfType<ItemsSourceAttribute>().FirstOrDefault();
      var type = item.Descriptor.PropertyType;
      if (itemsSource != null || type.IsEnum)
      {
        var combo = new ComboBox();
        if (itemsSource != null)
        {
          combo.ItemsSource = ((IItemsSource)Activator.CreateInstance(itemsSource.Type)).GetValues();
          combo.DisplayMemberPath = "DisplayName";
          combo.SelectedValuePath = "Value";
          combo.SetBinding(Selector.SelectedValueProperty, binding);
        }
        else
        {
          combo.ItemsSource = Enum.GetValues(type);
          combo.SetBinding(Selector.SelectedItemProperty, binding);
        }
        return combo;
      }

      if (type == typeof(bool))
      {
        var check = new CheckBox { IsEnabled = !item.Descriptor.IsReadOnly };
        check.SetBinding(ToggleButton.IsCheckedProperty, binding);
        return check;
      }

      // Values that cannot be typed as text (lists, objects) are shown read-only.
      var text = new TextBox { IsReadOnly = item.Descriptor.IsReadOnly || !item.Descriptor.Converter.CanConvertFrom(typeof(string)) };
      text.SetBinding(TextBox.TextProperty, binding);
      return text;
    }
  }
}
