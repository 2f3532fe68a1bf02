using System;
using System.Collections.Generic;
using System.IO.Ports;
using ValriRen.NVR.DeviceDiscovery;
using ValriRen.NVR.UI.PTZ.RS485Protocols;
using ValriRen.WCF.Utilities;

namespace ValriRen.NVR.UI.PTZ
{
    /// <summary>
    /// Implements Pelco-D over RS-485 serial 
    /// used for control of a traditional PTZ camera or other RS485 compatible devices
    /// </summary>
    public class RS485PelcoDControl : IPTZProtocol
    {
        /// <summary>
        /// Null until PTZStartSession builds a port from the device's RS-485 settings, and null
        /// again after PTZEndSession.
        /// </summary>
        private System.IO.Ports.SerialPort sp;
        private Constants constants = new Constants();

        /// <summary>
        /// Default speed for Pan/Tilt
        /// </summary>
        public int DefaultSpeed { get { return _DefaultSpeed; } set { _DefaultSpeed = value; } }

        /// <summary>
        /// Minimum Speed for Pan/Tilt
        /// </summary>
        public int MinimumSpeed { get { return _MinimumSpeed; } set { _MinimumSpeed = value; } }

        /// <summary>
        /// Maximum Speed for Pan/Tilt
        /// </summary>
        public int MaximumSpeed { get { return _MaximumSpeed; } set { _MaximumSpeed = value; } }

        private PelcoD pelco = new PelcoD();
        /// <summary>
        /// Address of the last device commanded. Each move or preset call refreshes it. PTZStop has
        /// no device argument and sends its stop frame to whatever address is stored here.
        /// </summary>
        private uint addr = 1;

        /// <summary>
        /// Pan/tilt speed range 1 to 7 with a default of 5. The panel uses these values for its
        /// speed control.
        /// </summary>
        private int _MinimumSpeed = 1;
        private int _MaximumSpeed = 7;
        private int _DefaultSpeed = 5;

        /// <summary>
        /// Opens the com port
        /// </summary>
        /// <param name="device"></param>
        /// <param name="speed"></param>
        /// <returns></returns>
        public bool PTZStartSession(CaptureDevice device, float speed)
        {
            bool ret = false;

            // A speed of 0 closes and discards any existing port. The port is then rebuilt below
            // from the current configuration.
            if (speed == 0)
            {
                _Close();
            }

            if (sp == null)
            {
                // With no RS-485 configuration stored on the device, no port is created and the
                // call returns false.
                RS485Config config = device.Properties.GetPrivate<RS485Config>(constants.VIDEOCAPTURE.DEVICE.PROPERTIES.PTZ_PROTOCOL_CONFIG, null);
                if (config != null)
                {
                    // The port name is "COM" followed by the configured number, so a ComPort of 3
                    // opens "COM3".
                    sp = new SerialPort("COM" + config.ComPort, config.BaudRate, config.Parity, config.DataBits, config.StopBits);
                    ret = _Open();
                }
            }

            return (sp != null && ret);
        }

        /// <summary>
        /// Closes and disposes the port and clears the field. Calling it with no port does nothing.
        /// </summary>
        private void _Close()
        {
            if (sp != null)
            {
                 if (sp.IsOpen)
                     sp.Close();
                 sp.Dispose();
                 sp = null;
            }
        }

        /// <summary>
        /// Returns true if the port is already open or opens now. Any exception, including one from
        /// a null port, yields false instead of propagating.
        /// </summary>
        private bool _Open()
        {
            bool ret = false;

            try
            {
                ret = sp.IsOpen;

                if (!ret)
                {
                    sp.Open();
                    ret = true;
                }

            }
            catch (Exception)
            {

            }
            return ret;
        }

        /// <summary>
        /// Move the PTZ continously
        /// </summary>
        /// <param name="device"></param>
        /// <param name="direction"></param>
        /// <param name="speed"></param>
        public void MoveContinous(CaptureDevice device, PTZCommands.PTZDirection direction, PTZCommands.PTZDirection zoom, float speed)
        {
            // The result is not checked. If no session has created the port, this open and the
            // write below both fail inside their try blocks, so nothing is sent.
            _Open();

            // Read from the RS-485 config on every call, defaulting to 1 when the device has none.
            // Convert.ToUInt32 throws OverflowException for a negative address.
            addr = Convert.ToUInt32(device.Properties.GetPrivate<RS485Config>(constants.VIDEOCAPTURE.DEVICE.PROPERTIES.PTZ_PROTOCOL_CONFIG, new RS485Config()).Address);

            // Stays empty for None or any unlisted direction, and _SendData skips empty frames.
            byte[] command = new byte[0];

            switch (direction)
            {
                case PTZCommands.PTZDirection.North:
                    // Convert.ToUInt32 rounds a float speed to the nearest even integer at halves,
                    // so 4.5 sends 4 and 5.5 sends 6. A negative speed throws.
                    command = pelco.CameraTilt(addr, PelcoD.Tilt.Up, Convert.ToUInt32(speed));
                    break;
                case PTZCommands.PTZDirection.NorthEast:
                    command = pelco.CameraPanTilt(addr, PelcoD.Pan.Right, Convert.ToUInt32(speed), PelcoD.Tilt.Up, Convert.ToUInt32(speed));
                    break;
                case PTZCommands.PTZDirection.NorthWest:
                    command = pelco.CameraPanTilt(addr, PelcoD.Pan.Left, Convert.ToUInt32(speed), PelcoD.Tilt.Up, Convert.ToUInt32(speed));
                    break;
                case PTZCommands.PTZDirection.South:
                    command = pelco.CameraTilt(addr, PelcoD.Tilt.Down, Convert.ToUInt32(speed));
                    break;
                case PTZCommands.PTZDirection.SouthEast:
                    command = pelco.CameraPanTilt(addr, PelcoD.Pan.Right, Convert.ToUInt32(speed), PelcoD.Tilt.Down, Convert.ToUInt32(speed));
                    break;
                case PTZCommands.PTZDirection.SouthWest:
                    command = pelco.CameraPanTilt(addr, PelcoD.Pan.Left, Convert.ToUInt32(speed), PelcoD.Tilt.Down, Convert.ToUInt32(speed));
                    break;
                case PTZCommands.PTZDirection.East:
                    command = pelco.CameraPan(addr, PelcoD.Pan.Right, Convert.ToUInt32(speed));
                    break;
                case PTZCommands.PTZDirection.West:
                    command = pelco.CameraPan(addr, PelcoD.Pan.Left, Convert.ToUInt32(speed));
                    break;
            }

            // Only one frame is sent per call. When zoom names a zoom or focus action, its command
            // replaces any movement command built above.
            switch (zoom)
            {
                case PTZCommands.PTZDirection.ZoomIn:
                    command = pelco.CameraZoom(addr, PelcoD.Zoom.Tele);
                    break;
                case PTZCommands.PTZDirection.ZoomOut:
                    command = pelco.CameraZoom(addr, PelcoD.Zoom.Wide);
                    break;
                case PTZCommands.PTZDirection.FocusIn:
                    command = pelco.CameraFocus(addr, PelcoD.Focus.Near);
                    break;
                case PTZCommands.PTZDirection.FocusOut:
                    command = pelco.CameraFocus(addr, PelcoD.Focus.Far);
                    break;
            }

            _SendData(command);
        }

        /// <summary>
        /// Set a preset on the specified device
        /// </summary>
        /// <param name="device"></param>
        /// <param name="preset_number"></param>
        public void SetPreset(CaptureDevice device, int preset_number)
        {
            _Open();

            addr = Convert.ToUInt32( device.Properties.GetPrivate<RS485Config>(constants.VIDEOCAPTURE.DEVICE.PROPERTIES.PTZ_PROTOCOL_CONFIG, new RS485Config()).Address);

            // Convert.ToByte throws OverflowException unless the preset number is within 0 to 255.
            byte[] command = pelco.Preset(addr, Convert.ToByte(preset_number), PelcoD.PresetAction.Set);

            _SendData(command);
        }

        /// <summary>
        /// Go to a specific preset on the device
        /// </summary>
        /// <param name="device"></param>
        /// <param name="speed"></param>
        /// <param name="preset_number"></param>
        public void GotoPreset(CaptureDevice device, float speed, int preset_number)
        {
            _Open();

            addr = Convert.ToUInt32(device.Properties.GetPrivate<RS485Config>(constants.VIDEOCAPTURE.DEVICE.PROPERTIES.PTZ_PROTOCOL_CONFIG, new RS485Config()).Address);

            // The speed argument is not used for preset recall.
            byte[] command = pelco.Preset(addr, Convert.ToByte(preset_number), PelcoD.PresetAction.Goto);

            _SendData(command);
        }

        /// <summary>
        /// Not Used in this protocol
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
        public List<int> GetPresets(CaptureDevice device)
        {
            // Returns null, not an empty list, so callers must check for null before iterating.
            List<int> ret = null;
            return ret;
        }

        /// <summary>
        /// Not Used in this protocol
        /// </summary>
        /// <param name="device"></param>
        public void ClearAllPresets(CaptureDevice device)
        {

        }

        /// <summary>
        /// Not Used in this protocol
        /// </summary>
        /// <param name="device"></param>
        /// <param name="preset_number"></param>
        public void RemovePreset(CaptureDevice device, int preset_number)
        {

        }

        /// <summary>
        /// Stops any PTZ motion
        /// </summary>
        public void PTZStop()
        {
            _Open();

            byte[] command = pelco.CameraStop(addr);

            _SendData(command);
        }

        /// <summary>
        /// Writes the whole frame. Empty frames are skipped, and exceptions from Write are caught
        /// and not reported to the caller.
        /// </summary>
        private void _SendData(byte[] data)
        {
            if (data.Length > 0)
            {
                try
                {
                    sp.Write(data, 0, data.Length);
                }
                catch (Exception)
                {

                }
            }
        }

        /// <summary>
        /// Call a PTZ function with and return a result
        /// </summary>
        /// <typeparam name="TResult"></typeparam>
        /// <param name="codeBlock"></param>
        /// <param name="attempts"></param>
        /// <returns></returns>
        public ServiceResult<TResult> CallProcedure<TResult>(Func<IPTZProtocol, TResult> codeBlock, int attempts = 1)
        {
            ServiceResult<TResult> ret = null;

            return ret;
        }

        /// <summary>
        /// Call a PTZ function
        /// </summary>
        /// <param name="codeBlock"></param>
        /// <param name="attempts"></param>
        /// <returns></returns>
        public ServiceResult CallProcedure(Action<IPTZProtocol> codeBlock, int attempts = 1)
        {
            ServiceResult ret = null;

            return ret;
        }

        /// <summary>
        /// Ends The PTZ Session
        /// </summary>
        /// <param name="device"></param>
        public void PTZEndSession(CaptureDevice device)
        {
            // Releases the COM port. A later PTZStartSession builds a new port from the device
            // configuration.
            _Close();
        }
    }
}
