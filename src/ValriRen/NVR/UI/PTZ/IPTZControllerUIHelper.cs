/*
 * Carries the PTZ panel's commands to a device. Every member names the CaptureDevice it acts on,
 * and speeds are ints whose limits and default come from the three speed queries. Move, zoom and
 * focus run continuously in a direction until Stop is called.
 */
using System.Collections.Generic;
using ValriRen.NVR.DeviceDiscovery;

namespace ValriRen.NVR.UI.PTZ
{
    /// <summary>
    /// Handed in by the caller of PTZController: carries the panel's commands to the device
    /// </summary>
    public interface IPTZControllerUIHelper
    {
        bool StartSession(CaptureDevice device);
        void EndSession(CaptureDevice device);
        void MoveContinous(CaptureDevice device, PTZCommands.PTZDirection direction, int speed);
        void ZoomContinous(CaptureDevice device, PTZCommands.PTZDirection zoom, int speed);
        void FocusContinous(CaptureDevice device, PTZCommands.PTZDirection focus, int speed);
        void GotoPreset(CaptureDevice device, int preset_number, string preset_name, int speed);
        void Stop(CaptureDevice device);
        int SetPreset(CaptureDevice device, string preset_name);
        void SavePresets(CaptureDevice device, Dictionary<int, string> presets);
        /// <summary>
        /// Presets keyed by number with their names, the same shape that SavePresets takes.
        /// </summary>
        Dictionary<int, string> LoadPresets(CaptureDevice device);
        void DeletePreset(CaptureDevice device, int preset_number);
        int GetMinimumSpeed(CaptureDevice device);
        int GetMaximumSpeed(CaptureDevice device);
        int GetDefaultSpeed(CaptureDevice device);
    }
}
