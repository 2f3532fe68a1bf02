/*
 * A WPF dialog that lists camera sample images and returns the user's choice. The single choice
 * goes in SelectedImageID; in multi-select mode the choices go in SelectedImageIDs. Callers set
 * the mode flags and SelectedImageIDs, add images with AddSampleImage, then show the window.
 * Loaded applies the mode and pre-selects matching entries. A master collection keeps every added
 * item, and a second collection bound to the list box holds only the items matching the search
 * text. The dialog ends by setting DialogResult from OK, Cancel, a double-click, or, in
 * single-click mode, any list selection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Interop;

namespace ValriRen.NVR.UI.ClientServerCommon
{
    /// <summary>
    /// Interaction logic for WindowCameraSelection.xaml
    /// </summary>
    public partial class WindowCameraSelection : Window
    {
        /// <summary>
        /// Filtered collection bound to the list box; _bookmarks_start keeps every added item in
        /// insertion order. Both hold the same instances, so IsSelected changes show in either.
        /// </summary>
        private ObservableCollection<SampleImageDisplay> _bookmarks;
        private ObservableCollection<SampleImageDisplay> _bookmarks_start;
        /// <summary>
        /// Last mouse position relative to this window, written by MouseMove and read by MouseDown
        /// to spot clicks outside the window.
        /// </summary>
        private double posX;
        private double posY;

        public int SelectedImageID { get; set; }
        /// <summary>
        /// Serves as input, applied at Loaded to pre-select items, and as output, rewritten on OK
        /// in multi-select mode.
        /// </summary>
        public List<int> SelectedImageIDs { get; set; }
        public bool SingleClickSelection { get; set; }
        public bool MultiSelect { get; set; }

        public WindowCameraSelection()
        {
            _bookmarks_start = new ObservableCollection<SampleImageDisplay>();
            _bookmarks = new ObservableCollection<SampleImageDisplay>();
            posX = 0;
            posY = 0;

            InitializeComponent();

            SingleClickSelection = false;
            MultiSelect = false;
            SelectedImageIDs = new List<int> ();
            listBoxSamples.SelectionChanged += new SelectionChangedEventHandler(listBoxSamples_SelectionChanged);
            Loaded += new RoutedEventHandler(WindowCameraSelection_Loaded);
            Activated += new EventHandler(WindowCameraSelection_Activated);
            MouseMove += new System.Windows.Input.MouseEventHandler(WindowCameraSelection_MouseMove);
            MouseDown += new System.Windows.Input.MouseButtonEventHandler(WindowCameraSelection_MouseDown);
            listBoxSamples.MouseMove += new System.Windows.Input.MouseEventHandler(WindowCameraSelection_MouseMove);
            listBoxSamples.MouseDown += new System.Windows.Input.MouseButtonEventHandler(WindowCameraSelection_MouseDown);
        }

        void listBoxSamples_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (SingleClickSelection)
            {
                if (listBoxSamples.SelectedItem != null)
                {
                    SelectedImageID = ((SampleImageDisplay)listBoxSamples.SelectedItem).ID;
                    // Setting DialogResult closes a dialog opened with ShowDialog, so a single
                    // click both picks and dismisses.
                    DialogResult = true;
                }
            }
        }

        void WindowCameraSelection_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (SingleClickSelection)
            {
                // While the mouse is captured, positions can fall outside the window. For example,
                // with Width 400, a click at X = 410 closes the dialog without setting
                // DialogResult.
                if ((posX < 0) || (posX > this.Width) || (posY < 0) || (posY > this.Height))
                {
                    Close();
                }
            }
        }

        void WindowCameraSelection_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            var mousePos = e.GetPosition(this);
            posX = mousePos.X;
            posY = mousePos.Y;
        }

        void WindowCameraSelection_Activated(object sender, EventArgs e)
        {
            if (SingleClickSelection)
            {
                // SubTree capture sends mouse events from outside the window to this window, which
                // lets the outside-click check in MouseDown fire.
                Mouse.Capture(this, CaptureMode.SubTree);
            }
        }

        void listBoxSamples_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (SingleClickSelection)
            {
                listBoxSamples_MouseDoubleClick(sender, e);
            }
        }

        /// <summary>
        /// Each item copies MultiSelect when it is added, so MultiSelect must be set before images
        /// are added.
        /// </summary>
        public void AddSampleImage(int id, BitmapSource bs, string description, bool selected=false)
        {
            SampleImageDisplay sid = new SampleImageDisplay();
            sid.ID = id;
            sid.SampleImage = bs;
            sid.Description = description;
            sid.IsSelected = selected;
            sid.MultiSelect = this.MultiSelect;

            _bookmarks.Add(sid);
            _bookmarks_start.Add(sid);
        }

        void WindowCameraSelection_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // MultiSelect takes priority and turns off single-click mode from here on.
            if (MultiSelect)
            {
                SingleClickSelection = false;
                this.Title = "Select Camera(s)";
            }

            if (SingleClickSelection)
            {
                // Stretches the list box over a second grid row in single-click mode.
                Grid.SetRowSpan((UIElement)listBoxSamples, 2);
            }
            
            listBoxSamples.DataContext = _bookmarks;
            // IDs with no matching item are ignored, and a repeated ID only sets the same flag
            // again.
            if (SelectedImageIDs != null)
            {
                foreach (int id in SelectedImageIDs)
                {
                    SampleImageDisplay sid = _bookmarks.FirstOrDefault(b => (b.ID == id));
                    if (sid != null)
                    {
                        sid.IsSelected = true;
                    }
                }
            }
        }

        private void buttonOk_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // In single mode, OK does nothing without a selection. In multi mode, it always
            // succeeds, possibly with an empty list.
            if ((listBoxSamples.SelectedItem != null) || MultiSelect)
            {
                if (!MultiSelect)
                {
                    SelectedImageID = ((SampleImageDisplay)listBoxSamples.SelectedItem).ID;
                }
                else
                {
                    SelectedImageIDs.Clear();
                    // Reads the master collection so that items hidden by the search filter still
                    // count if they are selected.
                    foreach (var item in _bookmarks_start)
                    {
                        if (item.IsSelected)
                        {
                            SelectedImageIDs.Add(item.ID);
                        }
                    }
                }
                DialogResult = true;
            }
        }

        private void buttonCancel_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void listBoxSamples_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Double-click only confirms outside single-click mode, where SelectionChanged already
            // handles the choice.
            if ((listBoxSamples.SelectedItem != null) && (!SingleClickSelection))
            {
                SelectedImageID = ((SampleImageDisplay)listBoxSamples.SelectedItem).ID;
                DialogResult = true;
            }
        }

        private void textBoxSearch_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // Case-insensitive substring match on Name, then on Description. For example, "door"
            // keeps an item described as "Front Door". The continue statements stop an item that
            // matches both fields from being added twice.
            if (!string.IsNullOrEmpty(textBoxSearch.Text))
            {
                _bookmarks.Clear();
                foreach (SampleImageDisplay item in _bookmarks_start)
                {
                    if ((!string.IsNullOrEmpty(item.Name)) && (item.Name.ToLower().Contains(textBoxSearch.Text.ToLower())))
                    {
                        _bookmarks.Add(item);
                        continue;
                    }
                    if ((!string.IsNullOrEmpty(item.Description)) && (item.Description.ToLower().Contains(textBoxSearch.Text.ToLower())))
                    {
                        _bookmarks.Add(item);
                        continue;
                    }
                }
            }
            else
            {
                // Empty search text restores every item in its original order.
                _bookmarks.Clear();
                foreach (SampleImageDisplay item in _bookmarks_start)
                {
                    _bookmarks.Add(item);
                }
            }
        }
    }
}
