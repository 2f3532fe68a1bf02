/*
 * Hosts the WinForms PTZ control form for one capture device and turns its button events into
 * calls on the IPTZControllerUIHelper. The constructor labels the form with the device's ID and
 * camera name and subscribes to its events. Show reparents the form under a WPF owner, starts a
 * session through the helper, and only then shows the form with the helper's speed range. Pressing
 * a button moves, zooms, focuses or opens setup, and releasing it stops motion. Setup dialogs edit
 * presets, which are saved through the helper and pushed back into the form; PTZControllerUIHelper
 * must be set before Show or any form event, since every handler dereferences it.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;
using ValriRen.NVR.DeviceDiscovery;

namespace ValriRen.NVR.UI.PTZ
{
    /// <summary>
    /// UI wrapper around the PTZ Controller
    /// </summary>
    public class PTZController
    {
        private CaptureDevice _device;

        /// <summary>
        /// Handles the Setup Event
        /// </summary>
        public event EventHandler<SetupPTZDeviceEventArgs> SetupPTZDevice;

        /// <summary>
        /// Win32 call that makes the WinForms control form a child of the WPF owner window's
        /// handle.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SetParent", SetLastError = true)]
        static extern IntPtr SetParent(IntPtr hWndChild, IntPtr hWndNewParent);
        /// <summary>
        /// Map from preset number to name, last pushed to the form; custom presets are added here
        /// before the map is saved.
        /// </summary>
        Dictionary<int, string> _presets = new Dictionary<int, string>();
        /// <summary>
        /// Created with placeholder ID -1 and no name, which the constructor replaces with the
        /// device's values. Close sets this field to null.
        /// </summary>
        FormPTZControl _fptz = new FormPTZControl((int)-1, String.Empty);

        /// <summary>
        /// The UIHelper for the current PTZ Session
        /// </summary>
        public IPTZControllerUIHelper PTZControllerUIHelper { get; set; }

        /// <summary>
        /// The device controlled by this session
        /// </summary>
        public CaptureDevice Device { get { return _device; } }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="device"></param>
        public PTZController(CaptureDevice device)
        {
            _device = device;

            // The camera name defaults to an empty string when the device has no such property.
            _fptz.UpdateCameraInfo(device.ID, device.Properties.Get<string>(new Constants().VIDEOCAPTURE.DEVICE.PROPERTIES.CAMERA_NAME, String.Empty));

            _fptz.DirectionChange += _fptz_DirectionChange;
            _fptz.FormClosed += _fptz_FormClosed;
        }

        private void _fptz_FormClosed(object sender, System.Windows.Forms.FormClosedEventArgs e)
        {
            // Closing the form by any route, including Close, ends the device session through the
            // helper.
            PTZControllerUIHelper.EndSession(_device);
        }

        #region DirectionChange
        /// <summary>
        /// Enable true means a button was pressed, and false means it was released. A press is
        /// routed by direction: the eight compass directions go to MoveContinous, zoom and focus go
        /// to their own helper calls, Setup opens the setup dialogs, and Preset goes to GotoPreset.
        /// </summary>
        void _fptz_DirectionChange(object sender, FormPTZControl.DirectionChangedEventArgs e)
        {
            if (e.Enable)
            {
                System.Diagnostics.Debug.WriteLine(e.Direction.ToString());

                switch (e.Direction)
                {
                    case PTZCommands.PTZDirection.North:
                        PTZControllerUIHelper.MoveContinous(_device, e.Direction, e.Speed);
                        break;
                    case PTZCommands.PTZDirection.NorthEast:
                        PTZControllerUIHelper.MoveContinous(_device, e.Direction, e.Speed);
                        break;
                    case PTZCommands.PTZDirection.NorthWest:
                        PTZControllerUIHelper.MoveContinous(_device, e.Direction, e.Speed);
                        break;
                    case PTZCommands.PTZDirection.South:
                        PTZControllerUIHelper.MoveContinous(_device, e.Direction, e.Speed);
                        break;
                    case PTZCommands.PTZDirection.SouthEast:
                        PTZControllerUIHelper.MoveContinous(_device, e.Direction, e.Speed);
                        break;
                    case PTZCommands.PTZDirection.SouthWest:
                        PTZControllerUIHelper.MoveContinous(_device, e.Direction, e.Speed);
                        break;
                    case PTZCommands.PTZDirection.East:
                        PTZControllerUIHelper.MoveContinous(_device, e.Direction, e.Speed);
                        break;
                    case PTZCommands.PTZDirection.West:
                        PTZControllerUIHelper.MoveContinous(_device, e.Direction, e.Speed);
                        break;
                    // None sends nothing to the device.
                    case PTZCommands.PTZDirection.None:
                        break;
                    case PTZCommands.PTZDirection.ZoomIn:
                        PTZControllerUIHelper.ZoomContinous(_device, e.Direction, e.Speed);
                        break;
                    case PTZCommands.PTZDirection.ZoomOut:
                        PTZControllerUIHelper.ZoomContinous(_device, e.Direction, e.Speed);
                        break;
                    case PTZCommands.PTZDirection.FocusIn:
                        PTZControllerUIHelper.FocusContinous(_device, e.Direction, e.Speed);
                        break;
                    case PTZCommands.PTZDirection.FocusOut:
                        PTZControllerUIHelper.FocusContinous(_device, e.Direction, e.Speed);
                        break;
                    case PTZCommands.PTZDirection.Setup:
                        _DoSetupDialog(_device);
                        break;
                    case PTZCommands.PTZDirection.Preset:
                        PTZControllerUIHelper.GotoPreset(_device, e.Preset, e.PresetName, e.Speed);
                        System.Diagnostics.Debug.WriteLine(e.ToString());
                        break;
                }
            }
            else
            {
                // Releasing any button except Preset stops motion, so releasing a preset button
                // sends no stop.
                if (e.Direction != PTZCommands.PTZDirection.Preset)
                {
                    PTZControllerUIHelper.Stop(_device);
                }          
            }
        }

        /// <summary>
        /// First asks which kind of setup to run, and each dialog is centred over the control form
        /// and owned by it. Presets are saved and reloaded into the form only when the dialog was
        /// accepted. On the custom path they are also saved only when the helper returned a
        /// positive preset number.
        /// </summary>
        private void _DoSetupDialog(CaptureDevice device)
        {
            WindowPTZSetupPrompt prompt = new WindowPTZSetupPrompt();
                      
            CenterOverWinForm(prompt, GetWindowHandle(), GetWindowRectangle());


            bool result = prompt.ShowDialog().Value;

            if (result)
            {
                // Custom path: ask for a name, let the helper store a preset under it, and record
                // the number the helper returns.
                if (prompt.Selection == WindowPTZSetupPrompt.SELECTION_PRESET_CUSTOM)
                {
                    WindowSetPresetName preset_dlg = new WindowSetPresetName();
                    CenterOverWinForm(preset_dlg, GetWindowHandle(), GetWindowRectangle());
                    bool custom_preset = preset_dlg.ShowDialog().Value;

                    if (custom_preset)
                    {
                        int selection = PTZControllerUIHelper.SetPreset(device, preset_dlg.PresetName);
                        // A number of 0 or below leaves both the preset map and the saved presets
                        // untouched. For example, a returned 3 with the name Gate sets _presets[3]
                        // to Gate, replacing any earlier name for 3.
                        if (selection > 0)
                        {                       
                            _presets[selection] = preset_dlg.PresetName;
                            PTZControllerUIHelper.SavePresets(_device, _presets);
                            UpdatePresets(_presets);
                        }
                    }
                }
                // ONVIF path: the setup window edits presets through the same helper, and its full
                // edited map replaces the current one only if ChangesMade is set.
                if (prompt.Selection == WindowPTZSetupPrompt.SELECTION_PRESET_ONVIF)
                {
                    WindowPTZSetup setup = new WindowPTZSetup();
                    CenterOverWinForm(setup, GetWindowHandle(), GetWindowRectangle());
                    setup.Device = device;
                    setup.PTZControllerUIHelper = PTZControllerUIHelper;
                   
                    setup.ShowDialog();

                    if (setup.ChangesMade)
                    {
                        PTZControllerUIHelper.SavePresets(_device, setup.Presets);
                        UpdatePresets(setup.Presets);
                    }
                }
            }            
        }

        #endregion DirectionChange

        /// <summary>
        /// Show the PTZ Helper Window
        /// </summary>
        /// <param name="owner"></param>
        public void Show(Window owner)
        {
            // Wraps the WPF owner to obtain its Win32 handle.
            WindowInteropHelper helper = new WindowInteropHelper(owner);
  
            bool start = false;
             // Parenting happens before the session starts, so the form is attached even when the
             // connection fails and the error box is shown instead.
             SetParent(_fptz.Handle, helper.Handle);
            start = PTZControllerUIHelper.StartSession(_device);

            if (start)
            {
                // The speed range comes from the helper only after a successful start.
                _fptz.UpdateSpeed(PTZControllerUIHelper.GetMinimumSpeed(_device), PTZControllerUIHelper.GetMaximumSpeed(_device), PTZControllerUIHelper.GetDefaultSpeed(_device));
                _fptz.Show();
            }
            else
            {
                
                System.Windows.MessageBox.Show(owner, "Error Connecting To PTZ", "PTZ Error", MessageBoxButton.OK);
            }           
        }

        /// <summary>
        /// Close The PTZ Session
        /// </summary>
        public void Close()
        {      
           _fptz.Close();
            _fptz = null;
        }

        /// <summary>
        /// Retrieve the current state of the UI (open or closed)
        /// </summary>
        /// <returns></returns>
        public bool IsOpen()
        {
            // False after Close, which nulls the field, or once the form has been disposed, as
            // WinForms does when a shown form is closed.
            return (_fptz != null && !_fptz.IsDisposed);
        }

        /// <summary>
        /// Update the PTZ presets
        /// </summary>
        /// <param name="presets"></param>
        public void UpdatePresets(Dictionary<int, string> presets)
        {
            // Keeps the caller's dictionary itself, not a copy, so later custom presets are added
            // to that same object.
            _presets = presets;
            _fptz.UpdatePresets(presets);
        }

        #region Window Utilities

        /// <summary>
        /// Return a rectangle describing the loacation of the PTZ window
        /// </summary>
        /// <returns></returns>
        public Rect GetWindowRectangle()
        {
            // Position and size in the form's pixel coordinates as WinForms reports them;
            // CenterOverWinForm converts them to WPF units.
            Rect ret = new Rect(_fptz.Left, _fptz.Top, _fptz.Width, _fptz.Height);
            return ret;
        }

        /// <summary>
        /// Return the windows handle for the PTZ 
        /// </summary>
        /// <returns></returns>
        public IntPtr GetWindowHandle()
        {
            IntPtr ret = _fptz.Handle;
            return ret;
        }


        /// <summary>
        /// Passes a new speed range straight to the form without consulting the helper.
        /// </summary>
        public void UpdateSpeed(int minimum, int maximum, int default_value)
        {

            _fptz.UpdateSpeed(minimum, maximum, default_value);
        }

        /// <summary>
        /// Retargets the controller to another device and relabels the form; this call does not
        /// restart any session.
        /// </summary>
        public void UpdateCameraInfo(CaptureDevice device)
        {
            _device = device;
            _fptz.UpdateCameraInfo(device.ID, device.Properties.Get<string>(new Constants().VIDEOCAPTURE.DEVICE.PROPERTIES.CAMERA_NAME, String.Empty));
        }


        /// <summary>
        /// Center the current WPF window over the specified WinForms window
        /// </summary>
        /// <param name="window"></param>
        /// <param name="howner"></param>
        /// <param name="owner_rect"></param>
        private void CenterOverWinForm(Window window, IntPtr howner, Rect owner_rect)
        {
            // Gives the WPF window the form's handle as its owner and keeps it on top. Centring
            // waits for SourceInitialized because the window's HwndSource, which the DPI transform
            // needs, exists only from then on.
            var helper = new WindowInteropHelper(window);
            helper.Owner = howner;
            window.Topmost = true;

            window.SourceInitialized += (o, e) =>
            {
                var source = HwndSource.FromHwnd(helper.Handle);

                // Without an HwndSource the window keeps its default placement.
                if (source == null)
                {
                    return;
                }
                // TransformFromDevice maps device pixels to device-independent units. At 150%
                // scaling, a form at (300,200) sized 600x400 maps to origin (200,133.3) and size
                // 400x266.7. A 200x100 dialog then gets Left 200+(400-200)/2 = 300 and Top
                // 133.3+(266.7-100)/2 = 216.7.
                var ctm =   source.CompositionTarget.TransformFromDevice;

                var size = ctm.Transform(new Point(owner_rect.Width, owner_rect.Height));
                var origin = ctm.Transform(new Point(owner_rect.Left, owner_rect.Top));

                
                // Manual placement keeps a startup location from overriding the computed Left and
                // Top.
                window.WindowStartupLocation = WindowStartupLocation.Manual;
                window.Left = origin.X + (size.X - window.Width) / 2;
                window.Top = origin.Y + (size.Y - window.Height) / 2;
            };
        }

        #endregion Window Utilities

        /// <summary>
        /// Event data for a PTZ device setup request
        /// </summary>
        public class SetupPTZDeviceEventArgs : EventArgs
        {
            /// <summary>
            /// The device to set up
            /// </summary>
            public CaptureDevice Device { get; set; }

            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="device"></param>
            public SetupPTZDeviceEventArgs(CaptureDevice device)
            {
                Device = device; 
            }

        }
    }
}
