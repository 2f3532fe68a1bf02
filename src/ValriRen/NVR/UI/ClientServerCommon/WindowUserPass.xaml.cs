/*
 * A dialog that asks for a user name and password, prefilled from the User and Pass properties and
 * offering earlier pairs from PreviousUserPass in a combo box. The caller sets these properties
 * before the window loads, because the Loaded handler reads them then. On OK the typed text is
 * written back to User and Pass. The pair is appended to PreviousUserPass unless an identical pair
 * is already there, and IsNewUserInfo reports which case happened. Choosing a combo entry fills
 * both text boxes.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace ValriRen.NVR.UI.ClientServerCommon
{
    /// <summary>
    /// Interaction logic for WindowUserPass.xaml
    /// </summary>
    public partial class WindowUserPass : Window
    {
        /// <summary>
        /// Wraps a key/value pair as an object with User and Pass properties; ToString joins them,
        /// so ("admin","x") gives "admin : x".
        /// </summary>
        private class UserPass
        {
            public string User { get; set; }
            public string Pass { get; set; }
            public UserPass(string user, string pass)
            {
                this.User = user;
                this.Pass = pass;
            }
            public override string ToString()
            {
                return User + " : " + Pass;
            }
        }

        public string WindowTitle { get; set; }
        public string User { get; set; }
        public string Pass { get; set; }
        public List<KeyValuePair<string,string>> PreviousUserPass { get; set; }
        /// <summary>
        /// Starts true and is only ever set to false, by ButtonOk_Click when an exact match is
        /// found.
        /// </summary>
        public bool IsNewUserInfo { get; set; }
        public WindowUserPass()
        {
            InitializeComponent();
            this.PreviousUserPass = new List<KeyValuePair<string, string>>();
            this.IsNewUserInfo = true;      // Default //
            this.Loaded += new RoutedEventHandler(WindowUserPass_Loaded);
        }
        private void WindowUserPass_Loaded(object sender, RoutedEventArgs e)
        {
            this.TextBoxUser.Text = this.User;
            this.TextBoxPass.Text = this.Pass;
            // Builds new wrapper objects, so the combo's data is a separate list; edits to
            // PreviousUserPass after loading are not shown.
            List<UserPass> userList = new List<UserPass>();
            foreach (var pair in this.PreviousUserPass)
            {
                userList.Add(new UserPass(pair.Key, pair.Value));
            }
            this.ComboBoxUser.DataContext = userList;
        }
        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            this.User = this.TextBoxUser.Text;
            this.Pass = this.TextBoxPass.Text;
            foreach (var pair in this.PreviousUserPass)
            {
                // A match needs both strings equal, using ordinal, case-sensitive comparison; the
                // same user with a different password counts as new.
                if( pair.Key == this.User && pair.Value == this.Pass )
                {
                    this.IsNewUserInfo = false;
                    break;
                }
            }
            if( this.IsNewUserInfo )
            {
                // Adds to the list object the caller supplied, so the caller sees the new pair
                // through its own reference.
                this.PreviousUserPass.Add(new KeyValuePair<string, string>(this.User, this.Pass));
            }
            // Setting DialogResult closes the window, and ShowDialog returns true.
            this.DialogResult = true;
        }
        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void ComboBoxUser_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedItem can be null, for example when the selection is cleared, so the cast is
            // skipped then.
            if( this.ComboBoxUser.SelectedItem != null )
            {
                UserPass userPass = (UserPass)this.ComboBoxUser.SelectedItem;
                // Entries with a blank user name are ignored, and the text boxes keep their
                // current contents.
                if( !string.IsNullOrWhiteSpace(userPass.User))
                {
                    this.TextBoxUser.Text = userPass.User;
                    this.TextBoxPass.Text = userPass.Pass;
                }
            }
        }
    }   // End of Class //
}   // End of Namespace //
