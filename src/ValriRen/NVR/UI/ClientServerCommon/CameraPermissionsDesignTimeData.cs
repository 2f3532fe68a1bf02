using System.Collections.ObjectModel;

namespace ValriRen.NVR.UI.ClientServerCommon
{
    /// <summary>
    /// DO NOT REMOVE
    /// XAML placeholder.
    /// </summary>
    public class CameraPermissionsDesignTimeData : ObservableCollection<CameraPermissionsDisplaySource>
    {
        // -----------------------------------------------------------------------
        /// <summary>
        /// Constructor.
        /// </summary>
        public CameraPermissionsDesignTimeData()
        {
            // Sixteen designer-only rows numbered 1 to 16 with blank names. They are used only
            // through d:DataContext.
            for (int n = 1; n < 17; n++)
            {
                Add(new CameraPermissionsDisplaySource(n, true, string.Empty));
            }// for()
        }// CameraPermissionsDesignTimeData()
    }// CameraPermissionsDesignTimeData
}// namespace
