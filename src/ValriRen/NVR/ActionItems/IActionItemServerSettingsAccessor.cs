using System.Collections.Generic;

namespace ValriRen.NVR.ActionItems
{
    /// <summary>
    /// The server's side of action and event items, handed in by the caller (ActionItemFactory.Create):
    /// camera names by ID, device properties and their values, and named data stored per item.
    /// </summary>
    public interface IActionItemServerSettingsAccessor
    {
        Dictionary<int, string> GetDeviceInfo(bool all_camera_option);
        List<string> GetDeviceProperties();
        List<string> GetDevicePropertyValues(string property_name);
        byte[] GetData(string name, string reference);
        void SetData(string name, string reference, byte[] data);
        void RemoveData(string name, string reference);
    }
}
