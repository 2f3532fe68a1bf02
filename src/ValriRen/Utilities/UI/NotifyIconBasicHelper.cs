/*
 * Gives a form a system tray icon that stands in for it while it is minimized or hidden. The
 * constructor copies the form's icon and title to a NotifyIcon and hooks the form's Resize, Shown,
 * FormClosing and FormClosed events, plus the icon's double-click. Minimizing hides the form and
 * shows the icon, and double-clicking the icon restores the form and by default hides the icon
 * again. HideFormOnLoad sends the form to the tray as soon as it is first shown. An optional
 * Yes/No prompt can cancel a close started by the user, and the icon is hidden when the form
 * closes.
 */
using System;
using ValriRen.Utilities.UI;
using System.Windows.Forms;
using System.Drawing;

//To use, add the following line to your form constructor:
	//notify_icon = new ValriRen.Utilities.UI.NotifyIconBasicHelper(this);

namespace ValriRen.Utilities.UI
{
    public class NotifyIconBasicHelper
    {
        /// <summary>
        /// Created together with the helper and made visible only by the handlers below.
        /// </summary>
        private NotifyIcon _notify_icon_control = new NotifyIcon();
        private Form _parent_form;

        private bool _HideIconOnFormVisible;
        private bool _HideFormOnLoad;
        private string _Text;

        private bool _OnClosingMessage;

        private string _OnClosingText;
        public string OnClosingText
        {
            get { return _OnClosingText; }
            set { _OnClosingText = value; }
        }

        public bool OnClosingMessage
        {
            get { return _OnClosingMessage; }
            set { _OnClosingMessage = value; }
        }

        public string Text
        {
            get
            {
                return _Text;
            }
            set
            {
                // The setter also pushes the value to the tray icon's tooltip text.
                _Text = value;
                _notify_icon_control.Text = _Text;
            }
        }
        public bool HideFormOnLoad
        {
            get
            {
                return _HideFormOnLoad;
            }
            set
            {
                _HideFormOnLoad = value;
            }
        }
        public bool HideIconOnFormVisible
        {
            get
            {
                return _HideIconOnFormVisible;
            }
            set
            {
                _HideIconOnFormVisible = value;
            }
        }
        public Icon Icon
        {
            get
            {
                return _notify_icon_control.Icon;
            }
            set
            {
                _notify_icon_control.Icon = value;
            }
        }

        public ContextMenu IconContextMenu
        {
            get
            {
                return _notify_icon_control.ContextMenu;
            }
            set
            {
                _notify_icon_control.ContextMenu = value;
            }
        }

        public NotifyIconBasicHelper(Form parent_form)
        {
            // Defaults: no closing prompt, icon hidden while the form is visible, and form not
            // hidden on load.
            _OnClosingMessage = false;
            _HideIconOnFormVisible = true;
            _HideFormOnLoad = false;
            _OnClosingText = string.Empty;
            _parent_form = parent_form;
            _notify_icon_control.Icon = _parent_form.Icon;
            _notify_icon_control.Text = _parent_form.Text;
            _Text = _parent_form.Text;

            _parent_form.Resize += new EventHandler(_parent_form_Resize);
            _parent_form.FormClosed += new FormClosedEventHandler(_parent_form_FormClosed);
            _parent_form.Shown += new EventHandler(_parent_form_Shown);
            _parent_form.FormClosing += new FormClosingEventHandler(_parent_form_FormClosing);

            _notify_icon_control.MouseDoubleClick += new MouseEventHandler(_notifu_icon_control_MouseDoubleClick);
        }

        /// <summary>
        /// Uses the custom text when it is set, otherwise a generic message built around the form's
        /// title.
        /// </summary>
        private string GetOnClosingText()
        {
            return (!string.IsNullOrEmpty(_OnClosingText)) ? _OnClosingText : "The " + _parent_form.Text + " is intended to run continuously.\n\rBy exiting, all functionality will be disabled.\n\rSelect Minimize, and this application will run as an icon in the taskbar until needed.\n\r\n\rDid you really intend to shut down " + _parent_form.Text + "?";
        }

        private void _parent_form_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (_OnClosingMessage)
            {
                // Only closes started by the user get the prompt, and answering No cancels the
                // close; closes from shutdown or from code pass straight through.
                if (e.CloseReason == CloseReason.UserClosing && MessageBox.Show(GetOnClosingText(), _parent_form.Text, MessageBoxButtons.YesNo, MessageBoxIcon.Hand) == DialogResult.No) e.Cancel = true;
                // Hides the tray icon once the close is allowed to proceed.
                if (!(e.Cancel)) _notify_icon_control.Visible = false;
            }
        }

        void _parent_form_Shown(object sender, EventArgs e)
        {
            // Shown fires after the form is first displayed, so hiding it here leaves only the
            // tray icon.
            if(_HideFormOnLoad)
            {
                _parent_form.Hide();
                _notify_icon_control.Visible = true;
            }
        }

        private void _parent_form_FormClosed(object sender, FormClosedEventArgs e)
        {
            _notify_icon_control.Visible = false;
        }

        private void _notifu_icon_control_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            // Show and Activate bring the hidden form forward, and resetting WindowState undoes
            // the minimize that sent it to the tray.
            _parent_form.Show();
            _parent_form.Activate();
            _parent_form.WindowState = FormWindowState.Normal;

            if(_HideIconOnFormVisible)
            {
                _notify_icon_control.Visible = false;
            }
        }

        private void _parent_form_Resize(object sender, EventArgs e)
        {
            // Any resize other than a minimize calls Show, which keeps the form visible after a
            // restore or maximize.
            if (_parent_form.WindowState == FormWindowState.Minimized)
            {
                _parent_form.Hide();
                _notify_icon_control.Visible = true;
            }
            else
                _parent_form.Show();
        }
    }
}
