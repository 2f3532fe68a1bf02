using System.Collections.Generic;
using ValriRen.NVR.UserAccess;

namespace ValriRen.NVR.UI.ClientServerCommon
{
    /// <summary>
    /// Handed to UserInterface by the application that opens it (UserManager has the user
    /// members).
    /// </summary>
    public interface IUserManagerUIHelper
    {
        List<UserInformation> GetUsers();
        bool Add(UserInformation user);
        bool Update(string find_username, UserInformation user);
        void Remove(string username);
        bool IsAnyAdminUserLeft(string ignore_this_username);
        int GetMaximumSupportedCameras();
        Dictionary<int, string> GetCameraNames();
    }
}
