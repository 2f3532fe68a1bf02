/*
 * Builds a WPF context menu for a camera image: a first, non-clickable info line followed by one
 * item per supplied header, each pairing a caller value of type T with its display text. Callers
 * build or rebuild the menu with a header list, call SetMenu with the selected camera before each
 * display to fill in the info line and tag the items, and listen to MenuItemClicked, which
 * forwards the clicked item's header object. Check state is read and set by matching display text.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;

namespace ValriRen.NVR.UI.LiveView
{
    public class ImageContextMenu<T>
    {
        /// <summary>
        /// As static members of a generic class, these values are kept separately for each closed
        /// type ImageContextMenu&lt;T&gt; and are not shared across different T.
        /// </summary>
        public static string SelectionAdjustImage { get; set; }
        public static string SelectionSearch { get; set; }
        public static string SelectionPTZ { get; set; }
        public static string SelectionResetCameraOrder { get; set; }
        public static string SelectionExit { get; set; }
        public static string SelectionSnapshot { get; set; }
        public static string SelectionZoom { get; set; }
        public static string SelectionMultiSite { get; set; }
        public static string SelectionMultiSiteAll { get; set; }
        
        public class ImageContextMenuItemHeader
        {
            public T ContextMenuItem { get; set; }
            public string HeaderText { get; set; }
            public ImageContextMenuItemHeader(T context_menu_item , string header_text)
            {
                ContextMenuItem = context_menu_item;
                HeaderText = header_text;
            }

            /// <summary>
            /// CheckMenuItem and IsMenuItemChecked find items through this text, since they compare
            /// Header.ToString().
            /// </summary>
            public override string ToString()
            {
                var str=HeaderText;
                return str;
            }
        }


        public event RoutedEventHandler MenuItemClicked;

        ContextMenu _image_context_menu = new ContextMenu();
        /// <summary>
        /// SetMenu replaces the P#, C# and N# placeholders in a copy; the field never changes, so
        /// each SetMenu call starts again from this template.
        /// </summary>
        string _camera_info_template = "Position P#, Camera C#N#";

        public ImageContextMenu(List<ImageContextMenuItemHeader> items)
        {
            _BuildImageContextMenu(items);
        }

        private void _BuildImageContextMenu(List<ImageContextMenuItemHeader> items)
        {
            // Clearing first lets a rebuild replace every item, including the info line, which
            // shows the raw template again until SetMenu runs.
            _image_context_menu.Items.Clear();

            MenuItem mi = new MenuItem();
            mi.Header = _camera_info_template;
            _image_context_menu.Items.Add(mi);

            for (int x = 0; x < items.Count; x++)
            {

                
                mi = new MenuItem();
                mi.Header = items[x];
                _image_context_menu.Items.Add(mi);
                mi.Click += item_Click;
            }

        }

        public void RebuildImageContextMenu(List<ImageContextMenuItemHeader> items)
        {
            _BuildImageContextMenu(items);
        }

        void item_Click(object sender, RoutedEventArgs e)
        {
            if (MenuItemClicked != null)
            {
                // The info line's header is a string, so clicks on it are ignored; only
                // ImageContextMenuItemHeader items reach subscribers, passed as the sender.
                if (!((sender as MenuItem).Header is string))
                {
                    MenuItemClicked((sender as MenuItem).Header, e); ;

                }
            }
        }

        public void CheckMenuItem(string header_text, bool ischecked)
        {
            for (int x = 0; x < _image_context_menu.Items.Count; x++)
            {
                var i = _image_context_menu.Items[x] as MenuItem;
                if (i.Header.ToString() == header_text)
                {
                    i.IsChecked = ischecked;
                }
            }
        }

        /// <summary>
        /// Returns the check state of the first item whose text matches, or false when none
        /// matches.
        /// </summary>
        public bool IsMenuItemChecked(string header_text)
        {
            bool b = false;
            for (int x = 0; x < _image_context_menu.Items.Count; x++)
            {
                var i = _image_context_menu.Items[x] as MenuItem;
                if (i.Header.ToString() == header_text)
                {
                    b= i.IsChecked;
                    break;
                }
            }

            return b;
        }
            public ContextMenu SetMenu(CameraGrid.ImageSelectedEventArgs e)
            {
                var mi = (_image_context_menu.Items[0] as MenuItem);
                var txt = _camera_info_template;
                // Camera and position are zero-based in the event args and shown one-based: Camera
                // 0, Position 2 and name Lobby give "Position 3, Camera 1" followed by a new line
                // and Lobby; with no name, N# simply disappears.
                txt = txt.Replace("C#", (e.Camera + 1).ToString());
                txt = txt.Replace("P#", (e.Position + 1).ToString());
                if (!string.IsNullOrEmpty(e.CameraName))
                {
                    txt = txt.Replace("N#", Environment.NewLine + e.CameraName);
                }
                else
                {
                    txt = txt.Replace("N#", string.Empty);
                }

                mi.Header = txt;

                // Every item, the info line included, carries the zero-based camera index in Tag.
                for (int x = 0; x < _image_context_menu.Items.Count; x++)
                {
                    (_image_context_menu.Items[x] as MenuItem).Tag = e.Camera;
                }

                return _image_context_menu;
            }
        }

}
