/*
 * Fills the designer collection with ten selected, multi-select SampleImageDisplay items. Each
 * shows a red 320 by 240 image with its one-based camera label drawn in white near the top-left
 * corner.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media;
using ValriRen.WPF.Utilities;

namespace ValriRen.NVR.UI.ClientServerCommon
{
    /// <summary>
    /// Design-time sample data for the SampleImageDisplay
    /// </summary>
    public class SampleImageDisplayDesignTimeData : ObservableCollection<SampleImageDisplay>
    {
        public SampleImageDisplayDesignTimeData()
        {   
            GraphicsHelper gh = new GraphicsHelper();
            
            for (int ix = 0; ix < 10; ix++)
            {
                SampleImageDisplay siDisplay = new SampleImageDisplay();

                System.Windows.Media.Imaging.BitmapSource source = gh.CreateImageSource(new System.Windows.Size(320, 240), Brushes.IndianRed);

                // The labelled result replaces the plain image, so only the bitmap with text is
                // frozen and assigned.
                source = gh.WriteOnBitmapSource(source, String.Concat("Camera # ", (ix + 1).ToString()), new System.Windows.Point(10, 10), new Typeface("Arial"), 12, Brushes.White);

                // Freezing makes the bitmap read-only, which also lets it be used from threads
                // other than the one that created it.
                source.Freeze();

                siDisplay.SampleImage = source;


                siDisplay.Description = String.Concat("Camera # ", (ix + 1).ToString(), Environment.NewLine, "Sample Image");

                siDisplay.Name = "Camera Name";

                siDisplay.IsSelected = true;

                siDisplay.MultiSelect = true;

                this.Add(siDisplay);
            }
        }
    }
}
