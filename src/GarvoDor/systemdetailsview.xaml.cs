/*
 * Shows a read-only grid of named details for a system and lets the user edit one of them, the
 * notes, through a separate dialog. A caller passes the details to AddDetails, which normalises
 * the notes keys and turns each string or string-list value into a grid row kept in _data; the
 * grid binds to that collection once the window has loaded. When the notes dialog is confirmed,
 * the new values are written both to the visible rows and to ModifiedData, which the caller can
 * read after the window closes to learn what changed.
 */
namespace GarvoDor
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for SystemDetailsView.xaml
    /// </summary>
    public partial class SystemDetailsView : Window
    {
        /// <summary>
        /// Holds only the entries changed through the notes dialog, keyed "notes" and "notespopup";
        /// it stays empty if the user never confirms that dialog.
        /// </summary>
        public Dictionary<string, string> ModifiedData { get; set; }

        /// <summary>
        /// Shown in the notes row when the notes are empty, and turned back into an empty string
        /// before being handed to the notes dialog.
        /// </summary>
        private const string NO_DATA_STRING = "N/A";
        private Hashtable _hashtable;
        /// <summary>
        /// Rows bound to the grid; an ObservableCollection, so rows added after the grid binds
        /// still appear.
        /// </summary>
        private ObservableCollection<SystemDetailsDataItem> _data = new ObservableCollection<SystemDetailsDataItem>();
        private string key_notes = "notes";
        private string key_notespopup = "notespopup";

        public SystemDetailsView()
        {
            InitializeComponent();
            ModifiedData = new Dictionary<string, string>();
            this.Loaded += new RoutedEventHandler(SystemDetailsView_Loaded);
        }

        /// <summary>
        /// Keeps the caller's table and changes it in place: a "Notes" key is renamed to "notes",
        /// an empty "notes" is added if neither exists, and "notespopup" defaults to "false". For
        /// example {"Notes":"x"} becomes {"notes":"x","notespopup":"false"}. This guarantees the
        /// two rows that buttonNotes_Click looks up.
        /// </summary>
        public void AddDetails(Hashtable hashtable)
        {
            _hashtable = hashtable;

            if (!_hashtable.ContainsKey("Notes")
                && !_hashtable.ContainsKey(key_notes))
            {
                _hashtable[key_notes] = string.Empty;
            }

            if (_hashtable.ContainsKey("Notes"))
            {
                _hashtable[key_notes] = _hashtable["Notes"];
                _hashtable.Remove("Notes");
            }

            if (!_hashtable.ContainsKey(key_notespopup))
            {
                _hashtable[key_notespopup] = "false";
            }

            // Only string keys become rows; a value that is neither a string nor a List<string>
            // leaves the row's Details unset.
            foreach (var item in hashtable.Keys)
            {
                if (item is string)
                {
                    var newitem = new SystemDetailsDataItem();
                    newitem.Name = (string)item;
                    if (hashtable[item] is string)
                    {
                        newitem.Details = (string)hashtable[item];
                    }
                    // A list value gets a placeholder text, with its entries copied into
                    // DetailsList one item per string.
                    if (hashtable[item] is List<string>)
                    {
                        newitem.Details = "Click To View...";
                        newitem.DetailsList = new List<DetailsListItems>();
                        List<string> list = (List<string>)hashtable[item];
                        for (int i = 0; i < list.Count; i++)
                        {
                            DetailsListItems lname = new DetailsListItems();
                            lname.Details = list[i];
                            newitem.DetailsList.Add(lname);
                        }
                    }

                    _data.Add(newitem);
                }
            } // foreach
        }

        /// <summary>
        /// Copies the dictionary into a Hashtable so that string-keyed details go through the same
        /// notes normalisation and row building.
        /// </summary>
        public void AddDetails(Dictionary<string, string> details)
        {
            System.Collections.Hashtable hashtable = new System.Collections.Hashtable();
            foreach (KeyValuePair<string, string> item in details)
            {
                hashtable[item.Key] = item.Value;
            }

            AddDetails(hashtable);
        }

        private void SystemDetailsView_Loaded(object sender, RoutedEventArgs e)
        {
            DataGridDetails.ItemsSource = _data;
        }

        private void buttonNotes_Click(object sender, RoutedEventArgs e)
        {
            // Both rows exist only after AddDetails has run; First throws if no row has the name.
            SystemDetailsDataItem notes = _data.First(s => s.Name == key_notes);
            SystemDetailsDataItem popup = _data.First(s => s.Name == key_notespopup);

            WindowNotes notesWindow = new WindowNotes();
            notesWindow.Owner = this;
            notesWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
            notesWindow.Notes = notes.Details == NO_DATA_STRING ? string.Empty : notes.Details;
            if (popup != null)
            {
                notesWindow.PopupNotes = popup.Details == "true" ? true : false;
            }
            if (notesWindow.ShowDialog().Value)
            {
                ModifiedData[key_notes] = notesWindow.Notes;
                // bool.ToString() gives "True" or "False", so it is lower-cased to match the
                // "true"/"false" strings used elsewhere in this class.
                ModifiedData[key_notespopup] = notesWindow.PopupNotes.ToString().ToLower();

                notes.Details = string.IsNullOrEmpty(notesWindow.Notes) ? NO_DATA_STRING : notesWindow.Notes;
                popup.Details = notesWindow.PopupNotes ? "true" : "false";
            }
        }
    }
}
