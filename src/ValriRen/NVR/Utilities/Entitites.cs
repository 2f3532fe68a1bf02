/*
 * Provides three WPF and Windows helpers: mouse-wheel zoom with drag panning for a scroll viewer,
 * a cached application version lookup, and launching of an embedded TightVNC viewer or an
 * installed TightVNC server. For zoom, the wheel records the pointer's spot on the grid and moves
 * the slider. The slider's change rescales the transform. The scroll viewer's extent change then
 * shifts the offsets so the recorded spot, or else the viewport centre, stays in place. The VNC
 * viewer is written from an assembly resource into a temp folder before it is run.
 */
using System;
using System.Collections.Generic;

namespace ValriRen.NVR.Utilities
{
    /// <summary>
    /// Ties a slider, a scale transform, a scroll viewer and the grid hosting the scaled content
    /// together, so that wheel, slider and drag input all funnel through the scroll viewer's
    /// offsets.
    /// </summary>
    public class ImageZoomHandler
    {
        System.Windows.Controls.ScrollViewer _scroll_viewer = null;
        System.Windows.Controls.Slider _slider = null;
        System.Windows.Media.ScaleTransform _scale_transform = null;
        System.Windows.Controls.Grid _viewbox_parent_grid = null;

        /// <summary>
        /// Anchor points in grid coordinates, recorded before a zoom and compared with their new
        /// grid position once the extent has changed.
        /// </summary>
        System.Windows.Point? lastCenterPositionOnTarget;
        System.Windows.Point? lastMousePositionOnTarget;
        /// <summary>
        /// Set only while a left-button drag is in progress; null means mouse moves do not pan.
        /// </summary>
        System.Windows.Point? lastDragPoint;

        /// <summary>
        /// Every handler checks this flag first, so setting it false suspends zoom and pan without
        /// unsubscribing anything.
        /// </summary>
        public bool HandleZoom
        {
            get;
            set;
        }

        public ImageZoomHandler(System.Windows.Controls.Slider slider, System.Windows.Controls.ScrollViewer scroll_viewer, System.Windows.Media.ScaleTransform scale_transform, System.Windows.Controls.Grid viewbox_parent_grid)
        {
            _slider = slider;
            _scroll_viewer = scroll_viewer;
            _scale_transform = scale_transform;
            _viewbox_parent_grid = viewbox_parent_grid;

            _scroll_viewer.ScrollChanged += OnScrollViewerScrollChanged;
            _scroll_viewer.MouseLeftButtonUp += OnMouseLeftButtonUp;
            // Listening to both the preview and the bubbling button-up makes sure the drag ends
            // and capture is released even if a child marks the bubbling event handled.
            _scroll_viewer.PreviewMouseLeftButtonUp += OnMouseLeftButtonUp;
            _scroll_viewer.PreviewMouseWheel += OnPreviewMouseWheel;
            _scroll_viewer.PreviewMouseLeftButtonDown += OnMouseLeftButtonDown;
            _scroll_viewer.MouseMove += OnMouseMove;
            _slider.ValueChanged += OnSliderValueChanged;

            HandleZoom = true;

        }

        void OnMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (HandleZoom)
            {
                if (lastDragPoint.HasValue)
                {
                    System.Windows.Point posNow = e.GetPosition(_scroll_viewer);

                    // The content follows the cursor: dragging 10 pixels right gives dX 10 and
                    // lowers the horizontal offset by 10.
                    double dX = posNow.X - lastDragPoint.Value.X;
                    double dY = posNow.Y - lastDragPoint.Value.Y;

                    lastDragPoint = posNow;
                    _scroll_viewer.ScrollToHorizontalOffset(_scroll_viewer.HorizontalOffset - dX);
                    _scroll_viewer.ScrollToVerticalOffset(_scroll_viewer.VerticalOffset - dY);
                }
            }
        }

        void OnMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (HandleZoom)
            {
                System.Windows.Point posNow = e.GetPosition(_scroll_viewer);

                // Limits drag starts to the viewport area, so presses beyond the viewport width or
                // height do not begin a pan.
                bool _in_region = posNow.X <= _scroll_viewer.ViewportWidth && posNow.Y < _scroll_viewer.ViewportHeight;
                if (_in_region)
                {
                    _scroll_viewer.Cursor = System.Windows.Input.Cursors.SizeAll;
                    lastDragPoint = posNow;
                    // Capturing the mouse keeps MouseMove and button-up arriving at the scroll
                    // viewer when the pointer leaves it mid-drag.
                    System.Windows.Input.Mouse.Capture(_scroll_viewer);
                }
            }
        }
        void OnPreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            if (HandleZoom)
            {
                // Recorded before the slider moves, so the scroll-changed handler can keep this
                // grid point under the pointer; it stays set until the next extent change consumes
                // it.
                lastMousePositionOnTarget = System.Windows.Input.Mouse.GetPosition(_viewbox_parent_grid);

                if (e.Delta > 0)
                {
                    // Each wheel event moves the zoom by a fixed 0.25 whatever the delta size; the
                    // slider coerces the value into its own minimum and maximum, so at a limit no
                    // change event fires.
                    _slider.Value += 0.25;
                }
                if (e.Delta < 0)
                {
                    _slider.Value -= 0.25;
                }

                // Marking the event handled stops the scroll viewer from also scrolling its
                // content on the wheel.
                e.Handled = true;
            }
        }

        void OnMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (HandleZoom)
            {
                _scroll_viewer.Cursor = System.Windows.Input.Cursors.Arrow;
                _scroll_viewer.ReleaseMouseCapture();
                lastDragPoint = null;
            }
        }

        void OnSliderValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
        {
            if (HandleZoom)
            {
                // Both axes get the slider value, so zoom is always uniform; a value of 1.5 draws
                // the content at 150 percent.
                _scale_transform.ScaleX = e.NewValue;
                _scale_transform.ScaleY = e.NewValue;

                var centerOfViewport = new System.Windows.Point(_scroll_viewer.ViewportWidth / 2, _scroll_viewer.ViewportHeight / 2);
                // Records the viewport centre on the grid, used as the anchor when the zoom did
                // not come from the wheel.
                lastCenterPositionOnTarget = _scroll_viewer.TranslatePoint(centerOfViewport, _viewbox_parent_grid);
            }
        }

        void OnScrollViewerScrollChanged(object sender, System.Windows.Controls.ScrollChangedEventArgs e)
        {
            if (HandleZoom)
            {

                // Only extent changes come from rescaling; plain scrolls, including the ones
                // issued below, leave the extent unchanged and are ignored.
                if (e.ExtentHeightChange != 0 || e.ExtentWidthChange != 0)
                {
                    System.Windows.Point? targetBefore = null;
                    System.Windows.Point? targetNow = null;

                    // A pending wheel position takes priority over the viewport centre; with
                    // neither recorded, nothing is adjusted.
                    if (!lastMousePositionOnTarget.HasValue)
                    {
                        if (lastCenterPositionOnTarget.HasValue)
                        {
                            var centerOfViewport = new System.Windows.Point(_scroll_viewer.ViewportWidth / 2, _scroll_viewer.ViewportHeight / 2);
                            System.Windows.Point centerOfTargetNow = _scroll_viewer.TranslatePoint(centerOfViewport, _viewbox_parent_grid);

                            targetBefore = lastCenterPositionOnTarget;
                            targetNow = centerOfTargetNow;
                        }
                    }
                    else
                    {
                        targetBefore = lastMousePositionOnTarget;
                        targetNow = System.Windows.Input.Mouse.GetPosition(_viewbox_parent_grid);

                        // The wheel anchor is consumed once, so a later slider-driven zoom falls
                        // back to the centre anchor.
                        lastMousePositionOnTarget = null;
                    }

                    if (targetBefore.HasValue)
                    {
                        double dXInTargetPixels = targetNow.Value.X - targetBefore.Value.X;
                        double dYInTargetPixels = targetNow.Value.Y - targetBefore.Value.Y;

                        // Converts grid-coordinate drift into scroll pixels: with ExtentWidth 800
                        // and grid ActualWidth 400 the factor is 2, so an anchor that drifted from
                        // x 100 to x 80 gives dX −20 and raises the horizontal offset by 40.
                        double multiplicatorX = e.ExtentWidth / _viewbox_parent_grid.ActualWidth;
                        double multiplicatorY = e.ExtentHeight / _viewbox_parent_grid.ActualHeight;

                        double newOffsetX = _scroll_viewer.HorizontalOffset - dXInTargetPixels * multiplicatorX;
                        double newOffsetY = _scroll_viewer.VerticalOffset - dYInTargetPixels * multiplicatorY;

                        // A zero-sized grid and extent give 0/0 in the factor, and the NaN would
                        // carry into the offsets, so the scroll is skipped.
                        if (double.IsNaN(newOffsetX) || double.IsNaN(newOffsetY))
                        {
                            return;
                        }

                        _scroll_viewer.ScrollToHorizontalOffset(newOffsetX);
                        _scroll_viewer.ScrollToVerticalOffset(newOffsetY);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Resolves the application version once per process, from the first line of ver.txt in the
    /// init folder or else the init file's "version" entry.
    /// </summary>
    public static class Version
    {
        private static string _version = string.Empty;

        public static string GetVersion()
        {
            // A non-empty cached value is returned directly; an empty result is stored as empty,
            // so the next call repeats the file lookup.
            string ret_val = _version;

            if (string.IsNullOrEmpty(ret_val))
            {
                Constants constant = new Constants();
                string section = string.Empty;
                string file_name = string.Empty;

                file_name = System.IO.Path.Combine(constant.APPLICATION.FOLDERS.APPLICATION_INIT_FOLDER, @"ver.txt");

                try
                {
                    if (System.IO.File.Exists(file_name))
                    {
                        // Only the first line is used; an empty file leaves the result empty and
                        // triggers the INI fallback.
                        string[] lines = System.IO.File.ReadAllLines(file_name);
                        if (lines.Length > 0)
                        {
                            ret_val = lines[0];
                        }
                    }
                    else
                    {
                        ValriRen.NVR.Logging.Log.WriteToAppCrashLog("Version.GetVersion()", "Version File Not Found , version file : " + file_name);
                    }
                }
                catch (System.Exception)
                {
                    ret_val = string.Empty;
                    ValriRen.NVR.Logging.Log.WriteToAppCrashLog("Version.GetVersion()", "Version File Read Error , version file : " + file_name);
                }

                // Covers a missing file, a read error and a blank first line alike.
                if (string.IsNullOrWhiteSpace(ret_val))
                {
                    file_name = System.IO.Path.Combine(constant.APPLICATION.FOLDERS.APPLICATION_INIT_FOLDER, constant.APPLICATION.FILENAMES.APPLICATION_INIT_FILENAME);
                    System.Collections.Generic.Dictionary<string, string> ini_data = ValriRen.Utilities.BasicINIFile.Read(file_name, out section);
                    if (ini_data.Count > 0)
                    {
                        BasicPropertyBag properties = new BasicPropertyBag(ini_data);
                        // Falls back to empty when the key is absent, which is then logged.
                        ret_val = properties.Get<string>("version", string.Empty);
                        if (string.IsNullOrWhiteSpace(ret_val))
                        {
                            ValriRen.NVR.Logging.Log.WriteToAppCrashLog("Version.GetVersion()", "No Version Information Found, version file : " + file_name);
                        }
                    }
                    else
                    {
                        ValriRen.NVR.Logging.Log.WriteToAppCrashLog("Version.GetVersion()", "Version File Not Found , version file : " + file_name);
                    }
                }

                // Whatever was found, even empty, replaces the cache.
                _version = ret_val;
            }
            return ret_val;
        }
    }

    /// <summary>
    /// Runs a TightVNC viewer stored as an embedded resource, and locates and drives an installed
    /// TightVNC server.
    /// </summary>
    public class TightVNC
    {
        public string ErrorMessage { get; set; }

        #region VNC start

        /// <summary>
        /// Starts the selected VNC program to connect to this host.
        /// </summary>
        /// <param name="host">Remote's IP as a string</param>
        /// <returns>True if started, false otherwise.</returns>
        public bool Start(System.Windows.Window owner, string host, int port)
        {

            // With an owner window the launch runs through the progress dialog call; without one
            // it runs directly on the caller's thread.
            bool ret_val = false;
            if (owner != null)
            {
                ret_val = ValriRen.NVR.UI.ProgressUI.AsyncProgressDialog.ShowDialog(owner, (object state, ValriRen.NVR.UI.ProgressUI.ProgressUIUpdateCallbackDelegate async_cb) =>
                    {

                        bool async_ret_val = _StartVNC(host, port);
                        return async_ret_val;

                    }, null);
            }
            else
            {
                ret_val = _StartVNC(host, port);
            }
            return ret_val;
        }

        #endregion VNC start

        private bool _StartVNC(string ipaddress, int port)
        {
            // Out-of-range ports become 5900, so a caller passing 0 connects to host::5900.
            if (port < 1 || port > 65536)
                port = 5900;

            bool ret_val = false;
            // Kept as the error text only if extraction fails; otherwise the launch overwrites it,
            // with empty on success, before it is copied to ErrorMessage.
            string message = "Error creating VNC Viewer instance.";
            string path_to_exe;
            ret_val = _ExtractVNC(out path_to_exe);
            if (ret_val)
                ret_val = _StartVNC(path_to_exe, ipaddress, port, out message);

            ErrorMessage = message;

            return ret_val;
        }

        /// <summary>
        /// Checks that a host name cannot add further command line arguments.
        /// </summary>
        private static bool _IsSafeHost(string host)
        {
            // A null host is accepted; concatenation then yields arguments such as "::5900".
            if (host == null)
                return true;

            foreach (char ch in host)
            {
                // A host like "a b" or one containing a quote is rejected, since it would split
                // into further arguments.
                if (char.IsWhiteSpace(ch) || ch == '"')
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Initiaties the remote connection.
        /// </summary>
        /// <param name="path"></param>
        /// <param name="ipaddress">Remote's IP as a string</param>
        /// <returns></returns>
        private bool _StartVNC(string path, string ipaddress, int port, out string message)
        {
            bool ret_val = false;
            message = string.Empty;

            if (!_IsSafeHost(ipaddress))
            {
                message = "Invalid host name.";
                return ret_val;
            }

            try
            {
                System.Diagnostics.Process p = new System.Diagnostics.Process();
                p.StartInfo.FileName = path;
                // The viewer is given a single argument of the form host::port.
                p.StartInfo.Arguments = ipaddress + "::" + port.ToString();
                ret_val = p.Start();
            }
            catch (System.Exception erx)
            {
                message = erx.Message;
            }

            return ret_val;
        }

        /// <summary>
        /// Extracts the TightVNC embedded assembly.
        /// </summary>
        /// <param name="path_to_exe">the path to the selected executable</param>
        /// <returns>True on success, false otherwise.</returns>
        private bool _ExtractVNC(out string path_to_exe)
        {
            path_to_exe = string.Empty;
            bool success = false;
            // Scans every manifest resource; each one whose name contains the viewer file name is
            // written out, and the returned flag reflects the last match.
            System.Reflection.Assembly _assembly = System.Reflection.Assembly.GetExecutingAssembly(); ;
            string[] resources = _assembly.GetManifestResourceNames();
            foreach (string name in resources)
            {
                if (name.ToLower().Contains("tvnviewer.exe"))
                {
                    string folder_name = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "SGVNCtemp");
                    try
                    {
                        System.IO.Directory.CreateDirectory(folder_name);
                        success = true;
                    }
                    catch (System.Exception)
                    { }

                    System.IO.FileInfo fi = null;
                    string path_to_file = string.Empty;
                    bool exists = false;
                    if (success)
                    {
                        // The full manifest resource name becomes the file name in the temp
                        // subfolder.
                        path_to_file = System.IO.Path.Combine(folder_name, name);
                        fi = new System.IO.FileInfo(path_to_file);
                        exists = fi.Exists;
                    }

                    // An already extracted file is reused as is and not rewritten.
                    if (success && !exists)
                    {
                        try
                        {
                            success = false;
                            using (System.IO.FileStream fs = fi.OpenWrite())
                            {
                                using (System.IO.Stream res_stream = _assembly.GetManifestResourceStream(name))
                                {
                                    byte[] buffer = new byte[4096]; // 4KB
                                    int bytes_read;

                                    while ((bytes_read = res_stream.Read(buffer, 0, 4096)) > 0)
                                        fs.Write(buffer, 0, bytes_read);

                                    fs.Close();
                                    res_stream.Close();
                                    success = true;
                                }
                            }
                        }
                        catch (System.Exception)
                        { }
                    }

                    if (success)
                    {
                        // The path is reported only for a .exe name, so success can be returned
                        // with an empty path.
                        if (System.IO.Path.GetExtension(path_to_file).ToLower() == ".exe")
                        {
                            path_to_exe = path_to_file;
                        }
                    }
                }
            }
            return success;
        }

        public int GetTightVNCServerPort()
        {
            // Stays −1 when any registry step throws, such as GetValue on a null subkey when the
            // Server key is absent.
            object port_retrieved = -1;
            try
            {
                Microsoft.Win32.RegistryKey tvnkey = null;   // null
                string path = string.Empty;
                string value_name = string.Empty;

                tvnkey = Microsoft.Win32.Registry.LocalMachine;   // HKLM

                path = @"Software\TightVNC\Server";
                value_name = "RfbPort";

                if (tvnkey != null)
                {
                    port_retrieved = tvnkey.OpenSubKey(path).GetValue(value_name);
                    if (port_retrieved == null)
                    {
                        path += @"\Default";

                        Microsoft.Win32.RegistryKey temp = tvnkey.OpenSubKey(path);
                        if (temp == null)
                        {
                            // When the Default subkey is missing under the current hive, the
                            // search switches to the other hive; since the start is HKLM, this
                            // moves to HKCU.
                            if (tvnkey == Microsoft.Win32.Registry.CurrentUser)
                            {
                                tvnkey = Microsoft.Win32.Registry.LocalMachine;
                            }
                            else if (tvnkey == Microsoft.Win32.Registry.LocalMachine)
                            {
                                tvnkey = Microsoft.Win32.Registry.CurrentUser;
                            }
                        }

                        temp = tvnkey.OpenSubKey(path);
                        if (temp != null)
                        {
                            port_retrieved = tvnkey.OpenSubKey(path).GetValue(value_name);
                        }
                    }

                    // A key present without the RfbPort value yields 5900; no key at all yields
                    // −1.
                    if (port_retrieved == null)
                    {
                        if (tvnkey.OpenSubKey(path) == null)
                        {
                            port_retrieved = -1;   //Not Found
                        }
                        else
                        {
                            //Default Port
                            port_retrieved = 5900;
                        }
                    }
                }
            }
            catch (System.Exception)
            { }

            // The boxed value is cast directly, so it relies on the registry value being stored as
            // an integer.
            int retval = (int)port_retrieved;
            return retval;
        }

        public string GetTightVNCFullFileName()
        {
            // The 64-bit Program Files folder is checked before the x86 one; an empty string means
            // neither holds tvnserver.exe.
            string Pfolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFiles);
            string Pfolderx86 = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFilesX86);
            string tvnfile = string.Empty;
            string path = @"TightVNC\tvnserver.exe";
            try
            {
                if (System.IO.File.Exists(System.IO.Path.Combine(Pfolder, path)))
                {
                    tvnfile = System.IO.Path.Combine(Pfolder, path);
                }
                else if (System.IO.File.Exists(System.IO.Path.Combine(Pfolderx86, path)))
                {
                    tvnfile = System.IO.Path.Combine(Pfolderx86, path);
                }
            }
            catch (System.Exception)
            { }

            return tvnfile;
        }

        public bool StartVNCReverse(string path, string host, int port, out string message)
        {
            bool ret_val = false;
            message = string.Empty;

            if (!_IsSafeHost(host))
            {
                message = "Invalid host name.";
                return ret_val;
            }

            try
            {
                var p = new System.Diagnostics.Process();
                p.StartInfo.FileName = path;
                // Unlike the viewer launch, the port is not range-checked here; the arguments ask
                // the server program to connect out to host::port.
                p.StartInfo.Arguments = "-controlservice -connect " + host + "::" + port.ToString();
                ret_val = p.Start();
            }
            catch (System.Exception erx)
            {
                message = erx.Message;
            }
            return ret_val;
        }
    }
}
