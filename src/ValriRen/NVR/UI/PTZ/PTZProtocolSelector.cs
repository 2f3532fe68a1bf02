/*
 * Maps the device's PTZ property string to a protocol implementation and, separately, to a
 * configuration editor. Both methods read the same property with an empty-string default and
 * compare it against each known protocol constant in turn. Either method returns null when nothing
 * matches, and some protocols get a NullPTZProtocol or no editor.
 */
using ValriRen.NVR.DeviceDiscovery;

namespace ValriRen.NVR.UI.PTZ
{
    /// <summary>
    /// Selects PTZ protocol implementations and editors
    /// </summary>
    public static class PTZProtocolSelector
    {
        /// <summary>
        /// This function selects the correct IPTZProtocol implementation
        /// based on the device configuration
        /// </summary>
        /// <param name="device">The device for which to select an IPTZProtocol</param>
        /// <returns></returns>
        public static IPTZProtocol SelectProtocol(CaptureDevice device)   
        {
            // A fresh Constants instance supplies the property key and protocol names on each
            // call.
            Constants _constants = new Constants();
            IPTZProtocol ret = null;

            // The match is exact string equality with the protocol constant, and the property is
            // read again for each comparison.
            if (device.Properties.Get<string>(_constants.VIDEOCAPTURE.DEVICE.PROPERTIES.PTZ, string.Empty) == _constants.PTZ.PROTOCOLS.PTZ_PROTOCOL_ONVIF)
            {
                ret = new ValriRen.NVR.ONVIF.PTZControl();
            }
            else if (device.Properties.Get<string>(_constants.VIDEOCAPTURE.DEVICE.PROPERTIES.PTZ, string.Empty) == _constants.PTZ.PROTOCOLS.PTZ_PROTOCOL_RS485PELCOD)
            {
                ret = new RS485PelcoDControl();
            }
            else if (device.Properties.Get<string>(_constants.VIDEOCAPTURE.DEVICE.PROPERTIES.PTZ, string.Empty) == _constants.PTZ.PROTOCOLS.PTZ_PROTOCOL_RS485PELCOP)
            {
                // Pelco-P over RS-485 and both IP Pelco variants map to NullPTZProtocol, whose
                // commands do nothing.
                ret = new NullPTZProtocol();
            }
            else if (device.Properties.Get<string>(_constants.VIDEOCAPTURE.DEVICE.PROPERTIES.PTZ, string.Empty) == _constants.PTZ.PROTOCOLS.PTZ_PROTOCOL_RS485PELCOD_IP)
            {
                ret = new NullPTZProtocol();
            }
            else if (device.Properties.Get<string>(_constants.VIDEOCAPTURE.DEVICE.PROPERTIES.PTZ, string.Empty) == _constants.PTZ.PROTOCOLS.PTZ_PROTOCOL_RS485PELCOP_IP)
            {
                ret = new NullPTZProtocol();
            }
            else if (device.Properties.Get<string>(_constants.VIDEOCAPTURE.DEVICE.PROPERTIES.PTZ, string.Empty) == _constants.PTZ.PROTOCOLS.PTZ_PROTOCOL_ACTI_IP)
            {
                ret = new ACTiIPControl();
            }
            else if (device.Properties.Get<string>(_constants.VIDEOCAPTURE.DEVICE.PROPERTIES.PTZ, string.Empty) == _constants.PTZ.PROTOCOLS.PTZ_PROTOCOL_HTTP_GENERIC)
            {
                ret = new HTTPGenericControl();
            }

            // Null for an unset or unrecognised protocol, so callers must check the result before
            // using it.
            return ret;
        }


        /// <summary>
        /// This functions select the correct IPTZProtocol implementation
        /// based on the device configuration
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
        public static IPTZProtocolEditor SelectProtocolEditor(CaptureDevice device)
        {
            Constants _constants = new Constants();
            IPTZProtocolEditor ret = null;

            if (device.Properties.Get<string>(_constants.VIDEOCAPTURE.DEVICE.PROPERTIES.PTZ, string.Empty) == _constants.PTZ.PROTOCOLS.PTZ_PROTOCOL_ONVIF)
            {
                // ONVIF, like the IP Pelco variants, has no editor, so null here does not mean the
                // protocol is unknown.
                ret = null;
            }
            else if (device.Properties.Get<string>(_constants.VIDEOCAPTURE.DEVICE.PROPERTIES.PTZ, string.Empty) == _constants.PTZ.PROTOCOLS.PTZ_PROTOCOL_RS485PELCOD)
            {
                // Pelco-D and Pelco-P share the RS-485 serial settings editor.
                ret = new RS485ConfigEditor();
            }
            else if (device.Properties.Get<string>(_constants.VIDEOCAPTURE.DEVICE.PROPERTIES.PTZ, string.Empty) == _constants.PTZ.PROTOCOLS.PTZ_PROTOCOL_RS485PELCOP)
            {
                ret = new RS485ConfigEditor();
            }
            else if (device.Properties.Get<string>(_constants.VIDEOCAPTURE.DEVICE.PROPERTIES.PTZ, string.Empty) == _constants.PTZ.PROTOCOLS.PTZ_PROTOCOL_RS485PELCOD_IP)
            {
                ret = null;
            }
            else if (device.Properties.Get<string>(_constants.VIDEOCAPTURE.DEVICE.PROPERTIES.PTZ, string.Empty) == _constants.PTZ.PROTOCOLS.PTZ_PROTOCOL_RS485PELCOP_IP)
            {
                ret = null;
            }
            else if (device.Properties.Get<string>(_constants.VIDEOCAPTURE.DEVICE.PROPERTIES.PTZ, string.Empty) == _constants.PTZ.PROTOCOLS.PTZ_PROTOCOL_ACTI_IP)
            {
                ret = new ACTiIPConfigEditor();
            }
            else if (device.Properties.Get<string>(_constants.VIDEOCAPTURE.DEVICE.PROPERTIES.PTZ, string.Empty) == _constants.PTZ.PROTOCOLS.PTZ_PROTOCOL_HTTP_GENERIC)
            {
                ret = new HttpGenericConfigEditor();
            }
            // Null covers both a protocol without an editor and an unrecognised one; the result
            // alone cannot tell them apart.
            return ret;
        }
    }
}
