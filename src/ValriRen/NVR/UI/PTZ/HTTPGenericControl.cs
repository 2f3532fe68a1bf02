using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using ValriRen.Utilities;
using System.Linq;
using System.Timers;
using ValriRen.NVR.DeviceDiscovery;
using static ValriRen.NVR.DeviceDiscovery.PTZCommands;

namespace ValriRen.NVR.UI.PTZ
{
    /// <summary>
    /// Drives a camera by sending HTTP GET requests built from the URL templates in the device's
    /// HttpGenericConfig. In each template, #host# is replaced with the device host and #speed#
    /// with the current speed.
    /// </summary>
    public class HTTPGenericControl : IPTZProtocol
    {
        Constants _constants = new Constants();

        HttpGenericConfig _httpconfig = null;
        CaptureDevice _device = null;
        float _speed = 0;
        int _MinimumSpeed = 1;
        int _MaximumSpeed = 100;
        int _DefaultSpeed = 50;

        /// <summary>
        /// Gets or sets the minimum value to which Speed can be set.
        /// </summary>
        /// <value>The minimum value of speed.</value>
        public int MinimumSpeed { get { return _MinimumSpeed; } set { _MinimumSpeed = value; } }

        /// <summary>
        /// Gets or sets the maximum value to which Speed can be set.
        /// </summary>
        /// <value>The maximum value of speed.</value>
        public int MaximumSpeed { get { return _MaximumSpeed; } set { _MaximumSpeed = value; } }

        /// <summary>
        /// Gets the Default value of Speed set on interface
        /// </summary>
        /// <value>The default speed.</value>
        public int DefaultSpeed { get { return _DefaultSpeed; } set { _DefaultSpeed = value; } }

        /// <summary>
        /// Loads the HTTP PTZ configuration of the device for use in PTZ communication
        /// </summary>
        /// <param name="device"></param>
        /// <param name="speed"></param>
        /// <returns></returns>
        public bool PTZStartSession(CaptureDevice device, float speed)
        {
            // The config is read from the device's private properties under the PTZ protocol
            // config key. The null default means a device with no stored HTTP config leaves
            // _httpconfig null.
            _httpconfig = device.Properties.GetPrivate<HttpGenericConfig>(_constants.VIDEOCAPTURE.DEVICE.PROPERTIES.PTZ_PROTOCOL_CONFIG, null);

            if (_httpconfig != null)
            {
                // The configured range is adopted only when minimum is strictly below maximum.
                // Otherwise the current values stay, which start at 1 and 100. Example: minimum 10
                // with maximum 10 keeps 1..100.
                if (_httpconfig.MinimumSpeed < _httpconfig.MaximumSpeed)
                {
                    _MinimumSpeed = _httpconfig.MinimumSpeed;
                    _MaximumSpeed = _httpconfig.MaximumSpeed;

                    // The default is accepted only inside the inclusive range just adopted.
                    // Example: range 10..200 with default 120 gives 120, and default 250 leaves
                    // _DefaultSpeed as it was.
                    if (_httpconfig.DefaultSpeed >= _MinimumSpeed && _httpconfig.DefaultSpeed <= _MaximumSpeed)
                    { 
                        _DefaultSpeed = _httpconfig.DefaultSpeed;
                    }
                }                
            }

            _device = device;

            // Seeding _speed with the default means the first MoveContinous with any other speed
            // sends the SetSpeed command.
            _speed = _DefaultSpeed;

            // Returns false when no HTTP config is stored for the device. The speed fields are
            // still reset above.
            return (_httpconfig != null);
        }

        /// <summary>
        /// Moves camera as instructed on PTZ commands
        /// </summary>
        /// <param name="device"></param>
        /// <param name="direction"></param>
        /// <param name="zoom"></param>
        /// <param name="speed"></param>
        public void MoveContinous(CaptureDevice device, PTZDirection direction, PTZDirection zoom, float speed)
        {
            // SetSpeed is sent only when the speed changed and a SetSpeed template exists. With no
            // template, _speed keeps its old value, so #speed# in movement templates keeps using
            // it.
            if (speed != _speed && !string.IsNullOrWhiteSpace(_httpconfig.SetSpeed))
            {
                _speed = speed;

                // float.ToString uses the current culture, so 37 gives "37" and a fractional speed
                // takes the culture's decimal separator.
                string url_template = _httpconfig.SetSpeed.Replace("#speed#", _speed.ToString());
                _SendHTTPRequest(url_template, false);
            }

            // _SendHTTPRequest takes #host# from this device. PTZStop reuses whatever device the
            // session start or the last move stored here.
            _device = device;

            // A direction with no case here sends nothing. The pan request is queued before the
            // lens request, and each goes out as a separate request.
            switch (direction)
            {
                case PTZDirection.North:
                    _SendHTTPRequest(_httpconfig.PANUp, false);
                    break;
                case PTZDirection.NorthEast:
                    _SendHTTPRequest(_httpconfig.PANRightUp, false);
                    break;
                case PTZDirection.NorthWest:
                    _SendHTTPRequest(_httpconfig.PANLeftUp, false);
                    break;
                case PTZDirection.South:
                    _SendHTTPRequest(_httpconfig.PANDown, false);
                    break;
                case PTZDirection.SouthEast:
                    _SendHTTPRequest(_httpconfig.PANRightDown, false);
                    break;
                case PTZDirection.SouthWest:
                    _SendHTTPRequest(_httpconfig.PANLeftDown, false);
                    break;
                case PTZDirection.East:
                    _SendHTTPRequest(_httpconfig.PANRight, false);
                    break;
                case PTZDirection.West:
                    _SendHTTPRequest(_httpconfig.PANLeft, false);
                    break;
            }

            // Setup and Preset send no request for this protocol.
            switch (zoom)
            {
                case PTZDirection.ZoomIn:
                    _SendHTTPRequest(_httpconfig.ZoomIn, false);
                    break;
                case PTZDirection.ZoomOut:
                    _SendHTTPRequest(_httpconfig.ZoomOut, false);
                    break;
                case PTZDirection.FocusIn:
                    _SendHTTPRequest(_httpconfig.FocusIn, false);
                    break;
                case PTZDirection.FocusOut:
                    _SendHTTPRequest(_httpconfig.FocusOut, false);
                    break;
                case PTZDirection.Setup:
                    break;
                case PTZDirection.Preset:
                    break;
            }

        }

        /// <summary>
        /// Builds the final URL from a template, adds the configured credentials and queues a GET
        /// on the thread pool. A blank or null template sends nothing, so an unconfigured command
        /// is skipped without notice.
        /// </summary>
        private void _SendHTTPRequest(string url_template, bool wait_for_response)
        {
            if (!string.IsNullOrWhiteSpace(url_template))
            {
                string url = url_template.Replace("#host#", _device.DeviceURI.Host);
                // Movement templates may carry #speed# too. They get the value of _speed at the
                // time of sending.
                if (url.Contains("#speed#"))
                {
                    url = url.Replace("#speed#", _speed.ToString());
                }

                UriBuilder obj_UriBuilder = new UriBuilder(url);

                // Credentials are set twice: once in the URI user info, and once as a
                // NetworkCredential, which HttpWebRequest uses when the camera answers with an
                // authentication challenge.
                obj_UriBuilder.UserName = _httpconfig.Username;
                obj_UriBuilder.Password = _httpconfig.Password;

                HttpWebRequest web_request = (HttpWebRequest)WebRequest.Create(obj_UriBuilder.Uri);

                web_request.UserAgent = "BeldaZa NVR";
                web_request.Method = WebRequestMethods.Http.Get;
                web_request.Credentials =  new NetworkCredential(_httpconfig.Username, _httpconfig.Password);

                HttpWebResponse web_response = null;

                // Only this branch sends anything. The call returns before the camera answers, so
                // requests issued in quick succession can reach the camera in any order.
                if (!wait_for_response)
                {
                    ThreadPool.QueueUserWorkItem(new WaitCallback
                    (
                        delegate (object x)
                        {
                            // Exceptions are caught here because an unhandled exception on a
                            // thread pool thread ends the process.
                            try
                            {
                                web_response = (HttpWebResponse)web_request.GetResponse();
                            }
                            catch (Exception ex)
                            {
                                string error_msg = ex.Message;
                                web_response = null;
                            }

                            System.IO.Stream data = null;
                            if (web_response != null)
                            {
                                try
                                {
                                    data = web_response.GetResponseStream();
                                }
                                catch (Exception ex)
                                {
                                    string error_msg = ex.Message;
                                }
                                finally
                                {
                                    // The response is closed in finally to release the connection.
                                    // HttpWebRequest limits concurrent connections per host, so
                                    // unclosed responses would stall later commands.
                                    web_response.Close();
                                }
                            }
                        }
                    ));
                }
            }

        }

        #region Not Implemented - Supported by Device
        /// <summary>
        /// Defines a camera patrol presets that can be recalled by name.
        /// </summary>
        /// <param name="device"></param>
        /// <param name="preset_number"></param>
        public void SetPreset(CaptureDevice device, int preset_number) { }


        /// <summary>
        /// Moves the camera to the preset position defined and at the specified speed
        /// </summary>
        /// <param name="device"></param>
        /// <param name="speed"></param>
        /// <param name="preset_number"></param>
        public void GotoPreset(CaptureDevice device, float speed, int preset_number) { }

        /// <summary>
        /// Returns the list of presets that are in the PTZ Controller..
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
        public List<int> GetPresets(CaptureDevice device)
        {
            List<int> list_of_presets = new List<int>();

            return list_of_presets;
        }

        /// <summary>
        /// Removes any presets that have been defined
        /// </summary>
        /// <param name="device"></param>
        public void ClearAllPresets(CaptureDevice device) { }

        /// <summary>
        /// Removes the preset of the id provide
        /// </summary>
        /// <param name="device"></param>
        /// <param name="preset_number"></param>
        public void RemovePreset(CaptureDevice device, int preset_number) { }
        #endregion

        #region Stop

        /// <summary>
        /// Sends the configured stop movement command.
        /// </summary>
        public void PTZStop()
        {
            // Uses the device stored by PTZStartSession or the last MoveContinous to fill #host#.
            _SendHTTPRequest(_httpconfig.MoveStop, false);
        }

        #endregion
        #region Not Implemented
        /// <summary>
        /// Calls the procedure with options provided.
        /// </summary>
        /// <typeparam name="TResult">The 1st type parameter.</typeparam>
        /// <param name="codeBlock">The code block.</param>
        /// <param name="attempts">The attempts.</param>
        /// <returns>ServiceResult&lt;TResult&gt;.</returns>
        public ValriRen.WCF.Utilities.ServiceResult<TResult> CallProcedure<TResult>(Func<IPTZProtocol, TResult> codeBlock, int attempts = 1) { return null; }

        /// <summary>
        /// Calls the procedure with options provided.
        /// </summary>
        /// <param name="codeBlock">The code block.</param>
        /// <param name="attempts">The attempts.</param>
        /// <returns>ServiceResult.</returns>
        public ValriRen.WCF.Utilities.ServiceResult CallProcedure(Action<IPTZProtocol> codeBlock, int attempts = 1) { return null; }

        /// <summary>
        /// Ends the session.
        /// </summary>
        /// <param name="device">The device.</param>
        public void PTZEndSession(CaptureDevice device) { }
        #endregion

    }
}
