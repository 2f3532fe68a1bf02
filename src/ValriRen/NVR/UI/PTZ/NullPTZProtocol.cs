/*
 * Implements IPTZProtocol without any device I/O. Every command method returns without acting,
 * queries return empty lists or empty results, and starting a session reports failure.
 * PTZProtocolSelector returns it for the Pelco-P setting and both IP Pelco settings, so callers
 * still get a non-null protocol for those devices.
 */
using System;
using System.Collections.Generic;
using ValriRen.NVR.DeviceDiscovery;
using ValriRen.NVR.ONVIF;
using ValriRen.WCF.Utilities;

namespace ValriRen.NVR.UI.PTZ
{
    /// <summary>
    /// PTZ protocol that performs no operations
    /// </summary>
    public class NullPTZProtocol : IPTZProtocol
    {
        /// <summary>
        /// Only DefaultSpeed keeps what is assigned. The minimum and maximum setters drop the
        /// value, so those two always read 0.
        /// </summary>
        public int DefaultSpeed { get { return _DefaultSpeed; } set { _DefaultSpeed = value; } }
        public int MinimumSpeed { get { return _MinimumSpeed; } set { int i = value; } }
        public int MaximumSpeed { get { return _MaximumSpeed; } set { int i = value; } }

        int _MinimumSpeed = 0;
        int _MaximumSpeed = 0;
        int _DefaultSpeed = 0;


        /// <summary>
        /// Always returns false, reporting that no session was opened.
        /// </summary>
        public bool PTZStartSession(CaptureDevice device, float speed)
        {
            bool ret = false;
            return ret;
        }

        public void MoveContinous(CaptureDevice device, PTZCommands.PTZDirection direction, PTZCommands.PTZDirection zoom, float speed)
        {
        }

        public void SetPreset(CaptureDevice device, int preset_number)
        {
        }

        public void GotoPreset(CaptureDevice device, float speed, int preset_number)
        {
        }

        /// <summary>
        /// Returns a new empty list rather than null, so callers can enumerate it without a null
        /// check.
        /// </summary>
        public List<int> GetPresets(CaptureDevice device)
        {
            List<int> ret = new List<int>();
            return ret;
        }

        public void ClearAllPresets(CaptureDevice device)
        {
        }

        public void RemovePreset(CaptureDevice device, int preset_number)
        {
        }

        public void PTZStop()
        {
        }

        /// <summary>
        /// Returns a default-constructed result without invoking codeBlock, whatever attempts is.
        /// </summary>
        public ServiceResult<TResult> CallProcedure<TResult>(Func<IPTZProtocol, TResult> codeBlock, int attempts = 1)
        {
            ServiceResult<TResult> ret = new ServiceResult<TResult>();
            return ret;
        }

        public ServiceResult CallProcedure(Action<IPTZProtocol> codeBlock, int attempts = 1)
        {
            ServiceResult ret = new ServiceResult();
            return ret;
        }

        public void PTZEndSession(CaptureDevice device)
        {

        }

    }
}
