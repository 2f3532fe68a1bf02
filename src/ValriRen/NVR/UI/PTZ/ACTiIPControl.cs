/*
 * Drives ACTi PTZ cameras through a separate helper process, reached by a WCF client over a
 * service named ACTIOCX. Each operation builds a dictionary of string keys, binary-serializes it
 * and passes it to the helper's Command method along with a command name. PTZStartSession should
 * run first. It starts the helper if its window is missing, reads the device's protocol config and
 * selected stream, and opens a session keyed by device ID. MoveContinous records which kind of
 * move it sent so PTZStop can send STOP under the matching command. Most methods save the passed
 * device in _device, which PTZStop and PTZEndSession later read.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ValriRen.Utilities;

using ValriRen.NVR.DeviceDiscovery;
using static ValriRen.NVR.DeviceDiscovery.PTZCommands;

using ValriRen.WCF.Utilities;

namespace ValriRen.NVR.UI.PTZ
{
    public class ACTiIPControl : LoggingBase, IPTZProtocol
    {
        /// <summary>
        /// Setting MaximumMessageSize to int.MaxValue lifts the WCF size limit, so large serialized
        /// replies from the helper are not rejected.
        /// </summary>
        WCFClientHelper<IBasicServiceContract> _client = new WCFClientHelper<IBasicServiceContract>() {
            ServiceName = "ACTIOCX",
            MaximumMessageSize = int.MaxValue
        };
        /// <summary>
        /// Serializes requests and deserializes replies, so the helper must read and write the same
        /// binary dictionary format.
        /// </summary>
        ValriRen.Utilities.XML.Binary.Serialize serialize = new ValriRen.Utilities.XML.Binary.Serialize();

        Constants constants = new Constants();

        /// <summary>
        /// Command names go in the first argument of Command, with their casing kept exactly as
        /// written, uppercase for sessions and lowercase for moves.
        /// </summary>
        private string CMD_STARTSESSION = "STARTSESSION";
        private string CMD_ENDSESSION = "ENDSESSION";
        private string CMD_MOVE = "move";
        private string CMD_ZOOM = "zoom";
        private string CMD_FOCUS = "focus";
        private string CMD_PRESET = "preset";

        /// <summary>
        /// ID carries the device ID in every request, and result is the only key read back from a
        /// reply.
        /// </summary>
        private string DATAKEY_ID = "ID";
        private string DATAKEY_RESULT = "result";

        private string DATAKEY_HOST = "host";           // hostname/address
        private string DATAKEY_USERNAME = "username";   // rtsp user
        private string DATAKEY_PASSWORD = "password";   // rtsp password
        private string DATAKEY_CONTROLPORT = "controlport";
        private string DATAKEY_RTSPPORT = "rtspport";
        private string DATAKEY_VENDOR = "vendor";
        private string DATAKEY_PROTOCOL = "protocol";
        private string DATAKEY_ADDRESS = "address";

        private string DATAKEY_PANSPEED = "panspeed";
        private string DATAKEY_TILTSPEED = "tiltspeed";
        private string DATAKEY_CMD = "movecmd";
        private string DATAKEY_PRESET = "preset";

        /// <summary>
        /// Records the kind of the last recognized move, so PTZStop knows which command to send
        /// STOP under. It stays None until MoveContinous matches a direction, zoom or focus value.
        /// </summary>
        private enum MoveAction { Direction, Zoom, Focus, None }
        private MoveAction _last_action = MoveAction.None;

        /// <summary>
        /// The helper counts as running when a window with this exact title exists.
        /// </summary>
        private string WINDOW_NAME_ACTIOCX = "ACTi OCX Wrapper";

        /// <summary>
        /// PTZStop and PTZEndSession read the ID from here, so an earlier call must have set it.
        /// </summary>
        private CaptureDevice _device;

        /// <summary>
        /// The range defaults to 1 to 5 with 3 as default, but the methods here pass the caller's
        /// speed through without clamping it to these values.
        /// </summary>
        public int MinimumSpeed { get { return _MinimumSpeed; } set { _MinimumSpeed = value; } }
        private int _MinimumSpeed = 1;
        public int MaximumSpeed { get { return _MaximumSpeed; } set { _MaximumSpeed = value; } }
        private int _MaximumSpeed = 5;
        public int DefaultSpeed { get { return _DefaultSpeed; } set { _DefaultSpeed = value; } }
        private int _DefaultSpeed = 3;

        public ACTiIPControl()
        {
        }

        /// <summary>
        /// Starts the helper when its window is not found. It returns true if the helper was
        /// already running or was just started.
        /// </summary>
        private bool _EnsureOCXServerRunning()
        {
            // make sure that the server is running
            bool result = false;

            // The helper executable is expected next to the application's base directory.
            string exe_path = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ACTiOCXWrapper.exe");

            // check process if running
            ValriRen.Utilities.Windows windows = new ValriRen.Utilities.Windows();
            // A zero handle means no window with that title was found, which leads to a start
            // attempt.
            IntPtr ptr = windows.WindowExists(WINDOW_NAME_ACTIOCX);
            result = (ptr != IntPtr.Zero) ? true : false;

            // start process
            if (!result) {             
                System.Diagnostics.Process myProc = new System.Diagnostics.Process();
                myProc.StartInfo.FileName = exe_path;

                try
                {   
                    // Sleeping one second gives the new process time to open its service before
                    // any command is sent. If it is still not ready, the later IsConnected check
                    // fails instead.
                    result = myProc.Start();
                    WriteToDebugLog("ACTi _EnsureOCXServerRunning", "OCX Server Started : " + result.ToString());
                    System.Threading.Thread.Sleep(1000);
                }
                catch (Exception ex)
                {
                    // If the start throws, for example because the executable is missing, the
                    // error is logged and result stays false.
                    WriteToDebugErrorLog("ACTi _EnsureOCXServerRunning", ex.Message);
                }
            }
            else
                WriteToDebugLog("ACTi _EnsureOCXServerRunning", "OCX Server Is Already Running");

            return result;
        }

        /// <summary>
        /// Returns true only when the helper is running, the device has an ACTi config, the client
        /// is connected, a stream is selected, and the helper's reply holds result true.
        /// </summary>
        public bool PTZStartSession(CaptureDevice device, float speed)
        {
            _device = device;

            bool result = _EnsureOCXServerRunning();
            
            // check if protocol config is available
            if (result) {

                // get the device configuration
                var protocol_config = device.Properties.GetPrivate<ACTiIPConfig>(new Constants().VIDEOCAPTURE.DEVICE.PROPERTIES.PTZ_PROTOCOL_CONFIG, null);

                // proceed
                result = (protocol_config != null) ? true : false;
                if (result)
                {
                    DeviceMediaStream stream = device.GetSelectedMediaStream();

                    // A selected stream is required because the host, RTSP port and credentials
                    // all come from it.
                    result = _client.IsConnected() && stream != null ? true : false;
                    if (result) {
                                                
                        Dictionary<string, object> input = new Dictionary<string, object>();
                        input[DATAKEY_ID] = device.ID;       // client move id - expects int
                        input[DATAKEY_HOST] = stream.MediaStream.Host;                              // device address          
                        input[DATAKEY_USERNAME] = string.Empty;	// device stream username                                                
                        input[DATAKEY_PASSWORD] = string.Empty;	// device stream password
                        // UserInfo in the form user:pass is split into username and password. A
                        // value with more than one colon, such as a:b:c, gives three parts, so
                        // both fields stay empty.
                        if(!string.IsNullOrWhiteSpace(stream.MediaStream.UserInfo) && stream.MediaStream.UserInfo.Contains(':'))
                        {
                            string[] parts = stream.MediaStream.UserInfo.Split(':');
                            if (parts.Length == 2) {
                                input[DATAKEY_USERNAME] = parts[0];
                                input[DATAKEY_PASSWORD] = parts[1];
                            }
                        }
                        input[DATAKEY_CONTROLPORT] = protocol_config.ControlPort;                // configured control port 
                        input[DATAKEY_RTSPPORT] = stream.MediaStream.Port;                       // device rtspport
                        input[DATAKEY_ADDRESS] = protocol_config.Address;                         // devicce control address
                        // A vendor such as "Brand | Name" becomes "Name": the text after the first
                        // bar, trimmed. A vendor with no bar is sent unchanged.
                        input[DATAKEY_VENDOR] = (protocol_config.Vendor.Contains('|'))	? protocol_config.Vendor.Split('|')[1].Trim() : protocol_config.Vendor;
                        input[DATAKEY_PROTOCOL] = protocol_config.Protocol;                            // 'HTTP'
                        // Convert.ToInt32 rounds the float to the nearest integer, with ties going
                        // to even, so 3.7 becomes 4 and 2.5 becomes 2. Pan and tilt get the same
                        // value.
                        input[DATAKEY_PANSPEED] = Convert.ToInt32(speed);
                        input[DATAKEY_TILTSPEED] = Convert.ToInt32(speed);

                        byte[] in_data = serialize.ToArray(input);

                        try
                        {

                            // send request
                            byte[] out_data = _client.TheService.Command(CMD_STARTSESSION, in_data);

                            // deserialize
                            input = (Dictionary<string, object>)serialize.FromArray(out_data);
                            // The cast throws if the reply lacks result or holds a non-bool value.
                            // The catch below turns that into false.
                            result = (bool)input[DATAKEY_RESULT];

                        }
                        catch (Exception ex)
                        {
                            // Any failure in the call, deserialization or cast makes the session
                            // report false.
                            result = false;
                        }
                        
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Maps the direction to a move action and then the zoom value to a zoom or focus action.
        /// If both are set, the zoom or focus choice overwrites the direction, so only one command
        /// is sent. If neither matches, command and action stay empty and _last_action keeps its
        /// earlier value.
        /// </summary>
        public void MoveContinous(CaptureDevice device, PTZDirection direction, PTZDirection zoom, float speed)
        {
            _device = device;

            string command = string.Empty;
            string action = string.Empty;

            switch (direction) {
                case PTZDirection.North:
                    _last_action = MoveAction.Direction;
                    command = CMD_MOVE;
                    action = "UP";
                    break;
                case PTZDirection.NorthEast:
                    _last_action = MoveAction.Direction;
                    command = CMD_MOVE;
                    action = "UPRIGHT";
                    break;
                case PTZDirection.NorthWest:
                    _last_action = MoveAction.Direction;
                    command = CMD_MOVE;
                    action = "UPLEFT";
                    break;
                case PTZDirection.South:
                    _last_action = MoveAction.Direction;
                    command = CMD_MOVE;
                    action = "DOWN";
                    break;
                case PTZDirection.SouthEast:
                    _last_action = MoveAction.Direction;
                    command = CMD_MOVE;
                    action = "DOWNRIGHT";
                    break;
                case PTZDirection.SouthWest:
                    _last_action = MoveAction.Direction;
                    command = CMD_MOVE;
                    action = "DOWNLEFT";
                    break;
                case PTZDirection.East:
                    _last_action = MoveAction.Direction;
                    command = CMD_MOVE;
                    action = "RIGHT";
                    break;
                case PTZDirection.West:
                    _last_action = MoveAction.Direction;
                    command = CMD_MOVE;
                    action = "LEFT";
                    break;
            }

            // This switch runs second, so a zoom or focus request takes priority over a direction
            // given in the same call.
            switch (zoom)
            {
                case PTZDirection.ZoomIn:
                    _last_action = MoveAction.Zoom;
                    command = CMD_ZOOM;
                    action = "IN";
                    break;
                case PTZDirection.ZoomOut:
                    _last_action = MoveAction.Zoom;
                    command = CMD_ZOOM;
                    action = "OUT";
                    break;
                case PTZDirection.FocusIn:
                    _last_action = MoveAction.Focus;
                    command = CMD_FOCUS;
                    action = "IN";
                    break;
                case PTZDirection.FocusOut:
                    _last_action = MoveAction.Focus;
                    command = CMD_FOCUS;
                    action = "OUT";
                    break;
            }

            // Nothing is sent when the client is not connected, and this method does not start the
            // helper itself.
            if (_client.IsConnected())
            {
                Dictionary<string, object> input = new Dictionary<string, object>();
                input[DATAKEY_ID] = _device.ID;
                input[DATAKEY_CMD] = action;
                input[DATAKEY_PANSPEED] = Convert.ToInt32(speed);
                input[DATAKEY_TILTSPEED] = Convert.ToInt32(speed);

                byte[] data = serialize.ToArray(input);

                try
                {

                    // send request
                    byte[] result = _client.TheService.Command(command, data);

                }
                catch (Exception ex)
                {
                }
            }
        }

        /// <summary>
        /// Sends SET with the preset number under the preset command, keyed by the device ID.
        /// </summary>
        public void SetPreset(CaptureDevice device, int preset_number)
        {
            _device = device;

            if (_client.IsConnected())
            {
                Dictionary<string, object> input = new Dictionary<string, object>();
                input[DATAKEY_ID] = _device.ID;
                input[DATAKEY_CMD] = "SET";
                input[DATAKEY_PRESET] = preset_number;

                byte[] data = serialize.ToArray(input);

                try
                {

                    // send request
                    byte[] result = _client.TheService.Command(CMD_PRESET, data);

                }
                catch (Exception ex)
                {
                }
            }
        }

        /// <summary>
        /// Sends GOTO with the preset number under the preset command. The request has the same
        /// shape as SetPreset's, apart from the action word.
        /// </summary>
        public void GotoPreset(CaptureDevice device, float speed, int preset_number)
        {
            _device = device;

            if (_client.IsConnected())
            {
                Dictionary<string, object> input = new Dictionary<string, object>();
                input[DATAKEY_ID] = _device.ID;
                input[DATAKEY_CMD] = "GOTO";
                input[DATAKEY_PRESET] = preset_number;

                byte[] data = serialize.ToArray(input);

                try
                {

                    // send request
                    byte[] result = _client.TheService.Command(CMD_PRESET, data);

                }
                catch (Exception ex)
                {
                }
            }
        }

        public List<int> GetPresets(CaptureDevice device)
        {
            _device = device;

            // Callers receive null rather than an empty list, so they must check for null before
            // iterating.
            List<int> result = null;

            return result;
        }
        public void ClearAllPresets(CaptureDevice device)
        {
            _device = device;
        }

        public void RemovePreset(CaptureDevice device, int preset_number)
        {
            _device = device;
        }

        /// <summary>
        /// Sends STOP under the command of the last recorded move. For example, after a zoom in it
        /// sends zoom with movecmd STOP. _last_action is not reset, so calling again sends the same
        /// stop.
        /// </summary>
        public void PTZStop()
        {

            string command = string.Empty;
            string action = string.Empty;

            switch(_last_action)
            {
                case MoveAction.Direction:
                    command = CMD_MOVE;
                    break;
                case MoveAction.Zoom:
                    command = CMD_ZOOM;
                    break;
                case MoveAction.Focus:
                    command = CMD_FOCUS;
                    break;
                case MoveAction.None:
                    break;
            }

            // None means no move has been recorded, so nothing is sent.
            if (_last_action != MoveAction.None) { 

                if (_client.IsConnected())
                {
                    Dictionary<string, object> input = new Dictionary<string, object>();
                    input[DATAKEY_ID] = _device.ID;
                    input[DATAKEY_CMD] = "STOP";

                    byte[] data = serialize.ToArray(input);

                    try
                    {

                        // send request
                        byte[] result = _client.TheService.Command(command, data);

                    }
                    catch (Exception ex)
                    {
                    }
                }
            }

        }

        /// <summary>
        /// wrapper for command calls
        /// </summary>
        /// <typeparam name="TResult"></typeparam>
        /// <param name="codeBlock"></param>
        /// <param name="attempts"></param>
        /// <returns></returns>
        public ServiceResult<TResult> CallProcedure<TResult>(Func<IPTZProtocol, TResult> codeBlock, int attempts = 1)
        {
            // Returns null without invoking codeBlock, whatever the number of attempts.
            ServiceResult<TResult> result = null;

            return result;
        }

        /// <summary>
        /// wrapper for command calls
        /// </summary>
        /// <param name="codeBlock"></param>
        /// <param name="attempts"></param>
        /// <returns></returns>
        public ServiceResult CallProcedure(Action<IPTZProtocol> codeBlock, int attempts = 1)
        {
            // Like the generic overload, this returns null without running codeBlock.
            ServiceResult result = null;

            return result;
        }

        /// <summary>
        /// The request uses the ID from _device rather than the device argument. It therefore ends
        /// the session for whichever device was passed to the most recent call that set _device.
        /// </summary>
        public void PTZEndSession(CaptureDevice device)
        {
            if (_client.IsConnected())
            {
                Dictionary<string, object> input = new Dictionary<string, object>();
                input[DATAKEY_ID] = _device.ID;

                byte[] data = serialize.ToArray(input);

                try
                {

                    // send request
                    byte[] result = _client.TheService.Command(CMD_ENDSESSION, data);

                }
                catch (Exception ex)
                {
                }
            }
        }
    }
}
