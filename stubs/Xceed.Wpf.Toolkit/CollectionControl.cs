// A stand-in for the Extended WPF Toolkit's CollectionControl: edits a copy of ItemsSource; PersistChanges writes it back.
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace Xceed.Wpf.Toolkit
{
  public class CollectionControl : ContentControl
  {
    public static readonly DependencyProperty ItemsSourceProperty =
        DependencyProperty.Register("ItemsSource", typeof(IList), typeof(CollectionControl), new UIPropertyMetadata(null, OnItemsSourceChanged));
    public static readonly DependencyProperty ItemsSourceTypeProperty =
        DependencyProperty.Register("ItemsSourceType", typeof(Type), typeof(CollectionControl), new UIPropertyMetadata(null));
    public static readonly DependencyProperty NewItemTypesProperty =
        DependencyProperty.Register("NewItemTypes", typeof(IList), typeof(CollectionControl), new UIPropertyMetadata(null));
    public static readonly DependencyProperty IsReadOnlyProperty =
        DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(CollectionControl), new UIPropertyMetadata(false));

    public IList ItemsSource { get { return (IList)GetValue(ItemsSourceProperty); } set { SetValue(ItemsSourceProperty, value); } }
    public Type ItemsSourceType { get { return (Type)GetValue(ItemsSourceTypeProperty); } set { SetValue(ItemsSourceTypeProperty, value); } }
    public IList NewItemTypes { get { return (IList)GetValue(NewItemTypesProperty); } set { SetValue(NewItemTypesProperty, value); } }
    public bool IsReadOnly { get { return (bool)GetValue(IsReadOnlyProperty); } set { SetValue(IsReadOnlyProperty, value); } }

    private readonly ObservableCollection<object> _items = new ObservableCollection<object>();
    private readonly ListBox _list = new ListBox();

    public CollectionControl()
    {
      // Only Add and Remove are offered here; the toolkit's control also has buttons to move items
      // up and down.
      var add = new Button { Content = "Add", Margin = new Thickness(2) };
      var remove = new Button { Content = "Remove", Margin = new Thickness(2) };
      add.Click += (s, e) => { if (!IsReadOnly) _items.Add(Activator.CreateInstance(NewItemType())); };
      remove.Click += (s, e) => { if (!IsReadOnly && _list.SelectedItem != null) _items.Remove(_list.SelectedItem); };
      _list.ItemsSource = _items;

      var buttons = new StackPanel { Orientation = Orientation.Horizontal };
      buttons.Children.Add(add);
      buttons.Children.Add(remove);
      var grid = new PropertyGrid.PropertyGrid();
      grid.SetBinding(PropertyGrid.PropertyGrid.SelectedObjectProperty, new System.Windows.Data.Binding("SelectedItem") { Source = _list });

      var panel = new DockPanel();
      DockPanel.SetDock(buttons, Dock.Bottom);
      DockPanel.SetDock(_list, Dock.Left);
      _list.MinWidth = 200;
      panel.Children.Add(buttons);
      panel.Children.Add(_list);
      panel.Children.Add(grid);
      Content = panel;
    }

    private Type NewItemType()
    {
      if (NewItemTypes != null && NewItemTypes.Count > 0)
        return (Type)NewItemTypes[0];
      var type = ItemsSourceType;
      return type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
    }

    private static void OnItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      var control = (CollectionControl)d;
      control._items.Clear();
      if (e.NewValue != null)
        foreach (var item in (IList)e.NewValue)
          control._items.Add(item);
    }

    public void PersistChanges()
    {
      if (IsReadOnly || ItemsSource == null)
        return;
      ItemsSource.Clear();
      foreach (var item in _items)
        ItemsSource.Add(item);
    }
  }
}
