/*
 * Drives a dialog in which the user picks a data path and a percentage of its free space to use.
 * Callers set the public properties, including the required DatabaseManagementUIHelper, before
 * showing the dialog. On Loaded these values are copied into the controls, a default path and
 * percentage are filled in, and the percentage is clamped into the slider range. Browsing and
 * slider moves refresh the displayed figures through the helper, and OK is enabled only while the
 * computed space to use reaches MinimumSpaceToUse.
 */
using System;
using System.Windows;
using ValriRen.Utilities.StringManipulation;
using System.Windows.Controls;

namespace ValriRen.NVR.UI.ClientServerCommon
{
    /// <summary>
    /// Interaction logic for WindowCreateDP.xaml
    /// </summary>
    public partial class WindowCreateDP : Window
    {
        public IDatabaseManagementUIHelper DatabaseManagementUIHelper { get; set; }

        public string SelectedPath { get; set; }

        public int SelectedPercentage { get; set; }

        public long SelectedFreeSpace { get; set; }

        public int MinimumPercentage { get; set; }

        public int MaximumPercentage { get; set; }

        public string DialogTitle { get; set; }

        public long MinimumSpaceToUse { get; set; }

        public bool AllowPathSelect { get; set; }

        /// <summary>
        /// Defaults are set here so a caller can override them between construction and showing;
        /// they are read only when Loaded runs.
        /// </summary>
        public WindowCreateDP()
        {
            InitializeComponent();

            DialogTitle        = "New Datapath";
            MinimumPercentage  = 3;
            MaximumPercentage  = 95;
            MinimumSpaceToUse  = 10000000;
            AllowPathSelect    = true;
            this.Loaded += WindowCreateDP_Loaded;
        }

        private void WindowCreateDP_Loaded(object sender, RoutedEventArgs e)
        { 
            TextBlockDialogTitle.Text = DialogTitle;
            sliderSize.Minimum = MinimumPercentage;
            sliderSize.Maximum = MaximumPercentage;

            if (String.IsNullOrEmpty(SelectedPath))
            {
                // The helper is called here without a null check, so it must be assigned before
                // the window loads whenever no path was given.
                SelectedPath = DatabaseManagementUIHelper.GetFirstAvailableNonOSFixedDrive();
            }

            // A percentage set by the caller is kept. The dialog opens at 95% only when none was given.
            if (SelectedPercentage == 0)
            {
                SelectedPercentage = 95;
            }

            TextBlockAvailableSpace.Text = "0 bytes";
            TextBlockSpaceToUse.Text = "0 bytes";
            TextBlockSelectedPath.Text = SelectedPath; 
            // The slider stays disabled until DisplayAvailableSpace finds positive free space for
            // the path.
            sliderSize.IsEnabled = false;

            // A value outside the slider range is moved to the nearest end of the range, so a
            // narrower range from the caller does not get an out-of-range start.
            if ((SelectedPercentage >= MinimumPercentage) && (SelectedPercentage <= MaximumPercentage))
            {
                sliderSize.Value = SelectedPercentage;
            }
            else
            {
                // With the default range of 3 to 95, a value of 120 becomes 95; with a caller
                // range of 10 to 80, the default 95 becomes 80.
                SelectedPercentage = Math.Min(Math.Max(SelectedPercentage, MinimumPercentage), MaximumPercentage);
                sliderSize.Value = SelectedPercentage;
            }

            DisplayAvailableSpace(); 
            DisplaySpaceToUse();

            buttonBrowse.IsEnabled = AllowPathSelect;
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void buttonBrowse_Click(object sender, RoutedEventArgs e)
        {
            string selectedPath = string.Empty;

            // The path and displays change only when the helper reports a selection; a cancelled
            // browse leaves everything as it was.
            if (DatabaseManagementUIHelper.BrowseForPath(out selectedPath))
            {
                SelectedPath = selectedPath;
                DisplayAvailableSpace();
                DisplaySpaceToUse();
            }
        }

        private void sliderSize_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Changes raised before the window has loaded are ignored, so they cannot overwrite
            // the caller's percentage or reach the helper before Loaded has run.
            if (this.IsLoaded)
            {
                SelectedPercentage = (int)e.NewValue;  
                DisplaySpaceToUse();
            }
        }

        private void DisplayAvailableSpace()
        {
            if (!String.IsNullOrWhiteSpace(SelectedPath))
            {
                TextBlockSelectedPath.Text = SelectedPath;
                SelectedFreeSpace = DatabaseManagementUIHelper.GetFreeSpace(SelectedPath);
                TextBlockAvailableSpace.Text = SizeMeasurementToStringConversions.FileSizeToString(SelectedFreeSpace);

                if (this.SelectedFreeSpace > 0)
                {
                    sliderSize.IsEnabled = true;
                }
            } 
        }

        private void DisplaySpaceToUse()
        {
            if (SelectedFreeSpace > 0)
            {
                // Free space is read again for the current path, and the computed amount to use is
                // stored back into SelectedFreeSpace, which is the value the OK check below
                // compares.
                SelectedFreeSpace = DatabaseManagementUIHelper.CalculateSpaceToUse(DatabaseManagementUIHelper.GetFreeSpace(this.SelectedPath), this.SelectedPercentage);
                TextBlockSpaceToUse.Text = SizeMeasurementToStringConversions.FileSizeToString(SelectedFreeSpace) + " (" + SelectedPercentage.ToString() + "%)";
            }
            else
            {
                TextBlockSpaceToUse.Text = "0 bytes";
            }

            // With the default minimum of 10000000 bytes, OK stays disabled until the computed
            // amount is at least that size.
            this.buttonOk.IsEnabled = SelectedFreeSpace >= MinimumSpaceToUse;
        }
    }
}
