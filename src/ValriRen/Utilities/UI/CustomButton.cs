/*
 * Turns a PictureBox into a two-state image button: it shows the up image at rest, the down image
 * while pressed, and the up image again on release or leave. Both constructors end in InitButtons,
 * which stores the images and hooks the mouse handlers. The string constructor first loads the
 * images from files and uses the PictureBox error image for any missing file. Clicked fires only
 * when the press ends inside the box.
 */
using System;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using System.IO;


namespace ValriRen.Utilities.UI
{
    public class CustomButton
    {
        #region members
        private PictureBox _picturebox;
        private Image _b_down_image;
        private Image _b_up_image;

        public event CustomButtonClicked Clicked;

        #endregion

        #region construction
        public CustomButton(PictureBox picturebox, string down_image, string up_image)
        {
            // Empty or null paths are replaced because Path.GetFullPath throws on them; the
            // placeholder then normally fails File.Exists and yields the error image.
            if (String.IsNullOrEmpty(down_image)) down_image = "not supplied";
            if (String.IsNullOrEmpty(up_image)) up_image = "not supplied";

            // Relative paths resolve against the process's current directory.
            string developer_debug_down_image = Path.GetFullPath(down_image);

            string developer_debug_up_image = Path.GetFullPath(up_image);

            InitButtons(picturebox, LoadImage(developer_debug_down_image), LoadImage(developer_debug_up_image));

            
        }

        private void InitButtons(PictureBox picturebox, Image down_image, Image up_image)
        {
            _b_down_image = down_image;
            _b_up_image = up_image;
            _picturebox = picturebox;

            picturebox.MouseDown += pictureBox1_MouseDown;
            picturebox.MouseUp += pictureBox1_MouseUp;
            picturebox.MouseLeave += pictureBox1_MouseLeave;

            picturebox.BackgroundImageLayout = ImageLayout.Stretch;
            picturebox.BackgroundImage = _b_up_image;
            picturebox.Cursor = Cursors.Hand;
        }

        public CustomButton(PictureBox picturebox, Image down_image, Image up_image)
        {
            InitButtons(picturebox, down_image, up_image);
        }
        #endregion construction

        #region image load
        private Image LoadImage(string image_file)
        {
            Image result;
            // The error image is taken from a throwaway PictureBox. Image.FromFile keeps the file
            // locked while the image is alive.
            if (!System.IO.File.Exists(image_file)) { PictureBox x = new PictureBox(); result = x.ErrorImage; }
            else result = Image.FromFile(image_file);

            return result;
        }

        #endregion image load

        #region events
        private void pictureBox1_MouseLeave(object sender, EventArgs e)
        {
            _picturebox.BackgroundImage = _b_up_image; // UP is default
        }

        private void pictureBox1_MouseUp(object sender, MouseEventArgs e)
        {
            _picturebox.BackgroundImage = _b_up_image;

            Rectangle area = new Rectangle(new Point(0, 0), _picturebox.Size);

            // The control keeps mouse capture after a press, so MouseUp arrives even when the
            // button is released outside. For example, on a 100x40 box a release at (120, 10)
            // restores the up image but raises no click.
            if (area.Contains(e.Location))
            {
                if (Clicked != null)
                {
                    Clicked(_picturebox);
                }
            }
        }

        void pictureBox1_MouseDown(object sender, MouseEventArgs e)
        {
            _picturebox.BackgroundImage = _b_down_image;
        } 
        #endregion
    }
}
