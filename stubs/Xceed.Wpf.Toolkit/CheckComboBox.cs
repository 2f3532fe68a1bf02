// A stand-in for the Extended WPF Toolkit's CheckComboBox: a list of check boxes whose checked items are SelectedItems.
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using Xceed.Wpf.Toolkit.Primitives;

namespace Xceed.Wpf.Toolkit
{
  public class CheckComboBox : ItemsControl
  {
    public ObservableCollection<object> SelectedItems { get; } = new ObservableCollection<object>();

    public event EventHandler<ItemSelectionChangedEventArgs> ItemSelectionChanged;

    public CheckComboBox()
    {
      SelectedItems.CollectionChanged += SelectedItems_CollectionChanged;
    }

    protected override DependencyObject GetContainerForItemOverride()
    {
      return new CheckBox();
    }

    protected override bool IsItemItsOwnContainerOverride(object item)
    {
      return item is CheckBox;
    }

    protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
    {
      base.PrepareContainerForItemOverride(element, item);
      var box = (CheckBox)element;
      box.IsChecked = SelectedItems.Contains(item);
      box.Checked += (s, e) => { if (!SelectedItems.Contains(item)) SelectedItems.Add(item); };
      box.Unchecked += (s, e) => SelectedItems.Remove(item);
    }

    private void SelectedItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      foreach (var item in Items)
      {
        var box = ItemContainerGenerator.ContainerFromItem(item) as CheckBox;
        if (box != null)
          box.IsChecked = SelectedItems.Contains(item);
      }
      // Raised with empty arguments here; the toolkit's arguments name the changed item and
      // whether it was selected.
      ItemSelectionChanged?.Invoke(this, new ItemSelectionChangedEventArgs());
    }
  }
}
