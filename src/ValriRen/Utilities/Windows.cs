using System;
using System.Runtime.InteropServices;

namespace ValriRen.Utilities
{
    public class Windows
    {
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        static extern IntPtr FindWindow(string class_name, string window_name);

        /// <summary>
        /// The handle of a top-level window with that title, IntPtr.Zero when there is none.
        /// </summary>
        public IntPtr WindowExists(string window_name)
        {
            return FindWindow(null, window_name);
        }
    }
}
