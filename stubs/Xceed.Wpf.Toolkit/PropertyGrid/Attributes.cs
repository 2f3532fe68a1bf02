// A stand-in for the Extended WPF Toolkit's property grid attributes: ItemsSourceAttribute, IItemsSource, ItemCollection.
using System;
using System.Collections.Generic;

namespace Xceed.Wpf.Toolkit.PropertyGrid.Attributes
{
  [AttributeUsage(AttributeTargets.Property)]
  public class ItemsSourceAttribute : Attribute
  {
    public Type Type { get; private set; }

    public ItemsSourceAttribute(Type type)
    {
      Type = type;
    }
  }

  public interface IItemsSource
  {
    ItemCollection GetValues();
  }

  public class Item
  {
    public string DisplayName { get; set; }
    public object Value { get; set; }
  }

  public class ItemCollection : List<Item>
  {
    public void Add(object value)
    {
      Add(value, value?.ToString());
    }

    public void Add(object value, string displayName)
    {
      Add(new Item { Value = value, DisplayName = displayName });
    }
  }
}

namespace Xceed.Wpf.Toolkit.PropertyGrid.Editors
{
  public interface ITypeEditor
  {
    System.Windows.FrameworkElement ResolveEditor(PropertyItem propertyItem);
  }
}
