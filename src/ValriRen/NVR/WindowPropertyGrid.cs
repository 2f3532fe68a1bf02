/*
 * A dialog window that shows an ApplicationConfigurationObject in a property grid and hides
 * properties whose description contains the "[advanced]" tag. On Loaded it reads the initial hide
 * state from the settings and binds them to the grid. The grid then prepares each property item,
 * which records the advanced display names and sets their visibility. Ctrl+A toggles that
 * visibility for every recorded name. Save and Cancel set DialogResult. The two optional custom
 * buttons raise CustomButtonClicked, and its handler may swap in new settings or close the dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using ValriRen.NVR.Utilities;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
using Xceed.Wpf.Toolkit.PropertyGrid;

namespace ValriRen.NVR
{
    /// <summary>
    /// Interaction logic for WindowGeneralSettings.xaml
    /// </summary>
    public partial class WindowPropertyGrid : Window
    {
        public ApplicationConfigurationObject ApplicationSettings { get; set; }
        public bool ShowSearchBox { get; set; }
        /// <summary>
        /// Display names tagged as advanced, filled by PGControl_PreparePropertyItem and read by
        /// the Ctrl+A toggle.
        /// </summary>
        private List<string> _advanced_displaynames;
        private bool _hide_advanced;

        public WindowPropertyGrid()
        {
            _advanced_displaynames = new List<String>();
          

            // Advanced items stay hidden by default until Loaded replaces this value from the
            // settings.
            _hide_advanced = true;

            this.InitializeComponent();

       
            ShowSearchBox = true;

            this.Loaded += WindowPropertyGridtest_Loaded;
            this.PreviewKeyDown += WindowPropertyGridtest_PreviewKeyDown;
            PGControl.PreparePropertyItem += PGControl_PreparePropertyItem;
        }

        private void WindowPropertyGridtest_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // The pressed key is never checked here; only the Ctrl+A state decides whether to
            // toggle.
            bool b = General.IsCtrlAPressed();

            if (b)
            {
                // Example: with advanced items hidden (true), Ctrl+A sets this to false, and the
                // loop below makes each matching item Visible.
                _hide_advanced = !_hide_advanced;

               var f =  PGControl.Properties.Cast<PropertyItem>().ToList();

                if (f != null)
                {
                    foreach (var a in _advanced_displaynames)
                    {
                        // A lookup by display name finds only the first match. The index is valid
                        // in PGControl.Properties because the list is built from it in the same
                        // order.
                        int index = f.FindIndex(
                            x => x.DisplayName == a);

                          if (index >= 0)
                            {
                              var d =  (PropertyItem)PGControl.Properties[index];
                               
                                d.Visibility = _hide_advanced ? Visibility.Collapsed : Visibility.Visible;
                            }
                    }
                }
            }


        }

        void PGControl_PreparePropertyItem(object sender, PropertyItemEventArgs e)
        {
            // The check below is case-insensitive because it lowercases the description. Replace
            // is case-sensitive, so only this exact lowercase form is removed from the text the
            // user sees.
            string tag = "[advanced]";

            if(!string.IsNullOrEmpty(e.PropertyItem.Description))
            if (e.PropertyItem.Description.ToLower().Contains(tag))
            {
               // An item prepared again for the same property adds its name again, so this list
               // can hold duplicates.
               _advanced_displaynames.Add( e.PropertyItem.DisplayName);
                e.PropertyItem.Description = e.PropertyItem.Description.Replace(tag, string.Empty);
                e.PropertyItem.Visibility = _hide_advanced ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        void WindowPropertyGridtest_Loaded(object sender, RoutedEventArgs e)
        {
            // ApplicationSettings must be set before the window loads, or this line throws. The
            // hide state is read before DataContext is set, so items prepared for the new binding
            // use it.
            _hide_advanced = !ApplicationSettings.AlwaysShowAdvancedOptions;
            PGControl.DataContext = ApplicationSettings;
            PGControl.ShowSearchBox = ShowSearchBox;
        }

        private void ButtonSave_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window opened with ShowDialog.
            DialogResult = true;
            
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void ButtonCustom1_Click(object sender, RoutedEventArgs e)
        {
            _DoCustomButton(1);
        }

        private void ButtonCustom2_Click(object sender, RoutedEventArgs e)
        {
            _DoCustomButton(2);
        }

        private void _DoCustomButton(int number)
        {
            // With no subscriber, clicking a custom button does nothing.
            if (CustomButtonClicked != null)
            {
                CustomButtonClickedEventArgs e = new CustomButtonClickedEventArgs();
                e.ButtonNumber = number;
                e.ApplicationSettings = ApplicationSettings;
                CustomButtonClicked(this, e);

                // The handler may return different settings; they replace the property and are
                // rebound to the grid only when it also sets ResetDataContext.
                if (e.ResetDataContext && e.ApplicationSettings != null)
                {
                    ApplicationSettings = e.ApplicationSettings;
                    PGControl.DataContext = e.ApplicationSettings;
                }

                if (e.ClosePropertyGridWindow)
                {
                    // The handler closes the dialog with a negative result by setting Cancel along
                    // with ClosePropertyGridWindow.
                    DialogResult = !e.Cancel;
                }
            }
        }

        /// <summary>
        /// Any number other than 1 or 2 is ignored. Setting content also makes that button visible.
        /// </summary>
        public void SetCustomButton(int number, string content)
        {
            if (number == 1)
            {
                ButtonCustom1.Content = content;
                ButtonCustom1.Visibility = Visibility.Visible;
            }

            if (number == 2)
            {
                ButtonCustom2.Content = content;
                ButtonCustom2.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Handlers fill this object to tell _DoCustomButton whether to rebind the grid or close
        /// the dialog. All flags default to false, so doing nothing changes nothing.
        /// </summary>
        public class CustomButtonClickedEventArgs : EventArgs
        {
            public ApplicationConfigurationObject ApplicationSettings { get; set; }
            public int ButtonNumber { get; set; }
            public bool ClosePropertyGridWindow { get; set; }
            public bool Cancel { get; set; }
            public bool ResetDataContext { get; set; }

            public CustomButtonClickedEventArgs()
            {
                ButtonNumber = 0;
                ClosePropertyGridWindow = false;
                Cancel = false;
                ResetDataContext = false;
            }
        }

        public event EventHandler<CustomButtonClickedEventArgs> CustomButtonClicked;
    }
}
