/*
 * Drives an ONVIF pan-tilt-zoom camera for the NVR: continuous moves, stopping, and numbered
 * presets. Movement and preset operations first call PTZStartSession. It reuses the cached PTZ
 * channel, profile and options when a GetStatus probe on them succeeds; otherwise it rediscovers
 * them through ONVIFTools in up to two attempts. Each successful session start also rebuilds
 * contMov, one ContMov per axis built from the device's continuous-velocity ranges with its level
 * set to the requested speed, and _Getvectors turns direction commands into velocities from it.
 * Presets are addressed by the token "preset" plus a number. Device errors are mostly swallowed,
 * so failures show up as no movement, an empty list or a false session result.
 */
using ValriRen.NVR.DeviceDiscovery;
using ValriRen.NVR.UI.PTZ;
using ValriRen.WCF.Utilities;
using System;
using System.Collections.Generic;
using WebServices;
using System.Linq;

namespace ValriRen.NVR.ONVIF
{
    public class PTZControl : IPTZProtocol
    {
        /// <summary>
        /// Every preset token this class creates, looks up or parses is this prefix followed by the
        /// decimal preset number, e.g. preset 7 becomes "preset7".
        /// </summary>
        string PRESET_IDENT_PREFIX = "preset";
        /// <summary>
        /// Filled by PTZStartSession through ONVIFTools; null until the first successful session,
        /// and its token addresses every request sent to the device.
        /// </summary>
        Profile _ptz_profile = null;
        /// <summary>
        /// Source of the continuous-velocity ranges that ContMov.Setup reads for each axis.
        /// </summary>
        PTZConfigurationOptions _ptz_options = null;
        /// <summary>
        /// A non-null channel is what PTZStartSession treats as a possibly live session worth
        /// probing before rediscovering.
        /// </summary>
        PTZ _ptz_channel = null;
        /// <summary>
        /// Per-axis velocity scalers, replaced on each successful PTZStartSession; an axis is null
        /// when the device advertises no usable range, and the default struct holds nulls before
        /// any session.
        /// </summary>
        PtzVec<ContMov> contMov;
        //PTZ Velocity Parameters
        int _MinimumSpeed = 1;
        int _MaximumSpeed = 100;
        int _DefaultSpeed = 76;
        public int DefaultSpeed
        {
            get
            {
                return _DefaultSpeed;
            }
            set
            {
                _DefaultSpeed = value;
            }

        }
        public int MinimumSpeed
        {
            get
            {
                return _MinimumSpeed;
            }
            set
            {
                _MinimumSpeed = value;
            }
        }
        public int MaximumSpeed
        {
            get
            {
                return _MaximumSpeed;
            }
            set
            {
                _MaximumSpeed = value;
            }
        }
        public void PTZEndSession(CaptureDevice device)
        {
        }
        /// <summary>
        /// Returns true when channel, profile and options are usable. Because contMov is rebuilt
        /// with this call's speed as the level, the most recent call's speed governs later velocity
        /// lookups.
        /// </summary>
        public bool PTZStartSession(CaptureDevice device, float speed)
        {
            // The delegate captures speed so that Ptz.Vec builds one ContMov per axis, in pan,
            // tilt, zoom order.
            Func<PtzAxis, ContMov> doit = delegate (PtzAxis ax) { return ContMov.Setup(ax, _ptz_options, speed); };
            ONVIFTools ONVIFControl = new ONVIFTools();
            bool result;
            //fetch PTZ device steams
            bool connected = (_ptz_channel != null) ? true : false;
            if (connected)
            {
                try
                {
                    // A GetStatus call checks that the cached channel still answers; any exception
                    // forces the rediscovery below.
                    _ptz_channel.GetStatus(this._ptz_profile.token);
                }
                catch (Exception)
                {
                    connected = false;
                }
            }

            // When the cached channel is live the body does nothing and the loop exits after one
            // pass; otherwise discovery is tried at most twice.
            int max_attempts = 2;
            int instance_count = 0;
            do
            {
                if (!connected)
                {
                    instance_count++;
                    // Each step needs the previous one: capabilities, then the media profile and
                    // device, then the PTZ service and its options. The profile goes by ref so
                    // GetDevicePTZ can update it.
                    connected = ONVIFControl.GetDeviceCapabilities(device);
                    if (connected)
                    {
                        Device onvifdev = null;
                        connected = ONVIFControl.GetDeviceMediaStreams(device, out onvifdev, out this._ptz_profile);
                        if (connected)
                        {
                            connected = ONVIFControl.GetDevicePTZ(device, onvifdev, ref this._ptz_profile, out this._ptz_channel, out this._ptz_options);
                        }
                        // Adding limits test for precise control of values
                        if (connected)
                        {
                            GetNodesRequest request = new GetNodesRequest();

                            // Only the first PTZ node's supported spaces are read, matched against
                            // the profile's PTZ configuration.
                            GetNodesResponse response = _ptz_channel.GetNodes(request);

                            PtzSpacesConfig spcfg = default(PtzSpacesConfig);
                            spcfg.Setup(_ptz_profile.PTZConfiguration, response.PTZNode[0].SupportedPTZSpaces);


                        }
                    }
                }
            } while (connected == false && instance_count < max_attempts);

            if (connected)
            {
                // Rebuilt even when the cached session was reused, so a new speed takes effect on
                // every call.
                contMov = Ptz.Vec<ContMov>(doit);
            }

            result = connected;
            return result;
        }

        /// <summary>This function performes a pan-tilt action.</summary>
        public void MoveContinous(CaptureDevice device, PTZCommands.PTZDirection direction, PTZCommands.PTZDirection zoom, float speed)
        {
            // The speed given here becomes each axis's level before _Getvectors reads contMov.
            bool ok = PTZStartSession(device, speed);
            if (ok)
            {
                PTZ PTZChannel = this._ptz_channel;
                PTZConfigurationOptions PTZOptions = this._ptz_options;
                Profile PTZProfile = this._ptz_profile;
                PTZSpeed s = new PTZSpeed();
                {
                    PTZVector v = _Getvectors(direction, zoom);
                    s.PanTilt = v.PanTilt;
                    s.Zoom = v.Zoom;
                    try
                    {
                        // No timeout is sent, so nothing here bounds the move; PTZStop ends it.
                        // Device errors are swallowed.
                        ContinuousMoveRequest crequest = new ContinuousMoveRequest(PTZProfile.token, s, null);
                        PTZChannel.ContinuousMove(crequest);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /* Determines option vector for PTZ action.*/
        private PTZVector _Getvectors(PTZCommands.PTZDirection direction, PTZCommands.PTZDirection zoom)
        {
            Vector2D pantiltv = new Vector2D();
            // North/South set only tilt and East/West only pan, with +1 for north or east;
            // diagonals set both. A value not listed, such as a zoom command, leaves pantiltv as
            // an empty Vector2D.
            switch (direction)
            {
                case PTZCommands.PTZDirection.North:
                    pantiltv = GetContPanTiltVelocity(0, 1);
                    break;
                case PTZCommands.PTZDirection.NorthEast:
                    pantiltv = GetContPanTiltVelocity(1, 1);
                    break;
                case PTZCommands.PTZDirection.NorthWest:
                    pantiltv = GetContPanTiltVelocity(-1, 1);
                    break;
                case PTZCommands.PTZDirection.South:
                    pantiltv = GetContPanTiltVelocity(0, -1);
                    break;
                case PTZCommands.PTZDirection.SouthEast:
                    pantiltv = GetContPanTiltVelocity(1, -1);
                    break;
                case PTZCommands.PTZDirection.SouthWest:
                    pantiltv = GetContPanTiltVelocity(-1, -1);
                    break;
                case PTZCommands.PTZDirection.East:
                    pantiltv = GetContPanTiltVelocity(1, 0);
                    break;
                case PTZCommands.PTZDirection.West:
                    pantiltv = GetContPanTiltVelocity(-1, 0);
                    break;
                case PTZCommands.PTZDirection.None:
                    pantiltv = GetContPanTiltVelocity(0, 0);
                    break;
            }

            Vector1D zoomv = new Vector1D();
            // ZoomIn maps to +1 and ZoomOut to -1. Any other value leaves zoomv as an empty
            // Vector1D.
            switch (zoom)
            {
                case PTZCommands.PTZDirection.ZoomIn:
                    zoomv = GetContZoomVelocity(1);
                    break;
                case PTZCommands.PTZDirection.ZoomOut:
                    zoomv = GetContZoomVelocity(-1);
                    break;
                case PTZCommands.PTZDirection.None:
                    zoomv = GetContZoomVelocity(0);
                    break;

            }

            PTZVector v = new PTZVector();
            v.PanTilt = pantiltv;
            v.Zoom = zoomv;
            return v;
        }

        /// <summary>
        /// The speed 50 only opens the session. The preset with the same token is removed first,
        /// and a failure there, as when none exists, is ignored; so saving the same number again
        /// replaces the stored position.
        /// </summary>
        public void SetPreset(CaptureDevice device, int preset_number)
        {
            bool ok = PTZStartSession(device, 50f);
            if (ok)
            {
                PTZ PTZChannel = this._ptz_channel;
                Profile PTZProfile = this._ptz_profile;
                string token = PRESET_IDENT_PREFIX + preset_number.ToString();
                string name = PRESET_IDENT_PREFIX + preset_number.ToString();

                try
                {
                    PTZChannel.RemovePreset(PTZProfile.token, token);
                }
                catch (Exception)
                {
                }
                try
                {
                    // The prefixed token is sent so the preset can later be found by its number.
                    token = PRESET_IDENT_PREFIX + preset_number.ToString();
                    // The token is passed by ref because the ONVIF call can hand back a token from
                    // the device.
                    PTZChannel.SetPreset(PTZProfile.token, name, ref token);
                }
                catch (Exception)
                {

                }
            }
        }

        /// <summary>Goto PTZ Preset</summary>
        public void GotoPreset(CaptureDevice device, float speed, int preset_number)
        {
            bool ok = PTZStartSession(device, speed);
            if (ok)
            {
                PTZ PTZChannel = this._ptz_channel;
                Profile PTZProfile = this._ptz_profile;
                // With no direction each axis takes its ContMov origin, e.g. 0 for a -1..1 range
                // or 0.5 for 0..1; an axis without a range yields NaN, or a null vector when both
                // pan and tilt lack one.
                PTZVector v = _Getvectors(PTZCommands.PTZDirection.None, PTZCommands.PTZDirection.None);
                PTZSpeed s = new PTZSpeed();
                s.PanTilt = v.PanTilt;
                s.Zoom = v.Zoom;
                string token = PRESET_IDENT_PREFIX + preset_number.ToString();
                try
                {
                    PTZChannel.GotoPreset(PTZProfile.token, token, s);
                }
                catch (Exception)
                {
                }
            }
        }
        /// <summary>Retrieves list of presets.</summary>
        public List<int> GetPresets(CaptureDevice device)
        {
            // Stays empty when the session fails, the device rejects GetPresets or no token
            // parses.
            List<int> Presets = new List<int>();
            bool ok = PTZStartSession(device, 50f);
            if (ok)
            {
                GetPresetsRequest gp_req = new GetPresetsRequest();
                gp_req.ProfileToken = this._ptz_profile.token;
                GetPresetsResponse resp = null;
                try
                {
                    resp = _ptz_channel.GetPresets(gp_req);
                }
                catch (Exception)
                {
                    //For cameras that don't support Presets (ie. Panasonic)
                }
                bool status = (resp != null) ? true : false;
                if (status)
                {
                    for (int i = 0; i < resp.Preset.Length; ++i)
                    {
                        // Only tokens holding the prefix count, and every occurrence of it is
                        // stripped before parsing: "preset12" gives 12, "preset1preset" gives 1,
                        // "mypreset2" leaves "my2" and is skipped.
                        if (resp.Preset[i].token.Contains(PRESET_IDENT_PREFIX))
                        {
                            string ssid = resp.Preset[i].token.Replace(PRESET_IDENT_PREFIX, string.Empty);
                            int intval = 0;
                            bool ok1 = int.TryParse(ssid, out intval);
                            if (ok1)
                            {
                                Presets.Add(intval);
                            }
                        }
                    }
                }
            }
            return Presets;
        }

        public void ClearAllPresets(CaptureDevice device)
        {
            bool ok = PTZStartSession(device, 50f);
            if (ok)
            {
                GetPresetsRequest gp_req = new GetPresetsRequest();
                /*sometimes timeouts and exceptions occur here*/
                gp_req.ProfileToken = this._ptz_profile.token;
                GetPresetsResponse resp = null;
                try
                {
                    resp = _ptz_channel.GetPresets(gp_req);
                }
                catch (Exception)
                {
                    //For cameras that don't support Presets (ie. Panasonic)
                }
                bool status = (resp != null) ? true : false;
                if (status)
                {
                    // Every preset the device reports is removed, including ones whose token lacks
                    // the "preset" prefix.
                    for (int i = 0; i < resp.Preset.Length; ++i)
                    {
                        try
                        {
                            // A failure on one preset does not stop the loop over the rest.
                            this._ptz_channel.RemovePreset(this._ptz_profile.token, resp.Preset[i].token);
                        }
                        catch (Exception)
                        {
                            //For cameras that don't support Presets (ie. Panasonic)
                        }
                    }
                }
            }
        }


        public void RemovePreset(CaptureDevice device, int preset_number)
        {
            bool ok = PTZStartSession(device, 50f);
            if (ok)
            {
                try
                {
                    // Same token form as SetPreset, so preset 4 removes "preset4".
                    string token = PRESET_IDENT_PREFIX + preset_number.ToString();
                    this._ptz_channel.RemovePreset(this._ptz_profile.token, token);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// No session is opened here. Before any session the null channel throws inside the try, so
        /// the call silently does nothing.
        /// </summary>
        public void PTZStop()
        {
            try
            {
                // Both flags are true, so pan-tilt and zoom are both stopped.
                _ptz_channel.Stop(_ptz_profile.token, true, true);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Immutable min/max pair used by ContMov to bound velocities.
        /// </summary>
        private struct Range<T>
        {
            public readonly T min;
            public readonly T max;
            public Range(T min, T max)
            {
                this.min = min;
                this.max = max;
            }
            /// <summary>
            /// Clamps against the rng argument rather than this instance; callers pass the instance
            /// itself. For -1..1, 1.5 gives 1 and -3 gives -1; NaN fails both comparisons and comes
            /// back unchanged.
            /// </summary>
            public float Coerce(Range<float> rng, float val)
            {
                return  (val < rng.min) ? rng.min : (val > rng.max) ? rng.max : val;
            }
        }
        /// <summary>
        /// Runs the block against this instance and wraps its value or exception text in a
        /// ServiceResult.
        /// </summary>
        public ServiceResult<TResult> CallProcedure<TResult>(Func<IPTZProtocol, TResult> codeBlock, int attempts = 1)
        {
            int count = 0;
            ServiceResult<TResult> results = new ServiceResult<TResult>();
            // The block is invoked once per attempt, attempts times in all, and Result reflects
            // the last run; with attempts of 0 or less it never runs and a fresh ServiceResult is
            // returned.
            while (count < attempts)
            {
                try
                {
                    results.ResultData = codeBlock.Invoke(this);
                    results.Result = ServiceResultType.RequestSuccess;
                }
                catch (Exception ex)
                {
                    results.Message = "Request Failure";
                    results.ExtendedMessage = ex.Message;
                    results.Result = ServiceResultType.RequestFailure;
                }
                count++;
            }
            return results;
        }

        /// <summary>
        /// Same attempt loop as the generic overload, for blocks that return nothing.
        /// </summary>
        public ServiceResult CallProcedure(Action<IPTZProtocol> codeBlock, int attempts = 1)
        {
            int count = 0;
            ServiceResult results = new ServiceResult();
            while (count < attempts)
            {
                try
                {
                    codeBlock.Invoke(this);
                    results.Result = ServiceResultType.RequestSuccess;
                }
                catch (Exception ex)
                {
                    results.Message = "Request Failure";
                    results.ExtendedMessage = ex.Message;
                    results.Result = ServiceResultType.RequestFailure;
                }
                count++;
            }
            return results;
        }

        /// <summary>
        /// A direction of 0 picks the axis origin, a negative one the value toward min, a positive
        /// one the value toward max. A missing axis gives NaN; if both are missing the result is
        /// null, and the space is left null.
        /// </summary>
        private Vector2D GetContPanTiltVelocity(int panDir, int tiltDir)
        {
            ContMov pan = contMov.pan;
            ContMov tilt = contMov.tilt;
            if (pan == null && tilt == null)
            {
                return null;
            }
            return new Vector2D()
            {
                x = (pan != null) ? ((panDir == 0) ? pan.origin : pan.GetVal(panDir < 0)) : float.NaN,
                y = (tilt != null) ? ((tiltDir == 0) ? tilt.origin : tilt.GetVal(tiltDir < 0)) : float.NaN,
                space = null
            };
        }

        /// <summary>
        /// Like the pan-tilt version for the zoom axis alone; returns null when zoom has no range.
        /// </summary>
        private Vector1D GetContZoomVelocity(int zoomDir)
        {
            ContMov zoom = contMov.zoom;
            if (zoom == null)
            {
                return null;
            }
            return new Vector1D()
            {
                x = (zoomDir == 0) ? zoom.origin : zoom.GetVal(zoomDir < 0),
                space = null
            };
        }

        /// <summary>
        /// Nested copies of the space, axis and vector types. The unqualified names used by
        /// PTZControl's members resolve to the same-named types declared directly in PTZControl,
        /// not to these.
        /// </summary>
        private class PtzView
        {
            public struct ptzSpacesConfig
            {
                public Space2DDescription absPanTiltPosition;
                public Space1DDescription absZoomPosition;

                public Space2DDescription relPanTiltTranslation;
                public Space1DDescription relZoomTranslation;

                public Space2DDescription contPanTiltVelocity;
                public Space1DDescription contZoomVelocity;

                public Space1DDescription absRelPanTiltSpeed;
                public Space1DDescription absRelZoomSpeed;

                /// <summary>
                /// Picks the supported entry whose URI equals def; null when the array is null or
                /// empty, def is null or empty, or nothing matches.
                /// </summary>
                public static T GetDefaultSpace<T>(T[] supported, Func<T, string> getUri, string def) where T : class
                {
                    return ((supported != null) && (supported.Length != 0) && (!string.IsNullOrEmpty(def)))
                        ? supported.FirstOrDefault(s => getUri(s) == def)
                        : default(T);
                }

                public void Setup(PTZConfiguration config, PTZSpaces spaces)
                {
                    absPanTiltPosition = GetDefaultSpace(spaces.AbsolutePanTiltPositionSpace,
                        s => s.URI,
                        config.DefaultAbsolutePantTiltPositionSpace);
                    absZoomPosition = GetDefaultSpace(spaces.AbsoluteZoomPositionSpace,
                        s => s.URI,
                        config.DefaultAbsoluteZoomPositionSpace);

                    relPanTiltTranslation = GetDefaultSpace(spaces.RelativePanTiltTranslationSpace,
                        s => s.URI,
                        config.DefaultRelativePanTiltTranslationSpace);
                    relZoomTranslation = GetDefaultSpace(spaces.RelativeZoomTranslationSpace,
                        s => s.URI,
                        config.DefaultRelativeZoomTranslationSpace);

                    contPanTiltVelocity = GetDefaultSpace(spaces.ContinuousPanTiltVelocitySpace,
                        s => s.URI,
                        config.DefaultContinuousPanTiltVelocitySpace);
                    contZoomVelocity = GetDefaultSpace(spaces.ContinuousZoomVelocitySpace,
                        s => s.URI,
                        config.DefaultContinuousZoomVelocitySpace);

                    // The speed spaces come from the configuration's default PTZ speed vectors; if
                    // any link in that chain is null the lookup gets null and the field stays
                    // null.
                    absRelPanTiltSpeed = GetDefaultSpace(spaces.PanTiltSpeedSpace,
                        s => s.URI,
                        ((config != null) && (config.DefaultPTZSpeed != null) && (config.DefaultPTZSpeed.PanTilt != null))
                            ? config.DefaultPTZSpeed.PanTilt.space : null);

                    absRelZoomSpeed = GetDefaultSpace(spaces.ZoomSpeedSpace,
                        s => s.URI,
                        ((config != null) && (config.DefaultPTZSpeed != null) && (config.DefaultPTZSpeed.Zoom != null))
                            ? config.DefaultPTZSpeed.Zoom.space : null);
                }
            }

            public enum PtzAxis
            {
                pan, tilt, zoom
            }
            public enum PtzMovType
            {
                abs, rel, cont
            }
            public enum PtzSpaceType
            {
                pos, speed, vel, trans
            }
            public struct PtzAxisVal<T>
            {
                public readonly PtzAxis axis;
                public readonly T value;
                public PtzAxisVal(PtzAxis axis, T value)
                {
                    this.axis = axis;
                    this.value = value;
                }
            }

            public struct PtzVec<T>
            {
                public T pan, tilt, zoom;
                public T this[PtzAxis c]
                {
                    get
                    {
                        switch (c)
                        {
                            case PtzAxis.pan: return pan;
                            case PtzAxis.tilt: return tilt;
                            case PtzAxis.zoom: return zoom;
                            default: return default(T);
                        }
                    }
                    set
                    {
                        switch (c)
                        {
                            case PtzAxis.pan: pan = value; break;
                            case PtzAxis.tilt: tilt = value; break;
                            case PtzAxis.zoom: zoom = value; break;
                        }
                    }
                }

                public PtzVec(T defVal)
                {
                    pan = defVal;
                    tilt = defVal;
                    zoom = defVal;
                }
                public PtzVec(Func<PtzAxis, T> fact)
                {
                    pan = fact(PtzAxis.pan);
                    tilt = fact(PtzAxis.tilt);
                    zoom = fact(PtzAxis.zoom);
                }

                public PtzVec(T pan, T tilt, T zoom)
                {
                    this.pan = pan;
                    this.tilt = tilt;
                    this.zoom = zoom;
                }

                public PtzVec(IEnumerable<PtzAxisVal<T>> seq) : this()
                {
                    if (seq != null)
                    {
                        foreach (var item in seq)
                        {
                            this[item.axis] = item.value;
                        }
                    }
                }

                public IEnumerable<PtzAxisVal<T>> ToSeq()
                {
                    yield return new PtzAxisVal<T>(PtzAxis.pan, pan);
                    yield return new PtzAxisVal<T>(PtzAxis.tilt, tilt);
                    yield return new PtzAxisVal<T>(PtzAxis.zoom, zoom);
                }
            }
            static class Ptz
            {
                public static PtzVec<T> VecFromSeq<T>(IEnumerable<PtzAxisVal<T>> seq)
                {
                    return new PtzVec<T>(seq);
                }
                public static PtzAxisVal<T> AxisVal<T>(PtzAxis axis, T value)
                {
                    return new PtzAxisVal<T>(axis, value);
                }
                public static PtzVec<T> Vec<T>(T pan, T tilt, T zoom)
                {
                    return new PtzVec<T>(pan, tilt, zoom);
                }
                public static PtzVec<T> Vec<T>(Func<PtzAxis, T> fact)
                {
                    return new PtzVec<T>(fact);
                }
                public static IEnumerable<PtzAxis> axes
                {
                    get
                    {
                        yield return PtzAxis.pan;
                        yield return PtzAxis.tilt;
                        yield return PtzAxis.zoom;
                    }
                }
            }
        }





        /// <summary>
        /// Maps a signed direction and a 0–100 style level onto one axis's advertised velocity
        /// range.
        /// </summary>
        private class ContMov
        {

            public float level { get; private set; }
            public readonly Range<float> rng;
            public readonly float origin;
            /// <summary>
            /// Origin is the stop value: 0 when the range straddles zero, otherwise its midpoint,
            /// e.g. 0..1 gives 0.5 and -1..0 gives -0.5.
            /// </summary>
            private ContMov(float min, float max)
            {
                rng = new Range<float>(min, max);
                origin = 0f;
                if (min >= 0f || max <= 0f)
                {
                    // Halving before adding keeps the sum finite when Setup has widened the bounds
                    // to float.MinValue or float.MaxValue.
                    origin = rng.Coerce(rng, min / 2f + max / 2f);
                }
                // Default level; Setup overwrites it with the session speed.
                level = 50f;
            }
            /// <summary>
            /// Scales the distance from origin to max (or to min when inv) by level/100. For -1..1
            /// at level 76 this gives 0.76, or -0.76 inverted; for 0..1 it gives 0.88, or 0.12
            /// inverted; level 150 on -1..1 gives 1.5, clamped to 1.
            /// </summary>
            public float GetVal(bool inv)
            {
                var factor = inv ? (rng.min - origin) : (rng.max - origin);
                return rng.Coerce(rng, level / 100f * factor + origin);
            }
            /// <summary>
            /// Pan uses the X range and tilt the Y range of the same pan-tilt space; zoom uses the
            /// X range of the zoom space.
            /// </summary>
            public static PtzVec<FloatRange> GetVelRanges(PTZConfigurationOptions options)
            {
                var ranges = new PtzVec<FloatRange>();
                try
                {
                    // Only the first advertised space of each kind is used. A missing or empty
                    // array leaves only its own axes null. Any exception here, such as a null
                    // Spaces, leaves all three axes null, since ranges is assigned only after both
                    // lookups succeed.
                    var panTilt = (options.Spaces.ContinuousPanTiltVelocitySpace != null) ? options.Spaces.ContinuousPanTiltVelocitySpace.FirstOrDefault() : null;
                    var zoomSpace = (options.Spaces.ContinuousZoomVelocitySpace != null) ? options.Spaces.ContinuousZoomVelocitySpace.FirstOrDefault() : null;

                    FloatRange panTiltXRange, panTiltYRange;
                    if (panTilt != null)
                    {
                        panTiltXRange = panTilt.XRange;
                        panTiltYRange = panTilt.YRange;
                    }
                    else
                    {
                        panTiltYRange = panTiltXRange = null;
                    }

                    var zoomRange = (zoomSpace != null) ? zoomSpace.XRange : null;

                    ranges = new PtzVec<FloatRange>(panTiltXRange, panTiltYRange, zoomRange);
                }
                catch (Exception)
                {
                }
                return ranges;
            }
            /// <summary>
            /// Returns null when the axis has no range, either bound is NaN or min exceeds max;
            /// GetVelRanges is re-read for every axis.
            /// </summary>
            public static ContMov Setup(PtzAxis ax, PTZConfigurationOptions options, float speed)
            {
                ContMov cm = null;
                var r = GetVelRanges(options)[ax];
                if (r != null)
                {
                    var min = r.Min;
                    var max = r.Max;
                    if (!float.IsNaN(min) && !float.IsNaN(max) && min <= max)
                    {
                        // Infinite bounds become the finite float extremes so that the origin and
                        // GetVal arithmetic stay finite.
                        if (float.IsNegativeInfinity(min)) { min = float.MinValue; }
                        if (float.IsPositiveInfinity(max)) { max = float.MaxValue; }
                        cm = new ContMov(min, max);
                        cm.level = speed;
                        return cm;
                    }
                }
                return cm;
            }
        }

        /// <summary>
        /// Three-axis container the class uses for contMov and the velocity ranges.
        /// </summary>
        private struct PtzVec<T>
        {
            public T pan, tilt, zoom;
            /// <summary>
            /// Reading an axis outside the enum yields default(T), and writing one is ignored.
            /// </summary>
            public T this[PtzAxis c]
            {
                get
                {
                    switch (c)
                    {
                        case PtzAxis.pan: return pan;
                        case PtzAxis.tilt: return tilt;
                        case PtzAxis.zoom: return zoom;
                        default: return default(T);
                    }
                }
                set
                {
                    switch (c)
                    {
                        case PtzAxis.pan: pan = value; break;
                        case PtzAxis.tilt: tilt = value; break;
                        case PtzAxis.zoom: zoom = value; break;
                    }
                }
            }

            public PtzVec(T defVal)
            {
                pan = defVal;
                tilt = defVal;
                zoom = defVal;
            }
            /// <summary>
            /// The factory is called once per axis, in pan, tilt, zoom order.
            /// </summary>
            public PtzVec(Func<PtzAxis, T> fact)
            {
                pan = fact(PtzAxis.pan);
                tilt = fact(PtzAxis.tilt);
                zoom = fact(PtzAxis.zoom);
            }

            public PtzVec(T pan, T tilt, T zoom)
            {
                this.pan = pan;
                this.tilt = tilt;
                this.zoom = zoom;
            }

            /// <summary>
            /// Starts from all defaults; later entries for the same axis overwrite earlier ones,
            /// and a null sequence leaves everything at default.
            /// </summary>
            public PtzVec(IEnumerable<PtzAxisVal<T>> seq) : this()
            {
                if (seq != null)
                {
                    foreach (var item in seq)
                    {
                        this[item.axis] = item.value;
                    }
                }
            }

            public IEnumerable<PtzAxisVal<T>> ToSeq()
            {
                yield return new PtzAxisVal<T>(PtzAxis.pan, pan);
                yield return new PtzAxisVal<T>(PtzAxis.tilt, tilt);
                yield return new PtzAxisVal<T>(PtzAxis.zoom, zoom);
            }
        }
        /// <summary>
        /// Shorthand factories for PtzVec and PtzAxisVal; axes yields pan, tilt, zoom in that
        /// order.
        /// </summary>
        private class Ptz
        {
            public static PtzVec<T> VecFromSeq<T>(IEnumerable<PtzAxisVal<T>> seq)
            {
                return new PtzVec<T>(seq);
            }
            public static PtzAxisVal<T> AxisVal<T>(PtzAxis axis, T value)
            {
                return new PtzAxisVal<T>(axis, value);
            }
            public static PtzVec<T> Vec<T>(T pan, T tilt, T zoom)
            {
                return new PtzVec<T>(pan, tilt, zoom);
            }
            public static PtzVec<T> Vec<T>(Func<PtzAxis, T> fact)
            {
                return new PtzVec<T>(fact);
            }
            public static IEnumerable<PtzAxis> axes
            {
                get
                {
                    yield return PtzAxis.pan;
                    yield return PtzAxis.tilt;
                    yield return PtzAxis.zoom;
                }
            }
        }

        private enum PtzAxis
        {
            pan, tilt, zoom
        }
        private enum PtzMovType
        {
            abs, rel, cont
        }
        private enum PtzSpaceType
        {
            pos, speed, vel, trans
        }




        private struct PtzAxisVal<T>
        {
            public readonly PtzAxis axis;
            public readonly T value;
            public PtzAxisVal(PtzAxis axis, T value)
            {
                this.axis = axis;
                this.value = value;
            }
        }

        /// <summary>
        /// Holds, for each movement kind, the supported space whose URI matches the PTZ
        /// configuration's default.
        /// </summary>
        private struct PtzSpacesConfig
        {
            public Space2DDescription absPanTiltPosition;
            public Space1DDescription absZoomPosition;

            public Space2DDescription relPanTiltTranslation;
            public Space1DDescription relZoomTranslation;

            public Space2DDescription contPanTiltVelocity;
            public Space1DDescription contZoomVelocity;

            public Space1DDescription absRelPanTiltSpeed;
            public Space1DDescription absRelZoomSpeed;

            /// <summary>
            /// Same matching rule as in PtzView: the first entry whose URI equals def, or null.
            /// </summary>
            public static T GetDefaultSpace<T>(T[] supported, Func<T, string> getUri, string def) where T : class
            {
                return ((supported != null) && (supported.Length != 0) && (!string.IsNullOrEmpty(def)))
                    ? supported.FirstOrDefault(s => getUri(s) == def)
                    : default(T);
            }

            public void Setup(PTZConfiguration config, PTZSpaces spaces)
            {
                absPanTiltPosition = GetDefaultSpace(spaces.AbsolutePanTiltPositionSpace,
                    s => s.URI,
                    config.DefaultAbsolutePantTiltPositionSpace);
                absZoomPosition = GetDefaultSpace(spaces.AbsoluteZoomPositionSpace,
                    s => s.URI,
                    config.DefaultAbsoluteZoomPositionSpace);

                relPanTiltTranslation = GetDefaultSpace(spaces.RelativePanTiltTranslationSpace,
                    s => s.URI,
                    config.DefaultRelativePanTiltTranslationSpace);
                relZoomTranslation = GetDefaultSpace(spaces.RelativeZoomTranslationSpace,
                    s => s.URI,
                    config.DefaultRelativeZoomTranslationSpace);

                contPanTiltVelocity = GetDefaultSpace(spaces.ContinuousPanTiltVelocitySpace,
                    s => s.URI,
                    config.DefaultContinuousPanTiltVelocitySpace);
                contZoomVelocity = GetDefaultSpace(spaces.ContinuousZoomVelocitySpace,
                    s => s.URI,
                    config.DefaultContinuousZoomVelocitySpace);

                absRelPanTiltSpeed = GetDefaultSpace(spaces.PanTiltSpeedSpace,
                    s => s.URI,
                    ((config != null) && (config.DefaultPTZSpeed != null) && (config.DefaultPTZSpeed.PanTilt != null))
                        ? config.DefaultPTZSpeed.PanTilt.space : null);

                absRelZoomSpeed = GetDefaultSpace(spaces.ZoomSpeedSpace,
                    s => s.URI,
                    ((config != null) && (config.DefaultPTZSpeed != null) && (config.DefaultPTZSpeed.Zoom != null))
                        ? config.DefaultPTZSpeed.Zoom.space : null);
            }
        }
    }
}
