/*
 * Queries ONVIF cameras through web-service channels and records what it learns in a
 * CaptureDevice's property bag and media stream list. Most public queries first try a channel
 * without credentials and then retry with a security context that uses the device's "username" and
 * "password" properties. GetDeviceCapabilities stores the names of the services found under
 * "services", and the media and PTZ queries are gated on device.HasCapability("media") or ("ptz").
 * The media queries store the media service address under "media_service" before making a Media
 * channel, because _CreateChannel reads that property as the Media endpoint. All channel creation
 * shares the instance's _datetime_sync and _capability fields, and Device channel creation
 * refreshes the time from the camera's own clock.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

using ValriRen.NVR.DeviceDiscovery;

namespace ValriRen.NVR.ONVIF
{
    /// <summary>
    /// Derives from LoggingBase for _WriteToLog; its fields persist between calls, so one instance
    /// carries the last synced device time into every later channel it creates.
    /// </summary>
    public class ONVIFTools : LoggingBase
    {
        /// <summary>
        /// Property bag keys for credentials; _CreateChannel reads them only for secured channels,
        /// while _CreateDevicePTZChannel reads them regardless of its security flag.
        /// </summary>
        private const string DEVICEKEY_USERNAME = "username";
        private const string DEVICEKEY_PASSWORD = "password";

        /// <summary>
        /// Time handed to ChannelCreator for every channel; it starts as this machine's local time
        /// at construction, is replaced by the camera's UTC clock whenever a Device channel is
        /// created, and IsReady sets it to 1900-01-01 as a marker.
        /// </summary>
        private DateTime _datetime_sync = DateTime.Now;
        /// <summary>
        /// Unknown means each profile is asked for SNAPSHOT, RTSP and HTTP streams; any other value
        /// asks only for that scheme.
        /// </summary>
        private DeviceScheme _StreamFilter = DeviceScheme.Unknown;
        public DeviceScheme StreamFilter { get { return (_StreamFilter); } set { _StreamFilter = value; } }
        /// <summary>
        /// When non-empty, this replaces "device_service" as the last path segment of the default
        /// endpoint and disables the ONVIF_URI override; only _CreateImagingChannel sets it, and it
        /// clears it again afterwards.
        /// </summary>
        private String _capability = String.Empty;

        // Function returns the device information (make, model, firmware, serialnumber and hardware id)
        public Boolean GetDeviceInformation(CaptureDevice device)
        {
            _WriteToLog(LoggingBase.LogActivityType.DebugData, device.DeviceURI.ToString() + ", Getting device information.");

            // local variables
            Boolean result = false;
            // The out parameters must hold values before the calls below, because a failed attempt
            // leaves them as they were and they are logged and stored only on success.
            String model = String.Empty, firmware = String.Empty, serialnumber = String.Empty, hardwareid = String.Empty, manufacturer = String.Empty;
            WebServices.Device device_channel = null;

            // try the device without a security context first
            device_channel = this._CreateDeviceChannel(device, false);
            // A null channel means the binding or channel could not be built, so the unsecured
            // request is skipped and the secured attempt below runs.
            if (device_channel != null)
            {
                try
                {
                    // The manufacturer comes back as the return value, while the other four values
                    // arrive through out parameters.
                    manufacturer = device_channel.GetDeviceInformation(out model, out firmware, out serialnumber, out hardwareid);
                    result = true;
                }
                catch (Exception e)
                {
                    // keep track of testing device information in cases where username/password/sourceuri is completely invalid as this tends to hang on the GetDeviceInformation call
                    result = false;
                    this._WriteToLog(LoggingBase.LogActivityType.Error, device.DeviceURI.ToString() + ", GetDeviceInformation without security failed, " + e.Message);
                }
            }

            // now try it with a security context
            if (result == false)
            {
                // Reached only when the unsecured path produced no channel or its request threw.
                device_channel = this._CreateDeviceChannel(device, true);
                if (device_channel != null)
                {
                    try
                    {
                        // GetDiscoveryMode is requested first on the secured channel; if it
                        // throws, the catch treats the whole secured attempt as failed and
                        // GetDeviceInformation is never sent.
                        WebServices.DiscoveryMode mode = device_channel.GetDiscoveryMode(); // try it as is
                        manufacturer = device_channel.GetDeviceInformation(out model, out firmware, out serialnumber, out hardwareid);
                        result = true;
                    }
                    catch (Exception e)
                    {
                        // keep track of testing device information in cases where username/password/sourceuri is completely invalid as this tends to hang on the GetDeviceInformation call
                        result = false;
                        this._WriteToLog(LoggingBase.LogActivityType.Error, device.DeviceURI.ToString() + ", GetDeviceInformation with security failed, " + e.Message);
                    }
                }
            }

            // if everything fine solid, set the information into the properties
            if (result == true)
            {
                // The five values are stored under fixed lowercase keys so other code can read
                // them back from the same property bag.
                device.Properties.Set("manufacturer", manufacturer);
                device.Properties.Set("model", model);
                device.Properties.Set("firmware", firmware);
                device.Properties.Set("serialnumber", serialnumber);
                device.Properties.Set("hardwareid", hardwareid);
                result = true;
                this._WriteToLog(LoggingBase.LogActivityType.Information, device.DeviceURI.ToString() + String.Format(", Device information, model: {0}, firmware: {1}, serialnumber: {2}, hardwareid: {3}", model, firmware, serialnumber, hardwareid));
            }

            // return the result
            return (result);
        }

        // Function returns the available device capabilities (ptz, media, device, imaging, analytics, extension, events)
        public Boolean GetDeviceCapabilities(CaptureDevice device)
        {
            _WriteToLog(LoggingBase.LogActivityType.DebugData, device.DeviceURI.ToString() + ", Getting the device capabilities/services.");

            // local variables
            Boolean result = false;
            // The unsecured channel is tried first; a null channel leaves result false, which
            // sends control to the secured retry below.
            WebServices.Device device_channel = this._CreateDeviceChannel(device, false);
            WebServices.Capabilities capabilities;
            if (device_channel == null)
            {
                this._CreateDeviceChannel(device, true);
            }
            capabilities = null;
            try
            {
                // _GetDeviceCapabilities catches its own errors and returns null, so a failed
                // request shows up here as result being false rather than as an exception.
                if (device_channel != null)
                {
                    // All categories are requested in one call, so a single response covers every
                    // service section tested below.
                    capabilities = this._GetDeviceCapabilities(device_channel, WebServices.CapabilityCategory.All);
                    result = capabilities != null;
                }
            }
            catch (Exception ex)
            {
                result = false;
                this._WriteToLog(LoggingBase.LogActivityType.Error, device.DeviceURI.ToString() + ", GetDeviceCapabilities without failed, " + ex.Message);
            }

            // now try with security
            if (!result)
            {
                // The secured retry replaces device_channel and capabilities; when it fails as
                // well, the method returns false and stores nothing.
                device_channel = this._CreateDeviceChannel(device, true);
                try
                {
                    if (device_channel != null)
                    {
                        capabilities = this._GetDeviceCapabilities(device_channel, WebServices.CapabilityCategory.All);
                        result = capabilities != null;
                    }
                }
                catch(Exception ex)
                {
                    result = false;
                    this._WriteToLog(LoggingBase.LogActivityType.Error, device.DeviceURI.ToString() + ", GetDeviceCapabilities with failed, " + ex.Message);
                }
            }

            // if everything is fine, add the channel services into the device properties
            if (result)
            {
                // Only sections the camera filled in are listed; a camera that returns just the
                // Device and Media sections yields ["device", "media"].
                List<String> services = new List<String>();
                if (capabilities.Analytics != null) { services.Add("analytics"); }
                if (capabilities.Device != null) { services.Add("device"); }
                if (capabilities.Events != null) { services.Add("events"); }
                if (capabilities.Extension != null) { services.Add("extension"); }
                if (capabilities.Imaging != null) { services.Add("imaging"); }
                if (capabilities.Media != null) { services.Add("media"); }
                if (capabilities.PTZ != null) { services.Add("ptz"); }
                // Stored as a List<String>, not as a joined string, so readers of "services" get
                // the list object itself.
                device.Properties.Set("services", services);

                // one liner to write the services into the log
                String services_string = String.Empty;
                // Builds a space-separated string for the log, for example "device media " with a
                // trailing space.
                foreach(var s in services)
                {
                    services_string += (s + " ");
                }
                _WriteToLog(LoggingBase.LogActivityType.Error, device.DeviceURI.ToString() + ", The device capabilities : " + services_string);
                result = true;
            }

            return (result);
        }

        // Function returns a list of the device media connection points, usually there is a media point per video codec
        public Boolean GetDeviceMediaStreams(CaptureDevice device)
        {
            // Convenience overload for callers that need only the streams added to
            // device.MediaStreams; the channel and profile outputs are dropped.
            WebServices.Device device_channel;
            WebServices.Profile ptz_profile;
            return(GetDeviceMediaStreams(device, out device_channel, out ptz_profile));
        }
        /// <summary>
        /// Returns true once media profiles were fetched, adding a DeviceMediaStream per profile
        /// and scheme; device_channel returns the last Device channel tried and ptz_profile the
        /// last profile visited.
        /// </summary>
        public Boolean GetDeviceMediaStreams(CaptureDevice device, out WebServices.Device device_channel, out WebServices.Profile ptz_profile)
        {
            device_channel = null;
            ptz_profile = null;

            _WriteToLog(LoggingBase.LogActivityType.Information, device.DeviceURI.ToString() + ", Getting the device media streams.");

            // check that the device has media capabilities
            Boolean result = device.HasCapability("media");
            if (result)
            {
                // local variables
                WebServices.MediaCapabilities media = null;
                device_channel = this._CreateDeviceChannel(device, false);
                result = device_channel != null;
                if(result)
                {
                    // Only the Media category is requested because just its XAddr is needed to
                    // reach the media service.
                    WebServices.Capabilities capabilities = this._GetDeviceCapabilities(device_channel, WebServices.CapabilityCategory.Media);
                    if(capabilities != null)
                    {
                        media = capabilities.Media;
                    }
                    else
                    {
                        this._WriteToLog(LoggingBase.LogActivityType.Error, device.DeviceURI.ToString() + ", No device capabilities returned. (_GetDeviceCapabilities, without security)");
                    }
                }

                // try again with security if required
                if (media == null)
                {
                    device_channel = this._CreateDeviceChannel(device, true);
                    result = device_channel != null;
                    if(result)
                    {
                        WebServices.Capabilities capabilities = this._GetDeviceCapabilities(device_channel, WebServices.CapabilityCategory.Media);
                        if (capabilities != null)
                        {
                            media = capabilities.Media;
                        }
                        else
                        {
                            this._WriteToLog(LoggingBase.LogActivityType.Error, device.DeviceURI.ToString() + ", No device capabilities returned. (_GetDeviceCapabilities, with security)");
                        }
                    }
                    // After the secured retry, success depends only on a media section having been
                    // found; on the unsecured path result is still the channel check from above.
                    result = media != null;
                }

                // the device may have media, do we have an media service address 
                if(result)
                {
                    // media is known to be non-null here, because result can only be true with a
                    // media section found on one of the two paths.
                    this._WriteToLog(LoggingBase.LogActivityType.Information, device.DeviceURI.ToString() + ", Device media service uri : " + media.XAddr);

                    // attempt to get the media stream from the profile
                    device.Properties.Set("media_service", media.XAddr);
                    WebServices.Media media_channel = null;
                    Boolean profile_fail = false;
                    WebServices.GetProfilesResponse profiles = null;
                    // Runs at most twice, with profile_fail doubling as the security flag: first
                    // pass unsecured, and if the channel is null or GetProfiles throws, result
                    // turns false, the next pass sets profile_fail and retries secured, then the
                    // loop ends whatever happens.
                    while (!profile_fail)
                    {
                        // to attempt to connect
                        if (!result) { profile_fail = true; }

                        // try to create a channel and request the profiles
                        media_channel = this._CreateDeviceMediaChannel(device, profile_fail);
                        result = media_channel != null;
                        if (result)
                        {
                            try
                            {
                                WebServices.GetProfilesRequest request = new WebServices.GetProfilesRequest();
                                profiles = media_channel.GetProfiles(request);
                                profile_fail = true;
                            }
                            catch (Exception ex)
                            {
                                this._WriteToLog(LoggingBase.LogActivityType.Error, device.DeviceURI.ToString() + ", Failed to get media profiles, " + ex.Message);
                                result = false;
                            }
                        }
                    }
                    // result reflects only the last attempt of the loop, so a secured retry that
                    // succeeded makes the method true.
                    if (result)
                    {
                        try
                        {
                            // there are potentially some media profiles, get the media stream associated with each profile
                            for (int profile_index = 0; profile_index < profiles.Profiles.Length; profile_index++)
                            {
                                WebServices.Profile profile = profiles.Profiles[profile_index];
                                // Every profile is assigned in turn, so after the loop ptz_profile
                                // holds the last profile whether or not it has a PTZ
                                // configuration.
                                ptz_profile = profile;
                                this._WriteToLog(LoggingBase.LogActivityType.Information, device.DeviceURI.ToString() + ", Found PTZ Profile");
                                DeviceMediaStream stream = null;
                                // With no filter each profile is asked for three schemes in turn,
                                // so two profiles can add up to six streams.
                                if (_StreamFilter == DeviceScheme.Unknown)
                                {
                                    // RTSP tends to work even if there is no capcility
                                    stream = this._GetMediaStream(media_channel, profile, DeviceScheme.SNAPSHOT);
                                    if (stream != null)
                                    {
                                        device.MediaStreams.Add(stream);
                                        this._WriteToLog(LoggingBase.LogActivityType.DebugData, device.DeviceURI.ToString() + ", " + stream.Scheme.ToString() + " : " + stream.ToString());
                                    }
                                    stream = this._GetMediaStream(media_channel, profile, DeviceScheme.RTSP);
                                    if (stream != null)
                                    {
                                        device.MediaStreams.Add(stream);
                                        this._WriteToLog(LoggingBase.LogActivityType.DebugData, device.DeviceURI.ToString() + ", " + stream.Scheme.ToString() + " : " + stream.ToString());
                                    }
                                    stream = this._GetMediaStream(media_channel, profile, DeviceScheme.HTTP);
                                    if (stream != null)
                                    {
                                        device.MediaStreams.Add(stream);
                                        this._WriteToLog(LoggingBase.LogActivityType.DebugData, device.DeviceURI.ToString() + ", " + stream.Scheme.ToString() + " : " + stream.ToString());
                                    }
                                }
                                else
                                {
                                    // _GetMediaStream returns null for any scheme other than
                                    // SNAPSHOT, RTSP and HTTP, so another filter value adds no
                                    // streams.
                                    stream = this._GetMediaStream(media_channel, profile, _StreamFilter);
                                    if (stream != null)
                                    {
                                        device.MediaStreams.Add(stream);
                                        this._WriteToLog(LoggingBase.LogActivityType.DebugData, device.DeviceURI.ToString() + ", " + stream.Scheme.ToString() + " : " + stream.ToString());
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            this._WriteToLog(LoggingBase.LogActivityType.Error, device.DeviceURI.ToString() + ", Failed to get media streams from profile, " + ex.Message);
                        }
                    }

                }
            }
            else
            {
                this._WriteToLog(LoggingBase.LogActivityType.Error, device.DeviceURI.ToString() + ", Device property bag does not contain 'media' capability.");
            }

            // return the result
            return (result);
        }

        /// <summary>
        /// Uses the same two-stage capability and profile discovery as GetDeviceMediaStreams but
        /// hands back the channels and profile array instead of building streams.
        /// </summary>
        public Boolean GetDeviceChannel(CaptureDevice device, out WebServices.Device device_channel, out WebServices.Media media_channel, out WebServices.Profile[] profiles)
        {
            device_channel = null;
            // An empty array rather than null, so callers can read profiles.Length even when the
            // method returns false.
            profiles = new WebServices.Profile[0];
            media_channel = null;

            _WriteToLog(LoggingBase.LogActivityType.Information, device.DeviceURI.ToString() + ", Getting the device media streams.");

            // check that the device has media capabilities
            Boolean result = device.HasCapability("media");
            if (result)
            {
                // local variables
                WebServices.MediaCapabilities media = null;
                device_channel = this._CreateDeviceChannel(device, false);
                result = device_channel != null;
                if (result)
                {
                    WebServices.Capabilities capabilities = this._GetDeviceCapabilities(device_channel, WebServices.CapabilityCategory.Media);
                    if (capabilities != null)
                    {
                        media = capabilities.Media;
                    }
                    else
                    {
                        this._WriteToLog(LoggingBase.LogActivityType.Error, device.DeviceURI.ToString() + ", No device capabilities returned. (_GetDeviceCapabilities, without security)");
                    }
                }

                // try again with security if required
                if (media == null)
                {
                    // Secured retry for the Device channel, taken when the unsecured attempt found
                    // no media section.
                    device_channel = this._CreateDeviceChannel(device, true);
                    result = device_channel != null;
                    if (result)
                    {
                        WebServices.Capabilities capabilities = this._GetDeviceCapabilities(device_channel, WebServices.CapabilityCategory.Media);
                        if (capabilities != null)
                        {
                            media = capabilities.Media;
                        }
                        else
                        {
                            this._WriteToLog(LoggingBase.LogActivityType.Error, device.DeviceURI.ToString() + ", No device capabilities returned. (_GetDeviceCapabilities, with security)");
                        }
                    }
                    result = media != null;
                }

                // the device may have media, do we have an media service address 
                if (result)
                {
                    this._WriteToLog(LoggingBase.LogActivityType.Information, device.DeviceURI.ToString() + ", Device media service uri : " + media.XAddr);

                    // attempt to get the media stream from the profile
                    device.Properties.Set("media_service", media.XAddr);
                    // Same at-most-two-pass loop as in GetDeviceMediaStreams: unsecured media
                    // channel first, secured only after a failure.
                    Boolean profile_fail = false;
                    WebServices.GetProfilesResponse media_profiles = null;
                    while (!profile_fail)
                    {
                        // to attempt to connect
                        if (!result) { profile_fail = true; }

                        // try to create a channel and request the profiles
                        media_channel = this._CreateDeviceMediaChannel(device, profile_fail);
                        result = media_channel != null;
                        if (result)
                        {
                            try
                            {
                                WebServices.GetProfilesRequest request = new WebServices.GetProfilesRequest();
                                media_profiles = media_channel.GetProfiles(request);
                                profile_fail = true;
                            }
                            catch (Exception ex)
                            {
                                this._WriteToLog(LoggingBase.LogActivityType.Error, device.DeviceURI.ToString() + ", Failed to get media profiles, " + ex.Message);
                                result = false;
                            }
                        }
                    }

                    // return the profiles if any
                    if (result)
                    {
                        // When the camera reports no profiles, the empty array set at the top is
                        // returned with result still true.
                        if (media_profiles.Profiles.Length > 0)
                        {
                            // ToArray gives the caller a new array rather than the response's own
                            // array.
                            profiles = (media_profiles.Profiles.ToArray());
                        }
                    }
                }

            }

            return (result);
        }

        /// <summary>
        /// Returns false and leaves options null when the request fails; a profile without a
        /// VideoEncoderConfiguration throws inside the try and is logged the same way.
        /// </summary>
        public Boolean GetVideoEncodingConfigurations(WebServices.Media media_channel, WebServices.Profile profile, out WebServices.VideoEncoderConfigurationOptions options)
        {
            Boolean result = false;
            options = null;
            try
            {
                options = media_channel.GetVideoEncoderConfigurationOptions(profile.VideoEncoderConfiguration.token, profile.token);
                result = true;
            }
            catch (Exception ex)
            {
                this._WriteToLog(LoggingBase.LogActivityType.Error, "Failed to get media video encoder configuration options, " + ex.Message);
            }
            return (result);
        }

        /// <summary>
        /// Changes the profile's encoder settings in place to a 5 fps limit and 1280x720 and sends
        /// them back with SetVideoEncoderConfiguration; it does nothing for a profile without an
        /// encoder configuration, and has no catch, so service errors reach the caller.
        /// </summary>
        private void _GetVideoConfig(WebServices.Media media_channel, WebServices.Profile profile)
        {
            if (profile.VideoEncoderConfiguration != null)
            {
                WebServices.VideoEncoding encoding = profile.VideoEncoderConfiguration.Encoding;
                profile.VideoEncoderConfiguration.RateControl.FrameRateLimit = 5;
                WebServices.GetVideoEncoderConfigurationsRequest config_req = new WebServices.GetVideoEncoderConfigurationsRequest();
                WebServices.GetVideoEncoderConfigurationsResponse eoderConfig = media_channel.GetVideoEncoderConfigurations(config_req);

                WebServices.VideoEncoderConfigurationOptions vec_options = media_channel.GetVideoEncoderConfigurationOptions(profile.VideoEncoderConfiguration.token, profile.token);

                profile.VideoEncoderConfiguration.Resolution.Height = 720;
                profile.VideoEncoderConfiguration.Resolution.Width = 1280;
                
                media_channel.SetVideoEncoderConfiguration(profile.VideoEncoderConfiguration, true);
            }
        }
        /// <summary>
        /// Follows GetDeviceMediaStreams but also reads the PTZ capability on the secured path,
        /// stores its address as "ptz_service", and sets ptz_profile only for profiles that carry a
        /// PTZ configuration.
        /// </summary>
        public Boolean TESTGetDeviceMediaStreams(CaptureDevice device, out WebServices.Device device_channel, out WebServices.Profile ptz_profile)
        {
            device_channel = null;
            ptz_profile = null;

            _WriteToLog(LoggingBase.LogActivityType.Information, device.DeviceURI.ToString() + ", Getting the device media streams.");

            // check that the device has media capabilities
            Boolean result = device.HasCapability("media");
            if (result)
            {
                // local variables
                WebServices.MediaCapabilities media = null;
                // Stays null unless the secured retry runs, so a camera answering without
                // credentials never gets "ptz_service" stored here.
                WebServices.PTZCapabilities ptz = null;
                device_channel = this._CreateDeviceChannel(device, false);
                result = device_channel != null;
                if (result)
                {
                    WebServices.Capabilities capabilities = this._GetDeviceCapabilities(device_channel, WebServices.CapabilityCategory.Media);
                    if (capabilities != null)
                    {
                        media = capabilities.Media;
                    }
                    else
                    {
                        this._WriteToLog(LoggingBase.LogActivityType.Error, device.DeviceURI.ToString() + ", No device capabilities returned. (_GetDeviceCapabilities, without security)");
                    }
                }

                // try again with security if required
                if (media == null)
                {
                    device_channel = this._CreateDeviceChannel(device, true);
                    result = device_channel != null;
                    if (result)
                    {
                        WebServices.Capabilities capabilities = this._GetDeviceCapabilities(device_channel, WebServices.CapabilityCategory.Media);
                        if (capabilities != null)
                        {
                            media = capabilities.Media;
                        }
                        else
                        {
                            this._WriteToLog(LoggingBase.LogActivityType.Error, device.DeviceURI.ToString() + ", No device capabilities returned. (_GetDeviceCapabilities, with security)");
                        }

                        // PTZ is requested as a second call on the same secured channel; a null
                        // response simply leaves ptz null.
                        capabilities = this._GetDeviceCapabilities(device_channel, WebServices.CapabilityCategory.PTZ);
                        ptz = capabilities != null ? capabilities.PTZ : null;
                    }
                    result = media != null;
                }

                // the device may have media, do we have an media service address 
                if (result)
                {
                    this._WriteToLog(LoggingBase.LogActivityType.Information, device.DeviceURI.ToString() + ", Device media service uri : " + media.XAddr);

                    // attempt to get the media stream from the profile
                    if (ptz != null) { device.Properties.Set("ptz_service", ptz.XAddr); }
                    device.Properties.Set("media_service", media.XAddr);
                    WebServices.Media media_channel = null;
                    Boolean profile_fail = false;
                    WebServices.GetProfilesResponse profiles = null;
                    while (!profile_fail)
                    {
                        // to attempt to connect
                        if (!result) { profile_fail = true; }

                        // try to create a channel and request the profiles
                        media_channel = this._CreateDeviceMediaChannel(device, profile_fail);
                        result = media_channel != null;
                        if (result)
                        {
                            try
                            {
                                WebServices.GetProfilesRequest request = new WebServices.GetProfilesRequest();
                                profiles = media_channel.GetProfiles(request);
                                profile_fail = true;
                            }
                            catch (Exception ex)
                            {
                                this._WriteToLog(LoggingBase.LogActivityType.Error, device.DeviceURI.ToString() + ", Failed to get media profiles, " + ex.Message);
                                result = false;
                            }
                        }
                    }
                    if (result)
                    {
                        try
                        {
                            // there are potentially some media profiles, get the media stream associated with each profile
                            for (int profile_index = 0; profile_index < profiles.Profiles.Length; profile_index++)
                            {
                                WebServices.Profile profile = profiles.Profiles[profile_index];
                                // Only profiles with a PTZ configuration are kept, so ptz_profile
                                // ends as the last such profile, or null when none have one.
                                if (profile.PTZConfiguration != null)
                                {
                                    ptz_profile = profile;
                                    this._WriteToLog(LoggingBase.LogActivityType.Information, device.DeviceURI.ToString() + ", Found PTZ Profile");
                                }
                                DeviceMediaStream stream = null;
                                if (_StreamFilter == DeviceScheme.Unknown)
                                {
                                    // RTSP tends to work even if there is no capcility
                                    stream = this._GetMediaStream(media_channel, profile, DeviceScheme.SNAPSHOT);
                                    if (stream != null)
                                    {
                                        device.MediaStreams.Add(stream);
                                        this._WriteToLog(LoggingBase.LogActivityType.DebugData, device.DeviceURI.ToString() + ", " + stream.Scheme.ToString() + " : " + stream.ToString());
                                    }
                                    stream = this._GetMediaStream(media_channel, profile, DeviceScheme.RTSP);
                                    if (stream != null)
                                    {
                                        device.MediaStreams.Add(stream);
                                        this._WriteToLog(LoggingBase.LogActivityType.DebugData, device.DeviceURI.ToString() + ", " + stream.Scheme.ToString() + " : " + stream.ToString());
                                    }
                                    stream = this._GetMediaStream(media_channel, profile, DeviceScheme.HTTP);
                                    if (stream != null)
                                    {
                                        device.MediaStreams.Add(stream);
                                        this._WriteToLog(LoggingBase.LogActivityType.DebugData, device.DeviceURI.ToString() + ", " + stream.Scheme.ToString() + " : " + stream.ToString());
                                    }
                                }
                                else
                                {
                                    stream = this._GetMediaStream(media_channel, profile, _StreamFilter);
                                    if (stream != null)
                                    {
                                        device.MediaStreams.Add(stream);
                                        this._WriteToLog(LoggingBase.LogActivityType.DebugData, device.DeviceURI.ToString() + ", " + stream.Scheme.ToString() + " : " + stream.ToString());
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            this._WriteToLog(LoggingBase.LogActivityType.Error, device.DeviceURI.ToString() + ", Failed to get media streams from profile, " + ex.Message);
                        }
                    }

                }
            }
            else
            {
                this._WriteToLog(LoggingBase.LogActivityType.Error, device.DeviceURI.ToString() + ", Device property bag does not contain 'media' capability.");
            }

            // return the result
            return (result);
        }

        /// <summary>
        /// Works on a Device channel the caller already holds, for example the one returned by
        /// GetDeviceMediaStreams, and may fill in the caller's profile through ref.
        /// </summary>
        public Boolean GetDevicePTZ(CaptureDevice device, WebServices.Device device_channel, ref WebServices.Profile profile, out WebServices.PTZ ptz_channel, out WebServices.PTZConfigurationOptions options)
        {
            ptz_channel = null;
            options = null;

            _WriteToLog(LoggingBase.LogActivityType.Information, device.DeviceURI.ToString() + ", Getting the device media streams.");

            // check that the device has ptz capabilities
            Boolean result = device.HasCapability("ptz");
            if (result)
            {
                // local variables
                WebServices.PTZCapabilities ptz = null;
                // No new channel is created here; a null device_channel makes the method return
                // false.
                result = device_channel != null;
                if (result)
                {
                    // Only the PTZ category is requested, on the caller's channel as given, with
                    // no secured retry.
                    WebServices.Capabilities capabilities = this._GetDeviceCapabilities(device_channel, WebServices.CapabilityCategory.PTZ);
                    if (capabilities != null)
                    {
                        ptz = capabilities.PTZ;
                    }
                    else
                    {
                        this._WriteToLog(LoggingBase.LogActivityType.Error, device.DeviceURI.ToString() + ", No device capabilities returned. (_GetDeviceCapabilities, without security)");
                    }
                }
                result = ptz != null;

                // the device may have media, do we have an media service address 
                if (result)
                {
                    // Must be set before _CreateDevicePTZChannel, which takes its endpoint from
                    // this property.
                    device.Properties.Set("ptz_service", ptz.XAddr);

                    // try to create a channel and request the profiles
                    Boolean profile_fail = false;
                    // At most two passes: result is true on entry, so the first pass runs, and a
                    // failure sets result false so the second pass marks profile_fail and stops
                    // the loop after it; both passes ask for a secured PTZ channel.
                    while (!profile_fail)
                    {
                        // to attempt to connect
                        if (!result) { profile_fail = true; }

                        ptz_channel = this._CreateDevicePTZChannel(device, true);
                        result = ptz_channel != null;
                        if (result)
                        {
                            try
                            {
                                // get the device ptz configuration
                                if (profile.PTZConfiguration == null)
                                {
                                    WebServices.PTZConfiguration[] configurations = ptz_channel.GetConfigurations(new WebServices.GetConfigurationsRequest()).PTZConfiguration;
                                    if (configurations.Count() > 0)
                                    {
                                        profile.PTZConfiguration = configurations[0];
                                        options = ptz_channel.GetConfigurationOptions(configurations[0].token);
                                    }
                                }
                                else
                                {
                                    // A null profile throws on the check above, is caught and
                                    // logged, and leads to the second pass failing the same way.
                                    options = ptz_channel.GetConfigurationOptions(profile.PTZConfiguration.token);
                                }
                                profile_fail = true;
                            }
                            catch (Exception ex)
                            {
                                this._WriteToLog(LoggingBase.LogActivityType.Error, device.DeviceURI.ToString() + ", Failed to get media profiles, " + ex.Message);
                                result = false;
                            }
                        }
                    }
                }
            }
            else
            {
                this._WriteToLog(LoggingBase.LogActivityType.Error, device.DeviceURI.ToString() + ", Device property bag does not contain 'media' capability.");
            }

            return (result);
        }

        /// <summary>
        /// Asks the media service for one URI of the given scheme and wraps it with an ID, scheme,
        /// encoding and resolution; any failure returns null instead of throwing.
        /// </summary>
        private DeviceMediaStream _GetMediaStream(WebServices.Media media_channel, WebServices.Profile profile, DeviceScheme scheme)
        {
            _WriteToLog(LoggingBase.LogActivityType.DebugData, profile.token + ", _GetMediaStream starting, " + scheme.ToString());

            // local variables
            DeviceMediaStream result = null;

            // attempt to get the video stream specified in the URI form
            try
            {
                WebServices.MediaUri uri_stream = null;
                // The scheme picks the request: SNAPSHOT asks for a still-image URI, while RTSP
                // and HTTP ask for an RTP unicast stream URI over that transport.
                if (scheme == DeviceScheme.SNAPSHOT)
                {
                    uri_stream = media_channel.GetSnapshotUri(profile.token);;
                }
                else if (scheme == DeviceScheme.RTSP)
                {
                    // RTP unicast with RTSP as the transport protocol, for the profile identified
                    // by its token.
                    uri_stream = media_channel.GetStreamUri(
                        new WebServices.StreamSetup()
                        {
                            Stream = WebServices.StreamType.RTPUnicast,
                            Transport = new WebServices.Transport()
                            {
                                Protocol = WebServices.TransportProtocol.RTSP
                            }
                        },
                        profile.token);
                }
                else if (scheme == DeviceScheme.HTTP)
                {
                    // Same stream request as above with HTTP as the transport protocol.
                    uri_stream = media_channel.GetStreamUri(
                        new WebServices.StreamSetup()
                        {
                            Stream = WebServices.StreamType.RTPUnicast,
                            Transport = new WebServices.Transport()
                            {
                                Protocol = WebServices.TransportProtocol.HTTP
                            }
                        },
                        profile.token);
                }
                // Any other scheme leaves uri_stream null, so no stream is created and null is
                // returned.
                if (uri_stream != null)
                {
                    result = new DeviceMediaStream();
                    // The ID is the scheme name plus the first four hex digits of a new GUID, for
                    // example "RTSP" and "3f2a" give "RTSP3f2a", so it is short and random rather
                    // than derived from the profile.
                    result.ID = scheme.ToString() + System.Guid.NewGuid().ToString().Substring(0, 4);
                    // new Uri throws on a malformed or relative string; the catch below turns that
                    // into a null result.
                    result.MediaStream = new Uri(uri_stream.Uri);
                    result.Scheme = scheme;
                }
            }
            catch (Exception ex)
            {
                this._WriteToLog(LoggingBase.LogActivityType.Error, profile.token + ", " + scheme.ToString() + ", _GetMediaStream failed, " + ex.Message);
                result = null;
            }

            // additional information on the video stream
            if (result != null)
            {
                this._WriteToLog(LoggingBase.LogActivityType.Information, profile.token + ", _GetMediaStream extra info, " + scheme.ToString());
                try
                {
                    result.Encoding = profile.VideoEncoderConfiguration.Encoding.ToString();
                    result.Resolution = new Size(profile.VideoEncoderConfiguration.Resolution.Width, profile.VideoEncoderConfiguration.Resolution.Height);
                }
                catch (Exception ex)
                {
                    this._WriteToLog(LoggingBase.LogActivityType.Error, profile.token + ", " + scheme.ToString() + ", _GetMediaStream extra info failed, " + ex.Message);
                }
            }

            // return the stream to the suer
            return (result);
        }

        /// <summary>
        /// Method tries to get the device capabilities
        /// </summary>
        /// <returns>the device ccapabilities if available, otherwise null</returns>
        private WebServices.Capabilities _GetDeviceCapabilities(WebServices.Device device_channel, WebServices.CapabilityCategory capability_category)
        {
            WebServices.Capabilities result = null;
            try
            {
                WebServices.GetCapabilitiesRequest capabilities_request = new WebServices.GetCapabilitiesRequest(new WebServices.CapabilityCategory[] { capability_category });
                WebServices.GetCapabilitiesResponse capabilities_response = new WebServices.GetCapabilitiesResponse();
                capabilities_response = device_channel.GetCapabilities(capabilities_request);
                result = capabilities_response.Capabilities;
            }
            catch (Exception ex)
            {
                _WriteToLog(LoggingBase.LogActivityType.Error, "_GetDeviceCapabilities failed, " + ex.Message);
            }
            return (result);
        }

        /// <summary>
        /// Builds a UTC DateTime to the second from the camera's reported UTC date and time; a
        /// failed request, a missing UTCDateTime or a field out of range (such as month 13) returns
        /// null.
        /// </summary>
        private DateTime? _GetDeviceTime(WebServices.Device device_channel)
        {
            _WriteToLog(LoggingBase.LogActivityType.DebugData, "Time Syncing, Getting device time.");
            DateTime? result = null;
            WebServices.SystemDateTime device_datetime;
            try
            {
                device_datetime = device_channel.GetSystemDateAndTime();
                _WriteToLog(LoggingBase.LogActivityType.DebugData, "_GetDeviceTime", String.Format("Camera UTC Time: {0}:{1}:{2}\n", device_datetime.UTCDateTime.Time.Hour, device_datetime.UTCDateTime.Time.Minute, device_datetime.UTCDateTime.Time.Second));
                result = new DateTime(device_datetime.UTCDateTime.Date.Year, device_datetime.UTCDateTime.Date.Month, device_datetime.UTCDateTime.Date.Day, device_datetime.UTCDateTime.Time.Hour, device_datetime.UTCDateTime.Time.Minute, device_datetime.UTCDateTime.Time.Second, DateTimeKind.Utc);
                _WriteToLog(LoggingBase.LogActivityType.DebugData, "_GetDeviceTime", "Time Syncing successful.");
            }
            catch (Exception ex)
            {
                _WriteToLog(LoggingBase.LogActivityType.Error, "_GetDeviceTime", "Time Syncing failure, " + ex.Message);
                result = null;
            }
            return (result);
        }
        
        /// <summary>
        /// Thin wrapper so Device channels go through the shared endpoint, credential and time-sync
        /// logic in _CreateChannel.
        /// </summary>
        public WebServices.Device _CreateDeviceChannel(CaptureDevice device, Boolean security)
        {
            _WriteToLog(LoggingBase.LogActivityType.DebugData, device.DeviceURI.ToString() + ", Creating device channel.");

            WebServices.Device result = this._CreateChannel<WebServices.Device>(device, security);

            return (result);
        }

        /// <summary>
        /// Builds a binding and endpoint and creates a channel of type T, returning default(T) on
        /// any failure; Device channels are created twice so that the second uses the camera's own
        /// clock.
        /// </summary>
        public T _CreateChannel<T>(CaptureDevice device, Boolean security)
        {
            T channel = default(T);
            _WriteToLog(LoggingBase.LogActivityType.DebugData, device.DeviceURI.ToString() + ", Creating connection device channel.");

            // need to create the binding
            System.ServiceModel.Channels.Binding binding = null;
            UriBuilder builder = null;

            try
            {
                builder = new UriBuilder("http", device.DeviceURI.Host, 80, "onvif/" + (!String.IsNullOrEmpty(_capability) ? _capability : "device_service"));

                // binding to create PTZ.Device.Media...
                if (string.IsNullOrEmpty(_capability))
                {
                    // A stored ONVIF_URI replaces the whole default endpoint, but only when no
                    // _capability is set.
                    var url = device.Properties.Get(new Constants().VIDEOCAPTURE.DEVICE.PROPERTIES.ONVIF_URI, String.Empty);
                    if (!string.IsNullOrWhiteSpace(url))
                    {
                        builder = new UriBuilder(url);
                    }
                }

                BindingCreator bc = new BindingCreator();
                binding = bc._CreateBinding(security);
            }
            catch (Exception e)
            {
                // Any exception above, including a malformed ONVIF_URI, leaves binding null, so no
                // connection is attempted and default(T) is returned.
                this._WriteToLog(LoggingBase.LogActivityType.Error, device.DeviceURI.ToString() + ", Failed to create binding, " + e.Message);
            }

            if (binding != null)
            {
                // create the channel
                string service_uri = typeof(T) == typeof(WebServices.Media) ? device.Properties.Get("media_service", String.Empty) : builder.Uri.ToString();
                // Unsecured channels get empty credentials even when the property bag holds some.
                string username = security ? device.Properties.Get(DEVICEKEY_USERNAME, String.Empty) : String.Empty;
                string password = security ? device.Properties.Get(DEVICEKEY_PASSWORD, String.Empty) : String.Empty;

                // try to create the device channel
                try
                {
                    ChannelCreator cc = new ChannelCreator();
                    channel = cc._GetChannel<T>(binding, service_uri, username, password, this._datetime_sync);
                    this._WriteToLog(LoggingBase.LogActivityType.DebugData, device.DeviceURI.ToString() + ", Successfully created channel.");
                }
                catch (Exception ex)
                {
                    this._WriteToLog(LoggingBase.LogActivityType.Error, device.DeviceURI.ToString() + ", Channel creation failure, " + ex.Message);
                    this._WriteToLog(LoggingBase.LogActivityType.Error, device.DeviceURI.ToString() + ", most likely reasons : 1. Invalid user/pass, 2. Invalid URI, 3. No network connection, 4. Time not synced with device");
                }

                // second attempt to create a channel sync'ing time to the device first
                if ((channel != null) && (channel is WebServices.Device))
                {
                    DateTime? device_time = this._GetDeviceTime(channel as WebServices.Device);
                    if (!device_time.HasValue)
                    {
                        // When the camera's clock cannot be read, this machine's local time is
                        // used instead.
                        device_time = DateTime.Now;
                    }
                    try
                    {
                        // Stored before the second attempt, so the new time stays for later
                        // channels even if that attempt throws.
                        this._datetime_sync = device_time.Value;
                        ChannelCreator cc = new ChannelCreator();
                        channel = cc._GetChannel<T>(binding, service_uri, username, password, this._datetime_sync);
                    }
                    catch (Exception ex)
                    {
                        // A failed second attempt discards the first, working channel, so the
                        // caller gets default(T).
                        channel = default(T);
                        this._WriteToLog(LoggingBase.LogActivityType.Error, device.DeviceURI.ToString() + ", 2nd Channel creation failure, " + ex.Message);
                    }
                }
            }
            return (channel);
        }

        /// <summary>
        /// Returns true when a Device channel was created and reached the time-sync step, detected
        /// by _datetime_sync no longer being the 1900-01-01 marker set here.
        /// </summary>
        public bool IsReady(CaptureDevice device, bool attempt_security) 
        {
            _datetime_sync = new DateTime(1900, 1, 1);
            WebServices.Device device_channel = this._CreateDeviceChannel(device, false);
            if (device_channel == null)
            {
                // Secured attempt only when the unsecured one gave no channel; either success
                // replaces the marker via _CreateChannel.
                device_channel = this._CreateDeviceChannel(device, true);
            }
            // True unless the stored time is exactly 1 January 1900, the value set at the top.
            return(_datetime_sync.Date.Year != 1900 || _datetime_sync.Month != 1 || _datetime_sync.Date.Day != 1);
        }
        
        /// <summary>
        /// The endpoint comes from "media_service", so a media query must have stored it first, and
        /// the time used is the last one synced by a Device channel.
        /// </summary>
        public WebServices.Media _CreateDeviceMediaChannel(CaptureDevice device, Boolean security)
        {
            _WriteToLog(LoggingBase.LogActivityType.DebugData, device.DeviceURI.ToString() + ", Creating device MEDIA channel.");

            WebServices.Media result = this._CreateChannel<WebServices.Media>(device, security);

            return (result);
        }

        public WebServices.ImagingPort _CreateImagingChannel(CaptureDevice device, Boolean security)
        {
            _WriteToLog(LoggingBase.LogActivityType.DebugData, device.DeviceURI.ToString() + ", Creating device IMAGING channel.");
            _capability = "Imaging";
            WebServices.ImagingPort result = this._CreateChannel<WebServices.ImagingPort>(device, security);
            // Cleared again so later channels return to the default device_service path and the
            // ONVIF_URI override.
            _capability = String.Empty;
            return (result);
        }
        /// <summary>
        /// Built separately from _CreateChannel: the endpoint comes from "ptz_service", credentials
        /// are always read, no time-sync retry happens, and any failure returns null.
        /// </summary>
        private WebServices.PTZ _CreateDevicePTZChannel(CaptureDevice device, Boolean security)
        {
            WebServices.PTZ channel = null;
            _WriteToLog(LoggingBase.LogActivityType.DebugData, device.DeviceURI.ToString() + ", Creating device ptz channel.");

            // the binding
            System.ServiceModel.Channels.Binding binding;

            // try to create the device channel
            try
            {
                BindingCreator bc = new BindingCreator();
                binding = bc._CreateBinding(security);

                // create the channel
                string service_uri = device.Properties.Get("ptz_service", String.Empty);
                string username = device.Properties.Get(DEVICEKEY_USERNAME, String.Empty);
                string password = device.Properties.Get(DEVICEKEY_PASSWORD, String.Empty);

                ChannelCreator cc = new ChannelCreator();
                // Uses the time most recently stored by a Device channel, so creating a Device
                // channel first gives the PTZ channel the camera's clock.
                channel = cc._GetChannel<WebServices.PTZ>(binding, service_uri, username, password, this._datetime_sync);
                this._WriteToLog(LoggingBase.LogActivityType.DebugData, device.DeviceURI.ToString() + ", Successfully created device ptz channel.");
            }
            catch (Exception ex)
            {
                this._WriteToLog(LoggingBase.LogActivityType.Error, device.DeviceURI.ToString() + ", Device ptz channel creation failure, " + ex.Message);
                this._WriteToLog(LoggingBase.LogActivityType.Error, device.DeviceURI.ToString() + ", most likely reasons : 1. Invalid user/pass, 2. Invalid URI, 3. No network connection, 4. Time not synced with device");
            }

            return (channel);
        }
    }
}
