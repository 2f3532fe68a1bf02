/*
 * Defines the configurable action items, each an ActionItem subclass with a nested settings class
 * that an Xceed WPF property grid edits. Each ShowConfigurationDialog override may first load
 * lookup data from ServerSettingAccessor into static dictionaries. It then opens the generic base
 * dialog, reads the result back through GetSettings and, when the dialog returns true, writes a
 * readable Title. The nested editors and item sources read those static dictionaries when the grid
 * builds them, so the loading has to happen before the dialog opens. The event signal item also
 * stores its name through the accessor, rejects names already in use and removes the stored name
 * on delete.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows;
using ValriRen.Utilities.XML.Binary;
using ValriRen.NVR.ActionItems;
using Xceed.Wpf.Toolkit.PropertyGrid.Editors;

namespace ValriRen.NVR.ActionItems.Implementations
{
  #region Camera Setting Change

  /// <summary>
  /// Action item that applies up to four name/value property changes to a chosen set of cameras;
  /// its Title summarizes the camera count and each complete pair.
  /// </summary>
  [Serializable()]
  [DataContractAttribute()]
  public class CameraConfigurationActionItem : ActionItem
  {
    /// <summary>
    /// Static and shared by every instance: ShowConfigurationDialog replaces it and
    /// CheckedComboBoxCameraListEditor reads it. It stays empty until a dialog opens with a
    /// non-null accessor.
    /// </summary>
    public static Dictionary<int, string> CameraNamesData = new Dictionary<int, string>();
    /// <summary>
    /// Maps each device property name to its allowed values. Entries are overwritten name by name
    /// and nothing here removes them, so names loaded earlier persist across later loads.
    /// </summary>
    public static Dictionary<string, List<string>> DeviceProperties = new Dictionary<string, List<string>>();

    public CameraConfigurationActionItem()
    {
      Name = "Change Camera Setting";
      HasConfigutationDialog = true;
    }

    public override bool ShowConfigurationDialog(Window owner)
    {
      // With no accessor, the editors fall back on whatever the static fields already hold from an
      // earlier load, or on empty dictionaries.
      if (ServerSettingAccessor != null)
      {
        CameraNamesData = ServerSettingAccessor.GetDeviceInfo(false);
        var property_names = ServerSettingAccessor.GetDeviceProperties();
        foreach (var property_name in property_names)
        {
          DeviceProperties[property_name] = ServerSettingAccessor.GetDevicePropertyValues(property_name);
        }
      }

      // Must follow the loading above, because the grid editors query the static fields when the
      // dialog builds them.
      bool ret = this.ShowConfigurationDialog<CameraConfigurationActionItemSettings>(owner, this);
      if (ret)
      {
        CameraConfigurationActionItemSettings settings = this.GetSettings<CameraConfigurationActionItemSettings>(this);
        if (settings != null)
        {
          // Example: two cameras and Property1 = ["Brightness","50"] with the other pairs empty
          // gives "Change Configuration For 2 Camera(s), Brightness = 50". One camera gives "1
          // Camera", and zero cameras gives "0 Camera(s)".
          this.Title =
              "Change Configuration For " + settings.CameraID.Count
              + " Camera" + (settings.CameraID.Count == 1 ? string.Empty : "(s)")
              + _ParseProperty(settings.Property1)
              + _ParseProperty(settings.Property2)
              + _ParseProperty(settings.Property3)
              + _ParseProperty(settings.Property4);
        }
      }

      return ret;
    }

    /// <summary>
    /// Returns ", name = value" only for a non-null list of exactly two non-empty strings. Null,
    /// short, long or half-filled lists yield an empty string, so incomplete pairs never appear in
    /// the Title.
    /// </summary>
    private string _ParseProperty(List<string> property)
    {
      string property_text = string.Empty;
      if (property != null
          && property.Count == 2
          && !string.IsNullOrEmpty(property[0])
          && !string.IsNullOrEmpty(property[1]))
      {
        property_text = ", " + property[0] + " = " + property[1];
      }

      return property_text;
    }

    /// <summary>
    /// Each PropertyN list is read as a two-element pair, property name then value, which is the
    /// layout _ParseProperty expects.
    /// </summary>
    [Serializable()]
    [DataContractAttribute()]
    public class CameraConfigurationActionItemSettings : ApplicationConfigurationObject
    {
      [Category("1.Camera")]
      [DisplayName("Selections")]
      [Description("The selected camera(s) for which to change their properties.")]
      [System.ComponentModel.Editor(
          typeof(CheckedComboBoxCameraListEditor),
          typeof(CheckedComboBoxCameraListEditor))]
      [DataMember()]
      public List<int> CameraID { get; set; }

      [DataMember()]
      [System.ComponentModel.Editor(
          typeof(AssociatedComboBoxEditor),
          typeof(AssociatedComboBoxEditor))]
      [Category("2.Configuration")]
      [Description("Select a configuration to change.")]
      [DisplayName("A")]
      public List<string> Property1 { get; set; }

      [System.ComponentModel.Editor(
          typeof(AssociatedComboBoxEditor),
          typeof(AssociatedComboBoxEditor))]
      [DataMember()]
      [Category("2.Configuration")]
      [Description("Select a configuration to change.")]
      [DisplayName("B")]
      public List<string> Property2 { get; set; }

      [DisplayName("C")]
      [Description("Select a configuration to change.")]
      [Category("2.Configuration")]
      [DataMember()]
      [System.ComponentModel.Editor(
          typeof(AssociatedComboBoxEditor),
          typeof(AssociatedComboBoxEditor))]
      public List<string> Property3 { get; set; }

      [System.ComponentModel.Editor(
          typeof(AssociatedComboBoxEditor),
          typeof(AssociatedComboBoxEditor))]
      [Description("Select a configuration to change.")]
      [DisplayName("D")]
      [DataMember()]
      [Category("2.Configuration")]
      public List<string> Property4 { get; set; }

      /// <summary>
      /// Starts every list empty so a fresh settings object gives a count of 0 and empty property
      /// fragments rather than null references.
      /// </summary>
      public CameraConfigurationActionItemSettings()
      {
        this.CameraID = new List<int>();
        this.Property1 = new List<string>();
        this.Property2 = new List<string>();
        this.Property3 = new List<string>();
        this.Property4 = new List<string>();
      }

      /// <summary>
      /// Builds the pair editor by handing the template two callbacks, one listing property names
      /// and one listing the values for a name. Both read the static DeviceProperties when invoked,
      /// so they reflect the most recent load.
      /// </summary>
      public class AssociatedComboBoxEditor : Xceed.Wpf.Toolkit.PropertyGrid.Editors.ITypeEditor
      {
        public System.Windows.FrameworkElement ResolveEditor(
            Xceed.Wpf.Toolkit.PropertyGrid.PropertyItem propertyItem)
        {
          var editor_template = new AssociatedComboBoxEditorTemplate(
              _GetDeviceProperties,
              _GetDevicePropertyValues);
          System.Windows.FrameworkElement element =
              editor_template.ResolveEditor(propertyItem);

          return element;
        }

        /// <summary>
        /// Returns a snapshot of the current property names; an empty list if nothing has been
        /// loaded yet.
        /// </summary>
        private List<string> _GetDeviceProperties()
        {
          var device_properties =
              CameraConfigurationActionItem.DeviceProperties.Keys.ToList();
          return device_properties;
        }

        /// <summary>
        /// An unknown name yields a fresh empty list. A known name returns the list instance stored
        /// in DeviceProperties itself.
        /// </summary>
        private List<string> _GetDevicePropertyValues(string property_name)
        {
          var property_values = new List<string>();
          if (CameraConfigurationActionItem.DeviceProperties.ContainsKey(
              property_name))
          {
            property_values = CameraConfigurationActionItem.DeviceProperties[
                  property_name];
          }
          return property_values;
        }
      }

      /// <summary>
      /// Builds the camera selection editor, giving its template a callback that supplies the
      /// camera id-to-name map.
      /// </summary>
      public class CheckedComboBoxCameraListEditor : Xceed.Wpf.Toolkit.PropertyGrid.Editors.ITypeEditor
      {
        public System.Windows.FrameworkElement ResolveEditor(
            Xceed.Wpf.Toolkit.PropertyGrid.PropertyItem propertyItem)
        {
          var editor_template = new
              CheckedComboBoxCameraListEditorTemplate(this.GetCameraData);
          System.Windows.FrameworkElement element =
              editor_template.ResolveEditor(propertyItem);

          return element;
        }

        /// <summary>
        /// Returns the shared static map that ShowConfigurationDialog filled, not a copy.
        /// </summary>
        private Dictionary<int, string> GetCameraData(bool all_camera_option)
        {
          Dictionary<int, string> names_data = CameraConfigurationActionItem.CameraNamesData;
          return names_data;
        }
      }
    }
  }

  #endregion
  #region Camera Full Screen
  /// <summary>
  /// Action item that makes one camera fill the screen: either the camera that raised the event or
  /// a fixed camera chosen from the loaded names.
  /// </summary>
  [Serializable()]
  [DataContractAttribute()]
  public class CameraFullScreenActionItem : ActionItem
  {
    /// <summary>
    /// Separate from CameraConfigurationActionItem.CameraNamesData even though it has the same
    /// name; CameraNamesItemsSource reads this one.
    /// </summary>
    public static Dictionary<int, string> CameraNamesData = new Dictionary<int, string>();
    public CameraFullScreenActionItem()
    {
      Name = "Camera Full Screen";
      HasConfigutationDialog = true;
    }

    public override bool ShowConfigurationDialog(Window owner)
    {
      if (ServerSettingAccessor != null)
      {
        CameraNamesData = ServerSettingAccessor.GetDeviceInfo(false);
      }

      bool ret = this.ShowConfigurationDialog<CameraFullScreenActionItemSettings>(owner, this);
      if (ret)
      {
        CameraFullScreenActionItemSettings settings = this.GetSettings<CameraFullScreenActionItemSettings>(this);
        if (settings != null)
        {
          // Example: with EventCamera false, CameraID 3 and the map {3: "Lobby"}, Title is "Set
          // Camera: Lobby, to fill screen". If id 3 is missing or the map is null, "Name Unknown"
          // is used instead.
          if (settings.EventCamera == false)
          {
            string camera_name = "Name Unknown";
            if (CameraNamesData != null)
            {
              if (CameraNamesData.ContainsKey(settings.CameraID))
              {
                camera_name = CameraNamesData[settings.CameraID];
              }
            }
            this.Title = "Set Camera: " + camera_name + ", to fill screen";
          }
          else
          {
            this.Title = "Set Camera That Triggerd The Event To Full Screen";
          }
        }
      }
      return ret;
    }

    [Serializable()]
    [DataContractAttribute()]
    public class CameraFullScreenActionItemSettings : ApplicationConfigurationObject
    {
      [Description("Set the camera that triggered the event full screen.")]
      [DisplayName("Set Event Camera")]
      [DataMember()]
      public bool EventCamera { get; set; }
      /// <summary>
      /// The dropdown values are the keys of CameraNamesData and the shown text is the camera
      /// names. The constructor leaves CameraID at 0.
      /// </summary>
      [Xceed.Wpf.Toolkit.PropertyGrid.Attributes.ItemsSource(
        typeof(CameraNamesItemsSource))]
      [DataMember()]
      [DisplayName("Aother Camera")]
      [Description("The camera to make full screen")]
      public int CameraID { get; set; }
      [DataMember()]
      [Description("The length of time in seconds to keep the selected camera full screen. Negative value indicates an indefinate duration.")]
      [DisplayName("Duration")]
      public int Duration { get; set; }

      public CameraFullScreenActionItemSettings()
      {
        // Default -1, which the description treats as indefinite; EventCamera starts false, so a
        // fixed camera is the default.
        this.Duration = -1;
        this.EventCamera = false;
      }

      public class CameraNamesItemsSource : Xceed.Wpf.Toolkit.PropertyGrid.Attributes.IItemsSource
      {
        public Xceed.Wpf.Toolkit.PropertyGrid.Attributes.ItemCollection GetValues()
        {
          var ret = new Xceed.Wpf.Toolkit.PropertyGrid.Attributes.ItemCollection();
          // Enumerated when the grid asks for values, so an empty CameraNamesData gives an empty
          // dropdown.
          foreach (KeyValuePair<int, string> keyvalue in CameraNamesData)
          {
            ret.Add(keyvalue.Key, keyvalue.Value);
          }
          return ret;
        }
      }
    }
  }
  #endregion
  #region Change Screen Split
  /// <summary>
  /// Action item that switches the screen layout to a named split; its Title echoes the chosen
  /// value.
  /// </summary>
  [Serializable()]
  [DataContractAttribute()]
  public class ChangeScreenSplitActionItem : ActionItem
  {
    public ChangeScreenSplitActionItem()
    {
      Name = "Change Screen Split";
      HasConfigutationDialog = true;
    }

    public override bool ShowConfigurationDialog(Window owner)
    {
      bool ret = this.ShowConfigurationDialog<ChangeScreenSplitActionItemSettings>(owner, this);
      if (ret)
      {
        var settings = this.GetSettings<ChangeScreenSplitActionItemSettings>(this);
        if (settings != null)
        {
          // Example: ScreenSplit "16" gives "Change Screen To 16 Split".
          this.Title = "Change Screen To " + settings.ScreenSplit + " Split";
        }
      }
      return ret;
    }

    [Serializable()]
    [DataContractAttribute()]
    public class ChangeScreenSplitActionItemSettings : ApplicationConfigurationObject
    {
      [Xceed.Wpf.Toolkit.PropertyGrid.Attributes.ItemsSource(
          typeof(ScreenSplitItemsSource))]
      [DataMember()]
      [Description("The screen split to use")]
      [DisplayName("Screen Split")]
      public string ScreenSplit { get; set; }

      public ChangeScreenSplitActionItemSettings()
      {
        // Default split shown before the user picks one from the item source.
        this.ScreenSplit = "16";
      }
    }
  }
  #endregion
  #region Event Signal Set
  /// <summary>
  /// Action item that raises a named signal for a keep-alive period. The name is stored on the
  /// server under this item's Name and ID and must not clash, ignoring case, with any stored signal
  /// name.
  /// </summary>
  [Serializable()]
  [DataContractAttribute()]
  public class EventSignalActionItem : ActionItem
  {
    public EventSignalActionItem()
    {
      Name = "Event Signal Set";
      HasConfigutationDialog = true;
    }

    /// <summary>
    /// Reads the blob stored under this type's default Name and the key "eventsignals". The blob
    /// deserializes to a list of byte arrays, each a serialized string. Empty entries are skipped,
    /// and an empty blob yields an empty list.
    /// </summary>
    public List<string> GetEventSignalNames(IActionItemServerSettingsAccessor server_setting_accessor)
    {
      string reference = "eventsignals";
      Serialize s = new Serialize();
      List<string> current_data = new List<string>();

      // A new instance supplies the constructor's Name, so the lookup key does not depend on this
      // instance's Name.
      byte[] data = server_setting_accessor.GetData(new EventSignalActionItem().Name, reference);
      if (data.Length > 0)
      {
        List<byte[]> list = (List<byte[]>)s.FromArray(data);
        foreach (byte[] item in list)
        {
          if (item.Length > 0)
          {
            current_data.Add((string)s.FromArray(item));
          }
        }
      }

      return current_data;
    }

    public override bool ShowConfigurationDialog(Window owner)
    {
      bool ret = false;
      var settings = this.GetSettings<EventSignalActionItemSettings>(this);
      // Captured before the dialog so that keeping the current name is not treated as clashing
      // with this item's own stored entry.
      string original_event_name = settings.EventName;
      List<string> current_event_signal_names =
          GetEventSignalNames(ServerSettingAccessor);
      bool names_match = false;
      // Example: the stored names include "door" and the user enters "Door", so names_match
      // becomes true and the dialog reopens. Cancelling sets ret to false and ends the loop. An
      // unchanged or empty name saves nothing and leaves Title as it was, but ret can still be
      // true.
      do //show dialog until names do not match
      {
        names_match = false;
        ret = this.ShowConfigurationDialog<EventSignalActionItemSettings>(owner, this);
        if (ret)
        {
          settings = this.GetSettings<EventSignalActionItemSettings>(this);
          if (!string.IsNullOrEmpty(settings.EventName)
            && original_event_name != settings.EventName)
          {
            // Compared against the list read once before the loop; it is not refreshed between
            // retries.
            if (current_event_signal_names
              .Contains(settings.EventName, 
                  StringComparer.OrdinalIgnoreCase))
            {
              names_match = true;
            }
            else
            {
              // Stores the serialized name under this item's Name and ID, the same pair that
              // OnDelete removes.
              Serialize s = new Serialize();
              ServerSettingAccessor.SetData(this.Name, this.ID,
                  s.ToArray(settings.EventName));
              // Example: EventName "Door" and KeepAlive 30 give "Set Event Signal Named : Door For
              // A Duration Of 30 Seconds".
              this.Title = "Set Event Signal Named : "
                  + settings.EventName
                  + " For A Duration Of "
                  + settings.KeepAlive.ToString()
                  + " Seconds";
            }
          }
        }
      } while (names_match);

      return ret;
    }

    /// <summary>
    /// Removes the name that ShowConfigurationDialog stored for this item.
    /// </summary>
    public override void OnDelete()
    {
      this.ServerSettingAccessor.RemoveData(this.Name, this.ID);
    }

    [Serializable()]
    [DataContractAttribute()]
    public class EventSignalActionItemSettings : ApplicationConfigurationObject
    {
      [Category("General")]
      [Description("A unique name for this event. This is the name that the event watchers will wait for.")]
      [DataMember()]
      [DisplayName("Name")]
      public string EventName { get; set; }
      /// <summary>
      /// No constructor sets it, so it starts at 0, which the description treats as forever.
      /// </summary>
      [Category("General")]
      [DisplayName("Keep Alive Seconds")]
      [Description("The length of time in seconds to keep the signal alive. Only positive values are valid, 0 or less will be ignored and the keep alive will be set to forever.")]
      [DataMember()]
      public int KeepAlive { get; set; }
    }
  }
  #endregion
  #region Restart Capture
  /// <summary>
  /// Action item with no settings and no dialog; only its Name identifies it.
  /// </summary>
  [Serializable()]
  [DataContractAttribute()]
  public class RestartCaptureActionItem : ActionItem
  {
    public RestartCaptureActionItem()
    {
      Name = "Restart Capturing";
      HasConfigutationDialog = false;
    }
  }
  #endregion
  #region Restart System Service
  /// <summary>
  /// Action item that restarts one of a fixed set of services chosen in the grid; its Title is
  /// "Restart " followed by the service.
  /// </summary>
  [Serializable()]
  [DataContractAttribute()]
  public class RestartSystemServiceActionItem : ActionItem
  {
    public RestartSystemServiceActionItem()
    {
      Name = "Restart System Service";
      HasConfigutationDialog = true;
    }

    public override bool ShowConfigurationDialog(Window owner)
    {
      bool ret = this.ShowConfigurationDialog<RestartSystemServiceActionItemSettings>(owner, this);
      if (ret)
      {
        var settings = this.GetSettings<RestartSystemServiceActionItemSettings>(this);
        if (settings != null)
        {
          this.Title = "Restart " + settings.ServiceName;
        }
      }
      return ret;
    }

    [Serializable()]
    [DataContractAttribute()]
    public class RestartSystemServiceActionItemSettings : ApplicationConfigurationObject
    {
      [Description("Select A Service To Restart.")]
      [DisplayName("Select A Service To Restart")]
      [Xceed.Wpf.Toolkit.PropertyGrid.Attributes.ItemsSource(
          typeof(ServicesItemsSource))]
      [DataMember()]
      public string ServiceName { get; set; }

      public RestartSystemServiceActionItemSettings()
      {
        // The default matches the first entry that ServicesItemsSource offers.
        this.ServiceName = "Capturing";
      }

      public class ServicesItemsSource : Xceed.Wpf.Toolkit.PropertyGrid.Attributes.IItemsSource
      {
        public Xceed.Wpf.Toolkit.PropertyGrid.Attributes.ItemCollection GetValues()
        {
          Xceed.Wpf.Toolkit.PropertyGrid.Attributes.ItemCollection ret =
              new Xceed.Wpf.Toolkit.PropertyGrid.Attributes.ItemCollection();
          // The four fixed choices; the grid offers nothing else.
          ret.Add("Capturing"); ret.Add("Software"); ret.Add("Machine"); ret.Add("Remote Connections");
          return ret;
        }
      }
    }
  }
  #endregion
  #region Send Email Message
  /// <summary>
  /// Action item that emails a message with camera image grabs; its Title names the first
  /// recipient.
  /// </summary>
  [Serializable()]
  [DataContractAttribute()]
  public class SendEmailActionItem : ActionItem
  {
    public SendEmailActionItem()
    {
      Name = "Send Email Message";
      HasConfigutationDialog = true;
    }

    public override bool ShowConfigurationDialog(Window owner)
    {
      bool ret = this.ShowConfigurationDialog<SendEmailActionItemSettings>(owner, this);
      if (ret)
      {
        SendEmailActionItemSettings settings = this.GetSettings<SendEmailActionItemSettings>(this);
        if (settings != null)
        {
          // Replaces a null recipient list so the Count and indexing below cannot fail.
          if (settings.SendTo == null)
          {
            settings.SendTo = new List<string>();
          }
          // Example: no recipients gives "Send Email To N/A", one gives the first entry alone, and
          // three give the first entry followed by " and others".
          this.Title =
            "Send Email To " + (settings.SendTo.Count == 0 ? "N/A" : settings.SendTo[0]
              + (settings.SendTo.Count > 1 ? " and others" : string.Empty));
        }
      }

      return ret;
    }

    [Serializable()]
    [DataContractAttribute()]
    public class SendEmailActionItemSettings : ApplicationConfigurationObject
    {
      [DataMember()]
      [Description("Send to email")]
      [DisplayName("Send To")]
      public List<string> SendTo { get; set; }
      [DataMember()]
      [Description("The message subject")]
      [DisplayName("Subject")]
      public string Subject { get; set; }
      [Description("The message that goes in the body of the email")]
      [DataMember()]
      [DisplayName("Message")]
      public string Message { get; set; }
      [DisplayName("Email Send Interval")]
      [DataMember()]
      [Description("The time in minutes to wait between sending emails on multiple events triggers. The minimum is retricted to what is set in the system settings of the NVR.")]
      public int EmailSendInterval { get; set; }
      [DisplayName("Images Resolution")]
      [DataMember()]
      [Description("The resolution of the images to send in the email.")]
      [Xceed.Wpf.Toolkit.PropertyGrid.Attributes.ItemsSource(
          typeof(ResolutionItemsSource))]
      public string Resolution { get; set; }
      [DisplayName("Maintain Aspect Ratio")]
      [DataMember()]
      [Description("Keeps the original aspect of the image versus filling all available space (applies only in grid view of multiple images).")]
      public bool MaintainAspect { get; set; }
      [Description("The number of image frames of the camera to send. These frames will be seperated by the delay indicated in the Frame Grab Delay setting.")]
      [DisplayName("Frame Grabs")]
      [DataMember()]
      public int FrameGrabs { get; set; }
      [Description("The delay in milliseconds between each frame grab.")]
      [DataMember()]
      [DisplayName("Frame Grab Delay")]
      public int FrameGrabDelay { get; set; }
      [DisplayName("Multi-Cam Grid View")]
      [DataMember()]
      [Description("When sending images of multiple cameras, select this to place them in a single image grid format rather than individually images after the other.")]
      public bool MultiCamGridView { get; set; }
      [Description("If multiple cameras are in grid view overlay the camera names on the images.")]
      [DataMember()]
      [DisplayName("Caption Multi-Cam Grid View Images")]
      public bool CaptionGridImages { get; set; }
      [DisplayName("Send Images From All Cameras")]
      [DataMember()]
      [Description("Sends images from all active cameras, regardless if an event from a particular camera initiated the image action.")]
      public bool SendAllCameras { get; set; }

      /// <summary>
      /// Defaults: one frame at 640x480, a 1000 ms grab delay, a 1-minute send interval, grid view
      /// on and captions off.
      /// </summary>
      public SendEmailActionItemSettings()
      {
        Subject = "Message From Your ValriRen Camera System";
        SendTo = new List<string>();
        Resolution = "640x480";
        FrameGrabs = 1;
        MaintainAspect = false;
        FrameGrabDelay = 1000;
        MultiCamGridView = true;
        EmailSendInterval = 1;
        CaptionGridImages = false;
        SendAllCameras = false;
      }
    }
  }
  #endregion
}
