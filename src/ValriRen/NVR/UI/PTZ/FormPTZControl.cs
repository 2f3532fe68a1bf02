/*
 * Turns presses on the picture-box buttons (eight pan directions, zoom, focus and ten numbered
 * presets), choices in the preset list and the Setup button into DirectionChange events. Each
 * event carries the camera id, a PTZDirection, an on/off flag, a preset number and name, and a
 * speed. A mouse press raises an event with Enable true and the release raises one with Enable
 * false. SetImage does two jobs for both handlers and the constructor: it swaps the button image
 * and maps the control's Name to a direction. The host sets the form up through UpdateCameraInfo,
 * UpdatePresets and UpdateSpeed, and both combo boxes stay disabled until those supply usable
 * data.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using static ValriRen.NVR.DeviceDiscovery.PTZCommands;

namespace ValriRen.NVR.UI.PTZ
{
    public partial class FormPTZControl : System.Windows.Forms.Form
    {
        /// <summary>
        /// Payload of every DirectionChange event. Fields that do not apply keep a sentinel or
        /// default value: Preset is -1 for non-preset buttons, PresetName stays null unless the
        /// preset number is known, and Speed is 0 while the speed combo is disabled.
        /// </summary>
        public class DirectionChangedEventArgs : EventArgs
        {
            public int CameraID { get; set; }
            public PTZDirection Direction { get; set; }
            public bool Enable { get; set; }
            public int Preset { get; set; }
            public string PresetName { get; set; }
            public int Speed { get; set; }
            /// <summary>
            /// Builds a one-line description of all six fields for diagnostics. A null PresetName
            /// is concatenated as empty text.
            /// </summary>
            public override string ToString()
            {
                String message = "Camera ID:" + this.CameraID.ToString() +
                        ", Direction :" + this.Direction.ToString() +
                        ", Enable :" + this.Enable.ToString() +
                        ", Preset :" + this.Preset.ToString() +
                        ", Preser name :" + this.PresetName +
                        ", Speed :" + this.Speed.ToString();
                return message;
            }
        }

        /// <summary>
        /// Entry stored in comboBox1. The combo box shows each entry through ToString, and
        /// comboBox1_SelectedIndexChanged casts SelectedItem back to this type.
        /// </summary>
        private class PresetItem
        {
            public int PresetNumber { get; set; }
            public string PresetName { get; set; }
            public PresetItem(int number, string name)
            {
                this.PresetNumber = number;
                this.PresetName = name;
            }
            public override string ToString()
            {
                // Pads the number to two digits. For example, 3 and "Gate" give "03 - Gate", while
                // 12 stays "12 - ...".
                string message = this.PresetNumber.ToString().PadLeft(2, '0') + " - " + this.PresetName;
                return message;
            }
        }

        /// <summary>
        /// EventHandler for direction PTZ control
        /// </summary>
        public event EventHandler<DirectionChangedEventArgs> DirectionChange;

        /// <summary>
        /// These values must equal the Name strings assigned in InitializeComponent, because
        /// SetImage switches on picture_box.Name. If a renamed control no longer matches, it falls
        /// into the default branch and is treated as a preset whose number GetSuffix parses as -1.
        /// </summary>
        private const string DIRECTION_NW = "pictureBox_NW";
        private const string DIRECTION_N = "pictureBox_N";
        private const string DIRECTION_NE = "pictureBox_NE";
        private const string DIRECTION_W = "pictureBox_W";
        private const string DIRECTION_E = "pictureBox_E";
        private const string DIRECTION_SW = "pictureBox_SW";
        private const string DIRECTION_S = "pictureBox_S";
        private const string DIRECTION_SE = "pictureBox_SE";
        private const string DIRECTION_ZoomPlus = "pictureBox_ZoomPlus";
        private const string DIRECTION_ZoomMinus = "pictureBox_ZoomMinus";
        private const string DIRECTION_FocusPlus = "pictureBox_FocusPlus";
        private const string DIRECTION_FocusMinus = "pictureBox_FocusMinus";
        /// <summary>
        /// Subfolder of the application's startup directory that SetImage searches for the button
        /// GIF files.
        /// </summary>
        private string FOLDER_IMAGES = "images";

        /// <summary>
        /// Cleared by pictureBox_MouseDown while it moves the combo selection. This stops
        /// comboBox1_SelectedIndexChanged from raising a second preset event for the same press.
        /// </summary>
        private bool _trigger_selectedindex_changed = true;
        /// <summary>
        /// Built in the constructor before the first SetImage call. SetImage combines it with each
        /// file name, so images must not be set before this field is assigned.
        /// </summary>
        private string _source_path = string.Empty;
        /// <summary>
        /// Stays -1 until the constructor runs UpdateCameraInfo, and is copied into every event
        /// raised by this form.
        /// </summary>
        private int _camera_id = -1;
        /// <summary>
        /// Mirror of the presets in comboBox1, keyed by preset number. The mouse handlers use it to
        /// attach a PresetName when a preset button's number is known.
        /// </summary>
        private Dictionary<int, string> _preset_names = new Dictionary<int, string> ();

        public FormPTZControl(int camera_id, string camera_name)
        {
            InitializeComponent();

            this.UpdateCameraInfo(camera_id, camera_name);
            this._source_path = System.IO.Path.Combine(System.Windows.Forms.Application.StartupPath, this.FOLDER_IMAGES);

            // DropDownList stops free text entry, so SelectedItem is always one of the added boxed
            // ints. The (int) casts on SelectedItem in the event handlers rely on this.
            this.comboBoxSpeed.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxSpeed.Enabled = false;

            this.comboBox1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            // Stays disabled until UpdatePresets adds at least one entry. The selection handler
            // ignores changes while the combo is disabled.
            this.comboBox1.Enabled = false;
            this.comboBox1.SelectedIndexChanged += new EventHandler(comboBox1_SelectedIndexChanged);

            // All twelve movement buttons share one press/release handler pair, which tells them
            // apart only by the control's Name.
            this.pictureBox_NW.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pictureBox_MouseDown);
            this.pictureBox_N.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pictureBox_MouseDown);
            this.pictureBox_NE.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pictureBox_MouseDown);
            this.pictureBox_W.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pictureBox_MouseDown);
            this.pictureBox_E.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pictureBox_MouseDown);
            this.pictureBox_SW.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pictureBox_MouseDown);
            this.pictureBox_S.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pictureBox_MouseDown);
            this.pictureBox_SE.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pictureBox_MouseDown);
            this.pictureBox_ZoomPlus.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pictureBox_MouseDown);
            this.pictureBox_ZoomMinus.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pictureBox_MouseDown);
            this.pictureBox_FocusPlus.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pictureBox_MouseDown);
            this.pictureBox_FocusMinus.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pictureBox_MouseDown);

            this.pictureBox_NW.MouseUp += new System.Windows.Forms.MouseEventHandler(this.pictureBox_MouseUp);
            this.pictureBox_N.MouseUp += new System.Windows.Forms.MouseEventHandler(this.pictureBox_MouseUp);
            this.pictureBox_NE.MouseUp += new System.Windows.Forms.MouseEventHandler(this.pictureBox_MouseUp);
            this.pictureBox_W.MouseUp += new System.Windows.Forms.MouseEventHandler(this.pictureBox_MouseUp);
            this.pictureBox_E.MouseUp += new System.Windows.Forms.MouseEventHandler(this.pictureBox_MouseUp);
            this.pictureBox_SW.MouseUp += new System.Windows.Forms.MouseEventHandler(this.pictureBox_MouseUp);
            this.pictureBox_S.MouseUp += new System.Windows.Forms.MouseEventHandler(this.pictureBox_MouseUp);
            this.pictureBox_SE.MouseUp += new System.Windows.Forms.MouseEventHandler(this.pictureBox_MouseUp);
            this.pictureBox_ZoomPlus.MouseUp += new System.Windows.Forms.MouseEventHandler(this.pictureBox_MouseUp);
            this.pictureBox_ZoomMinus.MouseUp += new System.Windows.Forms.MouseEventHandler(this.pictureBox_MouseUp);
            this.pictureBox_FocusPlus.MouseUp += new System.Windows.Forms.MouseEventHandler(this.pictureBox_MouseUp);
            this.pictureBox_FocusMinus.MouseUp += new System.Windows.Forms.MouseEventHandler(this.pictureBox_MouseUp);

            // The ten preset buttons use the same handlers. The number after the underscore in
            // each Name is the preset number sent in events.
            this.pictureBox_1.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pictureBox_MouseDown);
            this.pictureBox_2.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pictureBox_MouseDown);
            this.pictureBox_3.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pictureBox_MouseDown);
            this.pictureBox_4.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pictureBox_MouseDown);
            this.pictureBox_5.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pictureBox_MouseDown);
            this.pictureBox_6.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pictureBox_MouseDown);
            this.pictureBox_7.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pictureBox_MouseDown);
            this.pictureBox_8.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pictureBox_MouseDown);
            this.pictureBox_9.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pictureBox_MouseDown);
            this.pictureBox_10.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pictureBox_MouseDown);

            this.pictureBox_1.MouseUp += new System.Windows.Forms.MouseEventHandler(this.pictureBox_MouseUp);
            this.pictureBox_2.MouseUp += new System.Windows.Forms.MouseEventHandler(this.pictureBox_MouseUp);
            this.pictureBox_3.MouseUp += new System.Windows.Forms.MouseEventHandler(this.pictureBox_MouseUp);
            this.pictureBox_4.MouseUp += new System.Windows.Forms.MouseEventHandler(this.pictureBox_MouseUp);
            this.pictureBox_5.MouseUp += new System.Windows.Forms.MouseEventHandler(this.pictureBox_MouseUp);
            this.pictureBox_6.MouseUp += new System.Windows.Forms.MouseEventHandler(this.pictureBox_MouseUp);
            this.pictureBox_7.MouseUp += new System.Windows.Forms.MouseEventHandler(this.pictureBox_MouseUp);
            this.pictureBox_8.MouseUp += new System.Windows.Forms.MouseEventHandler(this.pictureBox_MouseUp);
            this.pictureBox_9.MouseUp += new System.Windows.Forms.MouseEventHandler(this.pictureBox_MouseUp);
            this.pictureBox_10.MouseUp += new System.Windows.Forms.MouseEventHandler(this.pictureBox_MouseUp);

            // Draws the released image on every button. The returned direction is not needed here.
            this.SetImage(this.pictureBox_NW, true);
            this.SetImage(this.pictureBox_N, true);
            this.SetImage(this.pictureBox_NE, true);
            this.SetImage(this.pictureBox_W, true);
            this.SetImage(this.pictureBox_E, true);
            this.SetImage(this.pictureBox_SW, true);
            this.SetImage(this.pictureBox_S, true);
            this.SetImage(this.pictureBox_SE, true);
            this.SetImage(this.pictureBox_ZoomPlus, true);
            this.SetImage(this.pictureBox_ZoomMinus, true);
            this.SetImage(this.pictureBox_FocusPlus, true);
            this.SetImage(this.pictureBox_FocusMinus, true);
            this.SetImage(this.pictureBox_1, true);
            this.SetImage(this.pictureBox_2, true);
            this.SetImage(this.pictureBox_3, true);
            this.SetImage(this.pictureBox_4, true);
            this.SetImage(this.pictureBox_5, true);
            this.SetImage(this.pictureBox_6, true);
            this.SetImage(this.pictureBox_7, true);
            this.SetImage(this.pictureBox_8, true);
            this.SetImage(this.pictureBox_9, true);
            this.SetImage(this.pictureBox_10, true);
        }
        /// <summary>
        /// Update camera information
        /// </summary>
        /// <param name="camera_id">Camera id</param>
        /// <param name="camera_name">Camera name</param>
        public void UpdateCameraInfo(int camera_id, string camera_name)
        {
            this._camera_id = camera_id;
            // A null, empty or whitespace-only name falls back to the default title.
            if (!string.IsNullOrWhiteSpace(camera_name))
            {
                this.Text = camera_name;
            }
            else
            {
                this.Text = "PTZ Control";
            }
        }
        /// <summary>
        /// Update PTZ preset information
        /// </summary>
        /// <param name="preset_names">Key is preset number (0~n), value is preset display name</param>
        public void UpdatePresets(Dictionary<int, string> preset_names)
        {
            // Disabling first makes the selection handler ignore the index changes caused by
            // clearing and refilling the list.
            this.comboBox1.Enabled = false;
            this.comboBox1.Items.Clear();
            // Cleared together with the combo items so the lookup and the list always hold the
            // same presets.
            this._preset_names.Clear();

            // Adds presets in ascending key order, so for example keys 5, 1, 3 appear as 01, 03,
            // 05. A null dictionary makes OrderBy throw ArgumentNullException.
            foreach (KeyValuePair<int, string> item in preset_names.OrderBy(p => p.Key))
            {
                this._preset_names[item.Key] = item.Value;
                this.comboBox1.Items.Add(new PresetItem(item.Key, item.Value));
            }

            // An empty dictionary leaves the combo empty and disabled.
            if (this.comboBox1.Items.Count > 0)
            {
                this.comboBox1.DropDownWidth = this.DropDownWidth(this.comboBox1);
                // Selecting index 0 while the combo is still disabled fires SelectedIndexChanged,
                // but the handler's Enabled check blocks the event. Loading presets therefore
                // sends no preset command.
                this.comboBox1.SelectedIndex = 0;
                this.comboBox1.Enabled = true;
            }
        }
        /// <summary>
        /// Update PTZ speed info
        /// </summary>
        /// <param name="minimum">Mininum value</param>
        /// <param name="maximum">Maximum value</param>
        /// <param name="default_value">Default value</param>
        public void UpdateSpeed(int minimum, int maximum, int default_value)
        {
            // A range with maximum not above minimum, for example 5 to 5, disables the combo.
            // Events then leave Speed at 0.
            if (maximum > minimum)
            {
                this.comboBoxSpeed.Enabled = true;

                this.comboBoxSpeed.Items.Clear();
                // Adds every integer from minimum to maximum inclusive. For example, 1 and 5 give
                // the items 1, 2, 3, 4, 5.
                for (int i = minimum; i <= maximum; i++)
                {
                    this.comboBoxSpeed.Items.Add(i);
                }

                // SelectedItem finds the boxed int by equality. For example, a default of 3 in the
                // range 1–5 selects 3, while a default of 9 falls back to index 0, which is the
                // minimum value.
                if (default_value >= minimum && default_value <= maximum)
                {
                    this.comboBoxSpeed.SelectedItem = default_value;
                }
                else
                {
                    this.comboBoxSpeed.SelectedIndex = 0;
                }
            }
            else
            {
                this.comboBoxSpeed.Enabled = false;
            }
        }
        /// <summary>
        /// Dyamically set dropdown width by maximum size
        /// </summary>
        /// <param name="myCombo"></param>
        /// <returns></returns>
        private int DropDownWidth(System.Windows.Forms.ComboBox myCombo)
        {
            // Measures each item's ToString text in the combo's font and keeps the widest result.
            // An empty list returns 0, but UpdatePresets calls this only when there are items.
            int maxWidth = 0;
            int temp = 0;
            foreach (object obj in myCombo.Items)
            {
                temp = System.Windows.Forms.TextRenderer.MeasureText(obj.ToString(), myCombo.Font).Width;
                if (temp > maxWidth)
                {
                    maxWidth = temp;
                }
            }
            return maxWidth;
        }

        private void comboBox1_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Nothing is raised when there are no subscribers, or while pictureBox_MouseDown is
            // syncing the selection.
            if (this.DirectionChange != null && this._trigger_selectedindex_changed)
            {
                // The Enabled check filters out the index changes fired while UpdatePresets clears
                // and refills the list.
                if (this.comboBox1.SelectedItem != null && this.comboBox1.Enabled)
                {
                    PresetItem item = (PresetItem)this.comboBox1.SelectedItem;
                    DirectionChangedEventArgs args = new DirectionChangedEventArgs();
                    args.CameraID = this._camera_id;
                    args.Direction = PTZDirection.Preset;
                    // A choice from the list is sent only as a single Enable true event. No
                    // release event follows, unlike the preset buttons.
                    args.Enable = true;
                    args.Preset = item.PresetNumber;
                    args.PresetName = item.PresetName;
                    if (this.comboBoxSpeed.Enabled)
                    {
                        // This cast assumes UpdateSpeed has filled the combo with ints and
                        // selected one.
                        args.Speed = (int)this.comboBoxSpeed.SelectedItem;
                    }
                    this.DirectionChange(this, args);
                }
                    
            }
        }

        private void pictureBox_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // The cast holds because this handler is attached only to PictureBox controls in the
            // constructor.
            System.Windows.Forms.PictureBox pb = (System.Windows.Forms.PictureBox)sender;
            // Shows the pressed image and gets the direction from the control's Name. None means
            // the Name fits no known pattern, and then no event is raised.
            PTZDirection direction = this.SetImage(pb, false);
            if (direction != PTZDirection.None)
            {
                // Parses the preset number from the Name suffix, for example "pictureBox_7" gives
                // 7. Non-preset buttons use -1.
                int preset = direction == PTZDirection.Preset ? this.GetSuffix(pb.Name, '_') : -1;
                if (direction == PTZDirection.Preset)
                {
                    // The loop selects the list entry with the same number. If no entry has that
                    // number, the selection is unchanged. The flag is restored afterwards so later
                    // list choices raise events again.
                    this._trigger_selectedindex_changed = false;
                    foreach (PresetItem item in this.comboBox1.Items)
                    {
                        if (item.PresetNumber == preset)
                        {
                            this.comboBox1.SelectedItem = item;
                            break;
                        }
                    }
                    this._trigger_selectedindex_changed = true;
                }

                if (this.DirectionChange != null)
                {
                    DirectionChangedEventArgs args = new DirectionChangedEventArgs();
                    args.CameraID = this._camera_id;
                    args.Direction = direction;
                    args.Enable = true; 
                    args.Preset = preset;
                    // When the number is not in _preset_names, PresetName stays null.
                    if (direction == PTZDirection.Preset && this._preset_names.ContainsKey(preset))
                    {
                        args.PresetName = this._preset_names[preset];
                    }
                    if (this.comboBoxSpeed.Enabled)
                    {
                        args.Speed = (int)this.comboBoxSpeed.SelectedItem;
                    }
                    this.DirectionChange(this, args);
                }
            }
        }

        /// <summary>
        /// Mirrors pictureBox_MouseDown with Enable false and restores the released image. It does
        /// not change the combo selection.
        /// </summary>
        private void pictureBox_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            System.Windows.Forms.PictureBox pb = (System.Windows.Forms.PictureBox)sender;
            // Returns None for an unrecognised Name, in which case no release event is raised.
            PTZDirection direction = this.SetImage(pb, true);
            if (direction != PTZDirection.None)
            {
                DirectionChangedEventArgs args = new DirectionChangedEventArgs();
                args.CameraID = this._camera_id;
                args.Direction = direction;
                args.Enable = false;
                args.Preset = direction == PTZDirection.Preset ? this.GetSuffix(pb.Name, '_') : -1;
                if (direction == PTZDirection.Preset && this._preset_names.ContainsKey(args.Preset))
                {
                    args.PresetName = this._preset_names[args.Preset];
                }
                if (this.comboBoxSpeed.Enabled)
                {
                    args.Speed = (int)this.comboBoxSpeed.SelectedItem;
                }
                if (this.DirectionChange != null)
                {
                    this.DirectionChange(this, args);
                }
            }
        }

        /// <summary>
        /// Builds the image file name from the control's Name: a prefix, then "_d" when pressed,
        /// then ".gif". For example, pictureBox_NE pressed gives "ne_d.gif" and pictureBox_3
        /// released gives "cam3.gif". Zoom and focus share the plus and minus images.
        /// </summary>
        private PTZDirection SetImage(System.Windows.Forms.PictureBox picture_box, bool up)
        {
            string mode = string.Empty;
            string ext = ".gif";
            string resource_name = string.Empty;
            PTZDirection direction = PTZDirection.None;
            if (!up)
            {
                mode = "_d";
            }

            switch (picture_box.Name)
            {
                case FormPTZControl.DIRECTION_NW:
                    resource_name = "nw" + mode + ext;
                    direction = PTZDirection.NorthWest;
                    break;
                case FormPTZControl.DIRECTION_N:
                    resource_name = "nn" + mode + ext;
                    direction = PTZDirection.North;
                    break;
                case FormPTZControl.DIRECTION_NE:
                    resource_name = "ne" + mode + ext;
                    direction = PTZDirection.NorthEast;
                    break;
                case FormPTZControl.DIRECTION_W:
                    resource_name = "ww" + mode + ext;
                    direction = PTZDirection.West;
                    break;
                case FormPTZControl.DIRECTION_E:
                    resource_name = "ee" + mode + ext;
                    direction = PTZDirection.East;
                    break;
                case FormPTZControl.DIRECTION_SW:
                    resource_name = "sw" + mode + ext;
                    direction = PTZDirection.SouthWest;
                    break;
                case FormPTZControl.DIRECTION_S:
                    resource_name = "ss" + mode + ext;
                    direction = PTZDirection.South;
                    break;
                case FormPTZControl.DIRECTION_SE:
                    resource_name = "se" + mode + ext;
                    direction = PTZDirection.SouthEast;
                    break;
                case FormPTZControl.DIRECTION_ZoomPlus:
                    resource_name = "plus" + mode + ext;
                    direction = PTZDirection.ZoomIn;
                    break;
                case FormPTZControl.DIRECTION_ZoomMinus:
                    resource_name = "minus" + mode + ext;
                    direction = PTZDirection.ZoomOut;
                    break;
                case FormPTZControl.DIRECTION_FocusPlus:
                    resource_name = "plus" + mode + ext;
                    direction = PTZDirection.FocusIn;
                    break;
                case FormPTZControl.DIRECTION_FocusMinus:
                    resource_name = "minus" + mode + ext;
                    direction = PTZDirection.FocusOut;
                    break;
                default:
                    // Any other Name with exactly one underscore counts as a preset, for example
                    // "pictureBox_10" maps to "cam10". Names with no underscore or with more than
                    // one get None and keep their current image.
                    string[] names = picture_box.Name.Split('_');
                    if (names.Length == 2)
                    {
                        resource_name = "cam" + names[1] + mode + ext;
                        direction = PTZDirection.Preset;
                    }
                    break;
            }
            if (!String.IsNullOrEmpty(resource_name))
            {
                // A missing file gives a black background instead of an image. The direction is
                // still returned, so the event is raised anyway.
                if (System.IO.File.Exists(System.IO.Path.Combine(this._source_path, resource_name)))
                {
                    // Loads the file from disk each time a button is pressed or released.
                    picture_box.BackgroundImage = System.Drawing.Image.FromFile(System.IO.Path.Combine(this._source_path, resource_name));
                    picture_box.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
                }
                else
                {
                    picture_box.BackColor = System.Drawing.Color.Black;
                }
            }
            return direction;
        }

        /// <summary>
        /// Returns the integer after the delimiter, or -1 when the name does not split into exactly
        /// two parts or the second part is not a number. For example, "pictureBox_10" gives 10,
        /// while "pictureBox_N" makes Convert throw and gives -1.
        /// </summary>
        private int GetSuffix(string name, char delimiter)
        {
            int suffix = -1;
            string[] names = name.Split(delimiter);
            if (names.Length == 2)
            {
                try
                {
                    suffix = Convert.ToInt32(names[1]);
                }
                catch (Exception)
                {
                    suffix = -1;
                }
            }
            return suffix;
        }

        /// <summary>
        /// Raises a Setup event with Preset -1 and an empty name. The form edits no preset names
        /// itself; any follow-up is left to the subscriber.
        /// </summary>
        private void buttonEditPresetName_Click(object sender, EventArgs e)
        {
            DirectionChangedEventArgs args = new DirectionChangedEventArgs();
            args.CameraID = this._camera_id;
            args.Direction = PTZDirection.Setup;
            args.Enable = true;
            args.Preset = -1;
            args.PresetName = string.Empty;
            if (this.comboBoxSpeed.Enabled)
            {
                // The speed is attached here too, so a subscriber receives the same fields as for
                // movement events.
                args.Speed = (int)this.comboBoxSpeed.SelectedItem;
            }
            // With no subscribers, clicking the button does nothing.
            if (this.DirectionChange != null)
            {
                this.DirectionChange(this, args);
            }
        }
    }
}
