/*
 * Lets the user review, rename and delete the PTZ presets of one capture device. The caller must
 * set PTZControllerUIHelper and Device before the window loads, because Loaded reads both at once.
 * Presets are read through the helper, sorted by number into PresetsDisplay rows and bound to the
 * combo box, and picking a row copies its number and name into the text boxes. Delete and rename
 * change the Presets dictionary, write it back with SavePresets, then reread everything through
 * LoadPresetsIntoUI, so the combo shows what the helper returns. An empty preset list closes the
 * window after a message.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows;

namespace ValriRen.NVR.UI.PTZ
{
    public partial class WindowPTZSetup : Window
    {
        public IPTZControllerUIHelper PTZControllerUIHelper { get; set; }
        public DeviceDiscovery.CaptureDevice Device { get; set; }
        /// <summary>
        /// Maps preset number to name, as last returned by LoadPresets; edits are made here and
        /// then saved whole.
        /// </summary>
        public Dictionary<int, string> Presets { get; set; }
        /// <summary>
        /// Set to true before any delete or rename is sent to the helper and never reset by this
        /// class, so the caller can tell whether anything was written.
        /// </summary>
        public bool ChangesMade { get; set; }
        public WindowPTZSetup()
        {
            InitializeComponent();
            ChangesMade = false;
            Presets = new Dictionary<int, string>();
            Loaded += new RoutedEventHandler(WindowPTZSetup_Loaded);
        }
        private void WindowPTZSetup_Loaded(object sender, RoutedEventArgs e)
        {
            // Replaces the empty dictionary from the constructor; rows are ordered by preset
            // number, so keys 5, 1, 3 are listed as 1, 3, 5.
            Presets = PTZControllerUIHelper.LoadPresets(Device);
            if (Presets.Count > 0)
            {
                var items_source = new List<UI.ClientServerCommon.PresetsDisplay>();
                foreach (var pair in Presets.OrderBy(p => p.Key))
                {
                    var item = new UI.ClientServerCommon.PresetsDisplay();
                    item.PresetNumber = pair.Key;
                    item.PresetName = pair.Value;
                    items_source.Add(item);
                }
                comboBoxPresets.DataContext = items_source;
                if (comboBoxPresets.Items.Count > 0)
                {
                    // Selecting the first row raises SelectionChanged, which fills the number and
                    // name boxes.
                    comboBoxPresets.SelectedIndex = 0;
                }
            }
            else
            {
                // With no presets there is nothing to edit, so the window closes right after the
                // message.
                System.Windows.Forms.MessageBox.Show("No Presets Found", "Failure", System.Windows.Forms.MessageBoxButtons.OK);
                Close();
            }
        }
        /// <summary>
        /// Rereads presets after a change and rebuilds the combo rows; when selected_name exactly
        /// matches a row's name, that row is selected in place of the first, so a renamed preset
        /// stays selected.
        /// </summary>
        private void LoadPresetsIntoUI(string selected_name = "")
        {
            Presets = PTZControllerUIHelper.LoadPresets(Device);
            if (Presets.Count > 0)
            {
                // Cleared first so the boxes show only what the new selection puts back.
                textBoxPresetName.Text = string.Empty;
                textBoxPresetNumber.Text = string.Empty;
                var items_source = new List<UI.ClientServerCommon.PresetsDisplay>();
                foreach (var pair in Presets.OrderBy(p => p.Key))
                {
                    var item = new UI.ClientServerCommon.PresetsDisplay();
                    item.PresetNumber = pair.Key;
                    item.PresetName = pair.Value;
                    items_source.Add(item);
                }
                comboBoxPresets.DataContext = items_source;
                if (comboBoxPresets.Items.Count > 0)
                {
                    comboBoxPresets.SelectedIndex = 0;
                    if (!string.IsNullOrWhiteSpace(selected_name))
                    {
                        UI.ClientServerCommon.PresetsDisplay item = null;
                        foreach (UI.ClientServerCommon.PresetsDisplay a in comboBoxPresets.Items)
                        {
                            if (a.PresetName == selected_name)
                            {
                                item = a;
                                break;
                            }
                        }
                        if (item != null)
                        {
                            comboBoxPresets.SelectedItem = item;
                        }
                    }
                }
            }
            else
            {
                // Deleting the last preset ends here, so the window closes itself.
                System.Windows.Forms.MessageBox.Show("No Presets Found", "Failure", System.Windows.Forms.MessageBoxButtons.OK);
                Close();
            }
        }
        private void comboBoxPresets_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (comboBoxPresets.SelectedItem != null)
            {
                textBoxPresetNumber.Text = ((UI.ClientServerCommon.PresetsDisplay)comboBoxPresets.SelectedItem).PresetNumber.ToString();
                textBoxPresetName.Text = ((UI.ClientServerCommon.PresetsDisplay)comboBoxPresets.SelectedItem).PresetName.ToString();
            }
        }
        /// <summary>
        /// Asks for confirmation, removes the preset on the device, drops it from the dictionary,
        /// saves the rest and reloads; the key is the selected row's number, not the number text
        /// box.
        /// </summary>
        private void buttonDelete_Click(object sender, RoutedEventArgs e)
        {
            if (comboBoxPresets.SelectedItem != null)
            {
                var item = (UI.ClientServerCommon.PresetsDisplay)comboBoxPresets.SelectedItem;
                var result = System.Windows.Forms.MessageBox.Show("Delete Preset " + item.PresetNumber.ToString() + " - " + item.PresetName, "Confirm", System.Windows.Forms.MessageBoxButtons.YesNo);
                if (result == System.Windows.Forms.DialogResult.Yes)
                {
                    ChangesMade = true;
                    PTZControllerUIHelper.DeletePreset(Device, item.PresetNumber);
                    Presets.Remove(item.PresetNumber);
                    PTZControllerUIHelper.SavePresets(Device, Presets);
                    LoadPresetsIntoUI();
                }
            }
        }
        private void buttonRename_Click(object sender, RoutedEventArgs e)
        {
            // Needs a selected row and a non-blank name; a name equal to the current one after
            // trimming asks nothing and saves nothing.
            if (comboBoxPresets.SelectedItem != null && !string.IsNullOrWhiteSpace(textBoxPresetName.Text))
            {
                var item = (UI.ClientServerCommon.PresetsDisplay)comboBoxPresets.SelectedItem;
                if (item.PresetName != textBoxPresetName.Text.Trim())
                {
                    var result = System.Windows.Forms.MessageBox.Show("Rename Preset " + item.PresetNumber.ToString() + " - " + item.PresetName + Environment.NewLine + "To : " + textBoxPresetName.Text.Trim() + " ?", "Confirm", System.Windows.Forms.MessageBoxButtons.YesNo);
                    if (result == System.Windows.Forms.DialogResult.Yes)
                    {
                        ChangesMade = true;
                        Presets[item.PresetNumber] = textBoxPresetName.Text;
                        PTZControllerUIHelper.SavePresets(Device, Presets);
                        // The reload selects the row whose name matches the text just saved.
                        LoadPresetsIntoUI(textBoxPresetName.Text);
                    }
                }
            }
        }
        private void buttonExit_Click(object sender, RoutedEventArgs e)
        {
            // Closes with a false result even after changes were saved, so callers read
            // ChangesMade rather than the result.
            DialogResult = false;
        }
    }
}
