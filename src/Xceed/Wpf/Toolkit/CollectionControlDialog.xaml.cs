/*
 * Modal window that hosts a collection editor, passing it the list to edit, the list type, the
 * types offered for new items and a read-only flag through dependency properties. Constructors
 * only fill ItemsSourceType and NewItemTypes; ItemsSource is set by the caller before showing. OK
 * writes the editor's changes back through PersistChanges and closes with DialogResult true, while
 * Cancel closes with false and writes nothing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Xceed.Wpf.Toolkit
{
  /// <summary>
  /// Represents dialog window which allows to efficiently add and 
  /// remove collections items.
  /// </summary>
  public partial class CollectionControlDialog : Window
  {
    #region Properties

    #region ItemsSource

    /// <summary>
    /// ItemsSource Dependency Property
    /// </summary>
    public static readonly DependencyProperty ItemsSourceProperty =
        DependencyProperty.Register("ItemsSource", typeof(IList), typeof(CollectionControlDialog),
            new UIPropertyMetadata(null));

    /// <summary>
    /// Gets or sets the ItemsSource.
    /// </summary>
    public IList ItemsSource
    {
      get
      {
        // Read from the dependency property store, so values set by binding or style show up here
        // too.
        return (IList)this.GetValue(ItemsSourceProperty);
      }
      set
      {
        this.SetValue(ItemsSourceProperty, value);
      }
    }

    #endregion

    #region ItemsSourceType

    /// <summary>
    /// ItemsSourceType Dependency Property
    /// </summary>
    public static readonly DependencyProperty ItemsSourceTypeProperty =
        DependencyProperty.Register("ItemsSourceType", typeof(Type), typeof(CollectionControlDialog),
            new UIPropertyMetadata(null));

    /// <summary>
    /// Gets or sets the ItemsSourceType.
    /// </summary>
    public Type ItemsSourceType
    {
      get
      {
        return (Type)this.GetValue(ItemsSourceTypeProperty);
      }
      set
      {
        this.SetValue(ItemsSourceTypeProperty, value);
      }
    }

    #endregion //ItemsSourceType

    #region NewItemTypes

    /// <summary>
    /// NewItemTypes Dependency Property
    /// </summary>
    public static readonly DependencyProperty NewItemTypesProperty =
        DependencyProperty.Register("NewItemTypes", typeof(IList), typeof(CollectionControlDialog),
            new UIPropertyMetadata(null));

    /// <summary>
    /// Gets or sets the NewItemTypes.
    /// </summary>
    public IList<Type> NewItemTypes
    {
      get
      {
        return (IList<Type>)this.GetValue(NewItemTypesProperty);
      }
      set
      {
        this.SetValue(NewItemTypesProperty, value);
      }
    }

    #endregion //NewItemTypes

    #region IsReadOnly

    /// <summary>
    /// IsReadOnly Dependency Property
    /// </summary>
    public static readonly DependencyProperty IsReadOnlyProperty =
        DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(CollectionControlDialog),
            new UIPropertyMetadata(false));

    /// <summary>
    /// Gets or sets the IsReadOnly.
    /// </summary>
    public bool IsReadOnly
    {
      get
      {
        return (bool)this.GetValue(IsReadOnlyProperty);
      }
      set
      {
        this.SetValue(IsReadOnlyProperty, value);
      }
    }

    #endregion //IsReadOnly

    #region CollectionControl

    /// <summary>
    /// Gives callers access to the hosted _collectionControl, for example to inspect it after the
    /// dialog closes.
    /// </summary>
    public CollectionControl CollectionControl
    {
      get
      {
        return _collectionControl;
      }
    }

    #endregion //CollectionControl

    #endregion //Properties

    #region Constructors

    public CollectionControlDialog()
    {
      InitializeComponent();
    }

    public CollectionControlDialog( Type itemsourceType )
      : this()
    {
      // Runs after the parameterless constructor, so the XAML content already exists when the type
      // is assigned.
      this.ItemsSourceType = itemsourceType;
    }

    public CollectionControlDialog( Type itemsourceType, IList<Type> newItemTypes )
      : this( itemsourceType )
    {
      // Chains through the single-type constructor, so both properties are set in order.
      this.NewItemTypes = newItemTypes;
    }

    #endregion //Constructors

    #region Event Handlers

    private void OkButton_Click( object sender, RoutedEventArgs e )
    {
      // Changes are written back before DialogResult is set, so the list is updated by the time
      // ShowDialog returns true.
      _collectionControl.PersistChanges();
      // Setting DialogResult requires the window to have been opened with ShowDialog.
      this.DialogResult = true;
      this.Close();
    }

    private void CancelButton_Click( object sender, RoutedEventArgs e )
    {
      // PersistChanges is not called here, so the source list is left as it was.
      this.DialogResult = false;
      this.Close();
    }

    #endregion //Event Handlers
  }
}
