/*
 * Defines a PTZ protocol that drives a CaptureDevice with float speeds, while its speed limits are
 * ints. CallProcedure runs a code block against the protocol, allowing a number of attempts, and
 * wraps the outcome in a ServiceResult.
 */
using System;
using System.Collections.Generic;
using ValriRen.NVR.DeviceDiscovery;
using ValriRen.WCF.Utilities;

namespace ValriRen.NVR.UI.PTZ
{
    /// <summary>
    /// A PTZ protocol implementation (see PTZProtocolSelector)
    /// </summary>
    public interface IPTZProtocol
    {
        int DefaultSpeed { get; set; }
        int MinimumSpeed { get; set; }
        int MaximumSpeed { get; set; }

        bool PTZStartSession(CaptureDevice device, float speed);
        /// <summary>
        /// Pan/tilt direction and zoom travel in one call here, unlike the controller helper's
        /// separate MoveContinous and ZoomContinous.
        /// </summary>
        void MoveContinous(CaptureDevice device, PTZCommands.PTZDirection direction, PTZCommands.PTZDirection zoom, float speed);
        void SetPreset(CaptureDevice device, int preset_number);
        void GotoPreset(CaptureDevice device, float speed, int preset_number);
        List<int> GetPresets(CaptureDevice device);
        void ClearAllPresets(CaptureDevice device);
        void RemovePreset(CaptureDevice device, int preset_number);
        void PTZStop();
        /// <summary>
        /// With the default of 1, the block gets a single attempt.
        /// </summary>
        ServiceResult<TResult> CallProcedure<TResult>(Func<IPTZProtocol, TResult> codeBlock, int attempts = 1);
        ServiceResult CallProcedure(Action<IPTZProtocol> codeBlock, int attempts = 1);
        void PTZEndSession(CaptureDevice device);
    }
}
