/*
 * Dialog that edits width, height and channel as strings. The caller sets the properties before
 * showing the dialog. On load, each text box is enabled only when its property is non-empty. OK
 * copies back the non-blank entries and reports true, and Cancel reports false.
 */
using System;
using System.Windows;

namespace ValriRen.NVR.UI.ClientServerCommon
{
    public partial class WindowManualStreamAdditional : Window
    {
       public string WIDTH { get; set; }
       public string HEIGHT { get; set; }
       public string CHANNEL { get; set; }

       public WindowManualStreamAdditional()
       {
           InitializeComponent();
           this.Loaded += new RoutedEventHandler(WindowManualStreamAdditional_Loaded);
       }

       void WindowManualStreamAdditional_Loaded(object sender, RoutedEventArgs e)
       {
           // For example, if WIDTH is null or empty, textBoxWidth stays disabled.
           textBoxWidth.IsEnabled = !String.IsNullOrEmpty(this.WIDTH);
           textBoxHeight.IsEnabled = !String.IsNullOrEmpty(this.HEIGHT);
           textBoxChannel.IsEnabled = !String.IsNullOrEmpty(this.CHANNEL);
       }

       private void buttonOk_Click(object sender, RoutedEventArgs e)
       {
           // A blank or whitespace entry keeps the previous property value, so a field cannot be
           // cleared through this dialog.
           if (!String.IsNullOrWhiteSpace(textBoxWidth.Text))
           {
               this.WIDTH = textBoxWidth.Text;
           }
           if (!String.IsNullOrWhiteSpace(textBoxHeight.Text))
           {
               this.HEIGHT = textBoxHeight.Text;
           }
           if (!String.IsNullOrWhiteSpace(textBoxChannel.Text))
           {
               this.CHANNEL = textBoxChannel.Text;        
           }

           // Setting DialogResult closes a dialog opened with ShowDialog and becomes its return
           // value.
           this.DialogResult = true;
       }

       private void buttonCancel_Click(object sender, RoutedEventArgs e)
       {
           this.DialogResult = false;
       }
    }
}
