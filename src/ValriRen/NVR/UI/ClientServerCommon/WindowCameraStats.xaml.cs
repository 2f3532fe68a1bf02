/*
 * Polls channel statistics for one camera on a background timer and shows them as rows in a grid
 * that can be filtered. SetCameraID stores the id under a lock. Each timer tick reads that id,
 * fetches a dictionary from ChannelStatisticsUIHelper and posts it to the UI thread. On the UI
 * thread, rows are updated in place by Category or appended, and the table is cleared first when
 * the camera changes. The timer starts only on Loaded, so ChannelStatisticsUIHelper, UpdateStart
 * and UpdateInterval must be set before the window loads. Closing stops further ticks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

using System.Collections.ObjectModel;

using Microsoft.Win32;
using ValriRen.NVR.DeviceDiscovery;
using ValriRen.NVR.Utilities;

namespace ValriRen.NVR.UI.ClientServerCommon
{
    /// <summary>
    /// Interaction logic for WindowCameraStats.xaml
    /// </summary>
    public partial class WindowCameraStatistics : Window
    {
        public IChannelStatisticsUIHelper ChannelStatisticsUIHelper { get; set; }
        public TimeSpan UpdateInterval { get; set; }
        public TimeSpan UpdateStart { get; set; }
        
        private ObservableCollection<DisplayLogTableSource> _table_data = new ObservableCollection<DisplayLogTableSource>();
        /// <summary>
        /// Holds 0 when idle and 1 while a tick is working. It is set with Interlocked so that an
        /// overlapping tick returns at once instead of fetching in parallel.
        /// </summary>
        private long _is_busy =0;

        private string _camera_id = string.Empty;
        /// <summary>
        /// Camera id of the last data written to the table, read and written only on the UI thread.
        /// </summary>
        private string _old_camera_id = string.Empty;

        /// <summary>
        /// Guards _camera_id, which SetCameraID may write from any thread while the timer thread
        /// reads it.
        /// </summary>
        object _sync = new object();

        Timer _t;

        public WindowCameraStatistics(): base()
        {

            InitializeComponent();

            UpdateInterval = new TimeSpan(0, 0, 0, 0, 100);
            UpdateStart = new TimeSpan(0, 0, 0, 0, 100);
            
            // The timer is created with no due time, so it does not fire until
            // WindowCameraStats_Loaded calls Change.
            _t = new Timer(_t_cb);

            Loaded += WindowCameraStats_Loaded;
            this.Closing += WindowCameraStats_Closing;
        }

        void WindowCameraStats_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Stops further ticks before the window goes away.
            _t.Change( Timeout.Infinite, Timeout.Infinite);
            _t = null;
        }

        void WindowCameraStats_Loaded(object sender, RoutedEventArgs e)
        {


            DataGridLogTable.DataContext = _table_data;

            CollectionView collection_view = CollectionViewSource.GetDefaultView(DataGridLogTable.ItemsSource) as CollectionView;
            // The filter is installed on the default view, which is the same view that
            // TextBox_TextChanged refreshes.
            collection_view.Filter = CustomFilter;

            // The first tick comes after UpdateStart and later ones every UpdateInterval, both 100
            // ms unless the caller changed them.
            _t.Change(this.UpdateStart, this.UpdateInterval);


        }

        /// <summary>
        /// Keeps a row when its category contains any one of the space-separated filter words,
        /// ignoring case. For example, the filter "fps bit" keeps a row with category "Frame FPS".
        /// Empty filter text keeps every row.
        /// </summary>
        bool CustomFilter(object obj)
        {
            bool ret = true;

            if (!string.IsNullOrEmpty(textBoxFilter.Text) )
            {

                string[] filter_parts = textBoxFilter.Text.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

                string category = ((DisplayLogTableSource)obj).Category.ToLower();

                foreach ( string filter in filter_parts)
                {
                    ret = category.Contains(filter.ToLower());
                    if (ret)
                    { break; }
                }


            }

            return ret;
        }

        public void SetCameraID(string camera_id)
        {
            lock (_sync)
            {
                _camera_id = camera_id;
            }

        }

        string _GetCameraID()
        {
            string ret_val = string.Empty;

            lock (_sync)
            {
                ret_val = _camera_id.ToString();
            }

            return ret_val;
        }


        void _t_cb(object state)
        {
            // Only one tick runs at a time. If a slow GetChannelStatistics call is still running,
            // this tick is dropped rather than queued.
            if (Interlocked.CompareExchange(ref _is_busy, 1, 0) == 0)
            {
                try
                {
                string camera_id = _GetCameraID();

                // An id of "0" or an empty id means no camera, so nothing is polled and the table
                // keeps its last contents.
                if (camera_id != "0" && camera_id != string.Empty)
                {


                    Dictionary<string, string> data = this.ChannelStatisticsUIHelper.GetChannelStatistics(camera_id);

                    // Data is fetched on the timer thread, and the grid is touched only on the UI
                    // thread. BeginInvoke does not wait for the write to finish.
                    this.Dispatcher.BeginInvoke(new _WriteToWindowDelegate(_WriteToWindow), System.Windows.Threading.DispatcherPriority.Input, new object[] { camera_id, data });
                }


                }
                catch (Exception)
                {
                    // A failed poll is skipped, and the next tick tries again.
                }
                finally
                {
                    // The flag is reset in finally so that a failed fetch cannot leave it at 1 and
                    // block every later tick.
                    _is_busy = 0;
                }
            }



        }
        private delegate void _WriteToWindowDelegate(string cameraid, Dictionary<string, string> data);
        private void _WriteToWindow(string cameraid, Dictionary<string, string> data)
        {
            // Rows from the previous camera are removed so that two cameras' statistics never mix
            // in the table.
            if (cameraid != _old_camera_id)
            {
                _table_data.Clear();
            }

            _old_camera_id = cameraid;

            foreach (KeyValuePair<string, string> kvp in data)
            {

                _AddDisplayData(_table_data, new DisplayLogTableSource(kvp));
            }
        }

        /// <summary>
        /// Finds a row by linear search on Category. A match gets the new Information in place;
        /// otherwise the new row is appended. For example, with an existing "Bitrate" row, new
        /// Bitrate data updates that row, while a new "Frames" category is added at the end. Rows
        /// keep the order in which their categories first arrived.
        /// </summary>
        void _AddDisplayData(ObservableCollection<DisplayLogTableSource> data_collection, DisplayLogTableSource data)
        {
            DisplayLogTableSource source = null;


            foreach (DisplayLogTableSource existing_source in data_collection)
            {

                if (existing_source.Category == data.Category)
                {
                    source = existing_source;
                    break;
                }
            }

            if (source != null)
            {
                source.Information = data.Information;
            }
            else
            {
                data_collection.Add(data);

            }



        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Re-runs CustomFilter over every row on each keystroke.
            CollectionViewSource.GetDefaultView(DataGridLogTable.ItemsSource).Refresh();
        }

    }
}
