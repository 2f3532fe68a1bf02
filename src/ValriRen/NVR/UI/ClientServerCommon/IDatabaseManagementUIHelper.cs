namespace ValriRen.NVR.UI.ClientServerCommon
{
    /// <summary>
    /// Handed to WindowCreateDP by the application that opens it.
    /// </summary>
    public interface IDatabaseManagementUIHelper
    {
        string GetFirstAvailableNonOSFixedDrive();
        bool BrowseForPath(out string selected_path);
        long GetFreeSpace(string path);
        long CalculateSpaceToUse(long free_space, int percentage);
    }
}
