/*
 * Lets the user set how a bookmark's snapshot is captioned, sized and compressed, shows a live
 * preview, and on Save either writes the preview to a JPEG file or stores the chosen layout and
 * skip-frame count on the bookmark. In the Loaded handler the bookmark's stored layout, or the
 * defaults, is pushed into the controls, and only then are change handlers attached. After that,
 * each control change rebuilds an ImageLayoutParameters from the controls in GetLayoutFromUI and
 * hands it to RedrawImage. RedrawImage resizes the snapshot, adds the caption as an overlay or as
 * a header/footer, JPEG-encodes it at the chosen quality and shows the result. Bookmark and the
 * Allow/Show flags must be set before the window loads, because Loaded reads them.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using ValriRen.NVR.VideoDatabase;
using Graphics = ValriRen.Utilities.UI.Graphics;
using ImageCaptioning = ValriRen.Utilities.UI.Graphics.ImageCaptioning;
using WinForms = System.Windows.Forms;
using System.IO;


namespace ValriRen.NVR.Utilities.UI
{
    /// <summary>
    /// Interaction logic for ImageLayoutConfiguration.xaml
    /// </summary>
    public partial class ImageLayoutConfiguration : Window
    {

        /// <summary>
        /// Supplies the snapshot, notes and stored layout. Loaded dereferences it without a null
        /// check, so it must be set before the window is shown; RedrawImage does nothing while it
        /// is null.
        /// </summary>
        public VideoBookmark Bookmark
        {
            get;
            set;
        }

        /// <summary>
        /// When true, Save writes the previewed image to a chosen file; when false, Save stores the
        /// layout and skip frames on the bookmark and writes no file.
        /// </summary>
        public bool ShowSaveAsDialog
        {
            get;
            set;
        }

        /// <summary>
        /// Only enables or disables rbHeaderFooter in Loaded; the radio's checked state still comes
        /// from the stored layout.
        /// </summary>
        public bool AllowHeaderFooter
        {
            get;
            set;
        }

        public bool AllowOverlay
        {
            get;
            set;
        }

        public bool AllowResolution
        {
            get;
            set;
        }

        public bool AllowQuality
        {
            get;
            set;
        }

        /// <summary>
        /// Also gates GetBookmarkSpecialFromUI, which copies the skip-frame value back only while
        /// this tab is visible.
        /// </summary>
        public bool ShowSpecialTab
        {
            get;
            set;
        }

        public bool ShowCopyToClipboard
        {
            get;
            set;
        }
    

        /// <summary>
        /// When true, Loaded clears the five caption checkboxes after the stored layout has been
        /// applied, so the first preview is drawn with those flags off.
        /// </summary>
        public bool StartWithCaptionItemsUnchecked
        {
            get;
            set;
        }

        public ImageLayoutConfiguration()
        {
            InitializeComponent();
            Bookmark = null;
            ShowSaveAsDialog = true;
            AllowHeaderFooter = true;
            AllowOverlay = true;
            AllowResolution = true;
            AllowQuality = true;
            ShowSpecialTab = true;
            ShowCopyToClipboard = false;

            // These initial states are overwritten by SetLayoutToUI when the window loads.
            this.checkBoxShowDate.IsChecked = true;
            this.checkBoxShowCameraName.IsChecked = true;

            this.rbOverlay.IsChecked = true;
            this.rbTopLeft.IsChecked = true;

            this.StartWithCaptionItemsUnchecked = false;

            // GetLayoutFromUI casts these items to string and parses "widthxheight";
            // SetUIResolution falls back to index 0 as the default entry.
            var selections = General.GetSupportedResolutions(true);
            foreach(var selection in selections)
            {
                this.comboBoxResolution.Items.Add(selection);
            }

            // Items are boxed ints, so selections must be set with int values for Items.Contains
            // and SelectedItem to match; quality runs 1 to 100.
            for (int i = 1; i < 101; i++)
            {
                comboBoxQuality.Items.Add(i);
            }

            // Alpha values 1 to 255; 0 is not offered, so SetUIShading maps a stored 0 to 128.
            for (int i = 1; i < 256; i++)
            {
                comboBoxTextBackShade.Items.Add(i);
            }

            // Skip-frame counts 0 to 30.
            for(int i = 0; i < 31; i++)
            {
                comboBoxSkipFrames.Items.Add(i);
            }

            // Only the buttons are wired here; every handler that redraws is attached in Loaded.
            btnClose.Click += new RoutedEventHandler(btnClose_Click);
            btnSave.Click += new RoutedEventHandler(btnSave_Click);
            btnCopy.Click += new RoutedEventHandler(btnCopy_Click);

            this.Loaded += new RoutedEventHandler(WindowStillImage_Loaded);
        }

        /// <summary>
        /// Copy the image ot the clipboard
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCopy_Click(object sender, RoutedEventArgs e)
        {
            // Any exception, including one from casting or setting a missing image source, turns
            // into the failure message instead of propagating.
            var message = "The image has been copied to the clipboard.";
            
            try
            {
                Clipboard.SetImage((BitmapImage) imageStill.Source);
            }
            catch (Exception)
            {
                message = "Failed to copy image to the clipboard.";
            }

            WinForms.MessageBox.Show(message);
        }

        /// <summary>
        /// Save an image
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // Both branches set DialogResult only on success, which closes the window; a failed
            // file write leaves it open after showing the error.
            if (this.ShowSaveAsDialog)
            {
                var saveFileDialog = new Microsoft.Win32.SaveFileDialog();
                saveFileDialog.Filter = "JPEG Images (.jpg)|*.jpg";
                saveFileDialog.DefaultExt = ".jpg";
                // Name the file after the bookmark
                saveFileDialog.FileName = System.IO.Path.GetFileNameWithoutExtension(this.Bookmark.GetDefaulVideoFileName()) + ".jpg";
                // Launch the Save As Dialog box
                var result = saveFileDialog.ShowDialog(this);
                // save the still image
                if (result == true)
                {
                    var encoder = new JpegBitmapEncoder();
                    // Encodes the displayed preview, which already has its caption, resizing and
                    // quality applied, not the raw snapshot.
                    encoder.Frames.Add(BitmapFrame.Create((BitmapImage)imageStill.Source));
                    try
                    {
                        using (var fileStream = new FileStream(saveFileDialog.FileName, FileMode.Create))
                        {
                            encoder.Save(fileStream);
                        }
                        this.DialogResult = true;
                    }
                    catch (Exception error)
                    {
                        WinForms.MessageBox.Show("Error: " + error.Message);
                    }
                }
            }
            else
            {
                // Layout comes from the current controls, so it matches what the preview shows.
                ImageLayoutParameters ilp = GetLayoutFromUI();
                GetBookmarkSpecialFromUI();
                Bookmark.SetImageLayoutParameters(ilp);
                this.DialogResult = true;
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void comboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.RedrawImage(GetLayoutFromUI());
        }

        /// <summary>
        /// A stored 1280x720 becomes the string "1280x720" and is selected if the list has that
        /// exact entry; a zero dimension or an unlisted size selects index 0.
        /// </summary>
        private void SetUIResolution(System.Drawing.Size size)
        {
            if (size.Width == 0 || size.Height == 0)
            {
                // the default
                comboBoxResolution.SelectedIndex = 0;
            }
            else
            {
                // should be in the form of "widthxheight"
                var res = size.Width.ToString() + "x" + size.Height.ToString();
                if (comboBoxResolution.Items.Contains(res))
                {
                    comboBoxResolution.SelectedItem = res;
                }
                else
                {
                    // the default
                    comboBoxResolution.SelectedIndex = 0;
                }
            }
        }

        /// <summary>
        /// A stored quality outside 1 to 100, such as 0 or 120, shows as 100.
        /// </summary>
        private void SetUIQuality(int quality)
        {
            if(comboBoxQuality.Items.Contains(quality))
            {
                comboBoxQuality.SelectedItem = quality;
            }
            else
            {
                comboBoxQuality.SelectedItem = 100;
            }
        }

        /// <summary>
        /// A stored alpha outside 1 to 255 shows as 128.
        /// </summary>
        private void SetUIShading(int alpha)
        {
            if(comboBoxTextBackShade.Items.Contains(alpha))
            {
                comboBoxTextBackShade.SelectedItem = alpha;
            }
            else
            {
                comboBoxTextBackShade.SelectedItem = 128;
            }
        }

        private ImageLayoutParameters GetImageLayoutParameters()
        {
            // Starts from the bookmark's stored layout, so fields with no control, such as
            // TextPadding, keep their stored values through GetLayoutFromUI.
            var ilp = Bookmark.GetImageLayoutParameters();
            // If we needed default values, just get some (15/4/15)
            if (ilp == null)
            {
                ilp = GetDefaults ();
                ilp.FrameResolution = new System.Drawing.Size(0, 0);
                ilp.ImageQuality = 100;
                ilp.Caption.TextPadding = new System.Windows.Forms.Padding(3, 0, 0, 0);
            }
            return ilp;
        }

        // defaults specific to still image. this may change later or just part of an
        // update to the common ImageLayoutParameters.GetDefaults)
        // however, for consistency, keeping it here. (15/4/15)
        private ImageLayoutParameters GetDefaults()
        {
            // Frame size 0x0 makes ConvertFromBMI keep the snapshot's own size; quality 100 and a
            // 3-unit left text padding complete the defaults.
            var ilp = new ImageLayoutParameters();
            ilp.FrameResolution = new System.Drawing.Size(0, 0);
            ilp.ImageQuality = (int)100;
            ilp.Caption.TextPadding = new System.Windows.Forms.Padding(3, 0, 0, 0);
            return ilp;
        }

        /// <summary>
        /// Redraws even when the colour dialog is cancelled, in which case the button's Tag and so
        /// the preview are unchanged.
        /// </summary>
        private void buttonSelectColour_Click(object sender, RoutedEventArgs e)
        {
            GetColor(sender);
            this.RedrawImage(GetLayoutFromUI());
        }

        /// <summary>
        /// The chosen colour is kept in the clicked button's Tag, which GetLayoutFromUI unboxes as
        /// System.Drawing.Color; each colour button's Tag must always hold a Color.
        /// </summary>
        private void GetColor(object sender)
        {
            var dlg = new WinForms.ColorDialog();

            System.Drawing.Color clr = System.Drawing.Color.Red;

            if (dlg.ShowDialog() == WinForms.DialogResult.OK)
            {
                clr = dlg.Color;
                var button = (Button)sender;
                button.Tag = clr;
            }

           
        }

        /// <summary>
        /// Shared by checkbox and radio clicks and by the notes TextChanged event; each triggers a
        /// full redraw.
        /// </summary>
        private void checkBox_Checked(object sender, RoutedEventArgs e)
        {
            this.RedrawImage(GetLayoutFromUI());
        }

        /// <summary>
        /// Pushes a layout into the controls. If handlers are already attached, as after Loaded,
        /// the selection and text changes made here fire their own redraws.
        /// </summary>
        private void SetLayoutToUI(ImageLayoutParameters ilp)
        {
            // Exactly one position radio ends up checked when the layout holds one of these four
            // positions.
            rbBottomLeft.IsChecked = (ilp.Caption.CaptionAndTextPositioning == ImageCaptioning.CaptionPosition.BottomLeft);
            rbBottomRight.IsChecked = (ilp.Caption.CaptionAndTextPositioning == ImageCaptioning.CaptionPosition.BottomRight);
            rbTopLeft.IsChecked = (ilp.Caption.CaptionAndTextPositioning == ImageCaptioning.CaptionPosition.TopLeft);
            rbTopRight.IsChecked = (ilp.Caption.CaptionAndTextPositioning == ImageCaptioning.CaptionPosition.TopRight);

            checkBoxShowCameraName.IsChecked = ilp.ShowCameraName;
            checkBoxCameraNumber.IsChecked = ilp.ShowCameraNumber;
            checkBoxShowDate.IsChecked = ilp.ShowDateTime;
            checkBoxNotes.IsChecked = ilp.ShowNotes;
            checkBoxSiteName.IsChecked = ilp.ShowSiteName;

            rbOverlay.IsChecked = ilp.Overlay;
            rbHeaderFooter.IsChecked = !ilp.Overlay;

            checkBoxEnableTextBackground.IsChecked = ilp.Caption.EnableTextBackgroud;
            
            SetUIResolution(ilp.FrameResolution);
            SetUIQuality(ilp.ImageQuality);
            SetUIShading(ilp.Caption.TextBackgroundAlphaBlend);

            // Notes come from the bookmark, not from the layout.
            textBoxNotes.Text = Bookmark.Notes;

            // Colours are held in button Tags because they have no control of their own to display
            // them.
            buttonFontColour.Tag = ilp.Caption.TextColour;
            buttonTextBackground.Tag = ilp.Caption.TextBackgroundColour;
            buttonSidebarColour.Tag = ilp.Caption.SideBarColour;
            buttonHeaderFooterColour.Tag = ilp.Caption.CaptionBoxColour;
        }

        /// <summary>
        /// Shows the bookmark's skipped-frame count if it is in 0 to 30; any other count, or a null
        /// bookmark, leaves 0 selected.
        /// </summary>
        private void SetBookmarkSpecialToUI(VideoBookmark bookmark)
        {
            comboBoxSkipFrames.SelectedItem = 0;
            if (bookmark != null)
            {
                // div streams can have more than 1 skip frame 
                var skippedFrames = bookmark.SkippedFrames;
                if (comboBoxSkipFrames.Items.Contains(skippedFrames))
                {
                    comboBoxSkipFrames.SelectedItem = skippedFrames;
                }
            }
            else
            {
                // none without a bookmark
                comboBoxSkipFrames.SelectedItem = 0;
            }
        }

        private void GetBookmarkSpecialFromUI()
        {
            if (this.tabItemSpecial.Visibility == Visibility.Visible)
            {
                if (comboBoxSkipFrames.SelectedItem != null)
                {
                    Bookmark.SkippedFrames = (int)(comboBoxSkipFrames.SelectedItem);
                }
            }
        }

        /// <summary>
        /// Besides building the layout, this enables or disables the text-background and
        /// header/footer groups to match the overlay choice, so Loaded also calls it once just for
        /// that effect.
        /// </summary>
        private ImageLayoutParameters GetLayoutFromUI()
        {
            // get what we need to alter and change
            ImageLayoutParameters ilp = GetImageLayoutParameters();

            ilp.Caption.CaptionAndTextPositioning = GetPositioning();
            
            ilp.ShowCameraName = checkBoxShowCameraName.IsChecked.Value;
            ilp.ShowCameraNumber = checkBoxCameraNumber.IsChecked.Value;
            ilp.ShowDateTime = checkBoxShowDate.IsChecked.Value;
            ilp.ShowNotes = checkBoxNotes.IsChecked.Value;
            ilp.ShowSiteName = checkBoxSiteName.IsChecked.Value;

            ilp.Overlay = rbOverlay.IsChecked.Value;
            
            // Unboxing throws if a colour button's Tag is not a System.Drawing.Color.
            ilp.Caption.TextColour = (System.Drawing.Color)this.buttonFontColour.Tag;

            // Text background controls are usable only in overlay mode, and the group box
            // additionally needs its checkbox checked.
            checkBoxEnableTextBackground.IsEnabled = rbOverlay.IsChecked.Value;
            groupBoxTextBackground.IsEnabled = checkBoxEnableTextBackground.IsEnabled;
            ilp.Caption.EnableTextBackgroud = checkBoxEnableTextBackground.IsChecked.Value;

            if (groupBoxTextBackground.IsEnabled)
            {
                groupBoxTextBackground.IsEnabled = checkBoxEnableTextBackground.IsChecked.Value;
            }

            // Header/footer colours apply only when the caption is appended rather than overlaid.
            groupBoxHeaderFooter.IsEnabled = (rbOverlay.IsChecked.Value == false);

            ilp.Caption.TextBackgroundColour = (System.Drawing.Color)this.buttonTextBackground.Tag;
            ilp.Caption.SideBarColour = (System.Drawing.Color)this.buttonSidebarColour.Tag;
            ilp.Caption.CaptionBoxColour = (System.Drawing.Color)this.buttonHeaderFooterColour.Tag;

            // "1280x720" splits into "1280" and "720", giving Size(1280, 720). If either part
            // fails to parse, FrameResolution keeps its previous value. An entry without "x" means
            // 0x0, the snapshot's own size.
            if (comboBoxResolution.SelectedItem != null)
            {
                var resString = (string)comboBoxResolution.SelectedItem;
                if (resString.Contains("x"))
                {
                    var widthHeight = ((string)comboBoxResolution.SelectedItem).Split('x');
                    int width = 0;
                    int height = 0;
                    var success = int.TryParse(widthHeight[0], out width);
                    if (success)
                    {
                        success = int.TryParse(widthHeight[1], out height);
                    }
                    if (success)
                    {
                        System.Drawing.Size size = new System.Drawing.Size(width, height);
                        ilp.FrameResolution = size;
                    }
                }
                else
                {
                    ilp.FrameResolution = new System.Drawing.Size(0, 0);
                }
            }

            if (comboBoxResolution.SelectedItem != null)
            {
                ilp.ImageQuality = (int)comboBoxQuality.SelectedItem;
            }

            if (comboBoxTextBackShade.SelectedItem != null)
            {
                // Alpha used for the text background shade, 1 to 255.
                ilp.Caption.TextBackgroundAlphaBlend = (int)comboBoxTextBackShade.SelectedItem;
            }

            return ilp;
        }
     
        /// <summary>
        /// Copies only the caption styling into a new ImageCaptioning; which caption items appear
        /// is decided by the text the bookmark returns.
        /// </summary>
        private void RedrawImage(ImageLayoutParameters ilp)
        {
            if (Bookmark != null)
            {
                ImageCaptioning IC = new ImageCaptioning();
                IC.CaptionParameters.TextPadding = ilp.Caption.TextPadding;
                IC.CaptionParameters.CaptionAndTextPositioning = ilp.Caption.CaptionAndTextPositioning;
                IC.CaptionParameters.TextBackgroundAlphaBlend = ilp.Caption.TextBackgroundAlphaBlend;
                IC.CaptionParameters.CaptionBoxColour = ilp.Caption.CaptionBoxColour;
                IC.CaptionParameters.EnableTextBackgroud = ilp.Caption.EnableTextBackgroud;
                IC.CaptionParameters.SideBarColour = ilp.Caption.SideBarColour;
                IC.CaptionParameters.TextBackgroundColour = ilp.Caption.TextBackgroundColour;
                IC.CaptionParameters.TextColour = ilp.Caption.TextColour;

                // Notes and layout are written to the bookmark before GetCaptionText, so the
                // bookmark holds the current settings when the caption text is built. Every
                // preview thus changes the bookmark, whichever button later closes the window.
                Bookmark.Notes = textBoxNotes.Text;
                System.Drawing.Bitmap bm = ConvertFromBMI(Bookmark.Snapshot, ilp.FrameResolution);

                Bookmark.SetImageLayoutParameters(ilp);

                var captionText = Bookmark.GetCaptionText();
                if (ilp.Overlay)
                {
                    // Overlay draws onto bm itself; appending may return a new, larger bitmap, and
                    // the old one is disposed only when a different object comes back.
                    IC.CaptionOverlay(bm, captionText);
                }
                else
                {
                    var appended = IC.CaptionAppend(bm, captionText);
                    if (!ReferenceEquals(appended, bm))
                    {
                        bm.Dispose();
                    }
                    bm = appended;
                }
                Graphics graphics = new Graphics();
                // The preview is JPEG-encoded at the chosen quality and decoded again, so it shows
                // that quality's compression.
                this.imageStill.Source = ImageFromBuffer(graphics.BitmapToJpegToBuffer(bm,ilp.ImageQuality));
                bm.Dispose();
            }
        }

        private ImageCaptioning.CaptionPosition GetPositioning()
        {
            // TopLeft is also the result when no position radio is checked.
            ImageCaptioning.CaptionPosition position = ImageCaptioning.CaptionPosition.TopLeft;
            if (rbBottomLeft.IsChecked == true)
            {
                position = ImageCaptioning.CaptionPosition.BottomLeft;
            }
            else
            {
                if (rbBottomRight.IsChecked == true)
                {
                    position = ImageCaptioning.CaptionPosition.BottomRight;
                }
                else
                {
                    if (rbTopLeft.IsChecked == true)
                    {

                    }
                    else
                    {
                        if (rbTopRight.IsChecked == true)
                        {
                            position = ImageCaptioning.CaptionPosition.TopRight;
                        }
                    }
                }
            }

            return position;
        }

        /// <summary>
        /// Re-encodes the WPF image as BMP in memory so System.Drawing can load it, then resizes.
        /// Width and Height of a BitmapSource are in device-independent units, which equal pixels
        /// only at 96 DPI.
        /// </summary>
        private System.Drawing.Bitmap ConvertFromBMI(ImageSource bmi, System.Drawing.Size new_size)
        {
            System.IO.MemoryStream outStream = new System.IO.MemoryStream();
            System.Windows.Media.Imaging.BmpBitmapEncoder enc = new System.Windows.Media.Imaging.BmpBitmapEncoder();
            enc.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create((System.Windows.Media.Imaging.BitmapSource)bmi));
            enc.Save(outStream);
            double aspectRatio = 0;

            if (((BitmapSource)bmi).Width > 0)
            {
                aspectRatio = ((BitmapSource)bmi).Height / ((BitmapSource)bmi).Width;
            }

            System.Drawing.Bitmap bm = new System.Drawing.Bitmap(outStream);

            // A requested size under 10 in either dimension, including the 0x0 default, means the
            // source's own size.
            if (new_size.Width < 10 || new_size.Height < 10)
            {
                new_size = new System.Drawing.Size(Convert.ToInt32(((BitmapSource)bmi).Width), Convert.ToInt32(((BitmapSource)bmi).Height));
            }

            // adjust height
            new_size = new System.Drawing.Size(new_size.Width, Convert.ToInt32(new_size.Width * aspectRatio));

            // Only the width is taken from the request; the height follows the source's aspect
            // ratio. A 1920x1080 source asked for 640x640 gets ratio 0.5625 and becomes 640x360.
            if (new_size.Height != bm.Height || new_size.Width != bm.Width)
            {
                var ipf = new ValriRen.Utilities.UI.Graphics();
                var resized = ipf.ResizeImage(bm, new_size);
                if (!ReferenceEquals(resized, bm))
                {
                    bm.Dispose();
                }
                bm = resized;
            }

             return bm;
        }


        /// <summary>
        /// An empty buffer gives null, which clears the preview.
        /// </summary>
        private BitmapImage ImageFromBuffer(Byte[] bytes)
        {
            BitmapImage image = null;
            if (bytes.Length > 0)
            {
                var stream = new System.IO.MemoryStream(bytes);
                image = new BitmapImage();
                image.BeginInit();
                image.StreamSource = stream;
                image.EndInit();
            }
            return image;
        }

        /// <summary>
        /// In the loaded, draw the image, get its layout and draw it again
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void WindowStillImage_Loaded(object sender, RoutedEventArgs e)
        {
            // A missing snapshot closes the dialog with false before any controls are filled.
            if (Bookmark.Snapshot == null)
            {
                WinForms.MessageBox.Show("ERROR:No Image Selected", "Still Image Error");
                this.DialogResult = false;
                return;
            }

            // get the default bookmark image layout parameters
             imageStill.Source = Bookmark.Snapshot;

             // Controls are filled before the change handlers are attached below, so setting their
             // values here triggers no redraws.
             SetLayoutToUI(GetImageLayoutParameters());
             SetBookmarkSpecialToUI(Bookmark);

             // The returned layout is discarded; this call sets the enabled state of the
             // text-background and header/footer groups.
             GetLayoutFromUI();
             
             var ilp = GetImageLayoutParameters();
             ilp.FrameResolution = new System.Drawing.Size(0, 0);

            // Attach the events
             comboBoxResolution.SelectionChanged += new SelectionChangedEventHandler(comboBox_SelectionChanged);
             comboBoxQuality.SelectionChanged += new SelectionChangedEventHandler(comboBox_SelectionChanged);
             comboBoxTextBackShade.SelectionChanged += new SelectionChangedEventHandler(comboBox_SelectionChanged);

             checkBoxShowDate.Click += new RoutedEventHandler(checkBox_Checked);
             checkBoxShowCameraName.Click += new RoutedEventHandler(checkBox_Checked);
             checkBoxCameraNumber.Click += new RoutedEventHandler(checkBox_Checked);
             checkBoxSiteName.Click += new RoutedEventHandler(checkBox_Checked);
             rbOverlay.Click += new RoutedEventHandler(checkBox_Checked);
             rbBottomLeft.Click += new RoutedEventHandler(checkBox_Checked);
             rbBottomRight.Click += new RoutedEventHandler(checkBox_Checked);
             rbTopLeft.Click += new RoutedEventHandler(checkBox_Checked);
             rbTopRight.Click += new RoutedEventHandler(checkBox_Checked);
             rbHeaderFooter.Click += new RoutedEventHandler(checkBox_Checked);

             textBoxNotes.TextChanged += new TextChangedEventHandler(checkBox_Checked);
             checkBoxEnableTextBackground.Click += new RoutedEventHandler(checkBox_Checked);
             checkBoxNotes.Click += new RoutedEventHandler(checkBox_Checked);

             buttonResetToDefaults.Click += new RoutedEventHandler(buttonResetToDefaults_Click);
             buttonFontColour.Click += new RoutedEventHandler(buttonSelectColour_Click);
             buttonTextBackground.Click += new RoutedEventHandler(buttonSelectColour_Click);
             buttonHeaderFooterColour.Click += new RoutedEventHandler(buttonSelectColour_Click);
             buttonSidebarColour.Click += new RoutedEventHandler(buttonSelectColour_Click);

             // These flags only disable controls; a disabled control still shows its value from
             // the stored layout.
             this.rbOverlay.IsEnabled = this.AllowOverlay;
             this.rbHeaderFooter.IsEnabled = this.AllowHeaderFooter;
             this.comboBoxResolution.IsEnabled = this.AllowResolution;
             this.comboBoxQuality.IsEnabled = this.AllowQuality;
             this.tabItemSpecial.Visibility = (this.ShowSpecialTab) ? Visibility.Visible : Visibility.Collapsed;

             if (this.ShowCopyToClipboard == false)
             {
                 this.btnCopy.Visibility = Visibility.Collapsed;
             }

             // For the redaction charts
             if (StartWithCaptionItemsUnchecked == true)
             {
                 this.checkBoxCameraNumber.IsChecked = false;
                 this.checkBoxNotes.IsChecked = false;
                 this.checkBoxShowCameraName.IsChecked = false;
                 this.checkBoxShowDate.IsChecked = false;
                 this.checkBoxSiteName.IsChecked = false;

             }

            // First captioned preview; until now imageStill showed the raw snapshot.
            RedrawImage(GetLayoutFromUI());

        }

        /// <summary>
        /// RedrawImage draws and stores the defaults before SetLayoutToUI shows them, and since
        /// handlers are attached by now, the control changes in SetLayoutToUI may redraw again from
        /// the controls. Passing null resets skip frames to 0.
        /// </summary>
        private void buttonResetToDefaults_Click (object sender, RoutedEventArgs e)
        {
            ImageLayoutParameters ilp = GetDefaults();
            RedrawImage (ilp);
            SetLayoutToUI(ilp);
            SetBookmarkSpecialToUI(null);
        }
    }
}
