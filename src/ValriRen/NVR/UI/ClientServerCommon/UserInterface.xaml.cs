/*
 * Backs a window for managing user accounts and their permissions, with all account data going
 * through the IUserManagerUIHelper assigned to UserManagerUIHelper. When the window loads it
 * builds one permission row per supported camera and fills the user list, which always ends with a
 * placeholder entry for creating a new account. Selecting an entry copies that account into the
 * form through _UpdateUI. The Add, Update and Delete buttons all go through _GetUserFromUI, which
 * builds a fresh account from the form and calls the helper. After a change the list is reloaded
 * and the saved or remaining entry is selected again. The camera rows in _camera_data are shared
 * by the grid binding and by the methods that read or tick them.
 */
using ValriRen.NVR.UserAccess;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ValriRen.NVR.UI.ClientServerCommon
{
    /// <summary>
    /// Interaction logic for UserInterface.xaml
    /// </summary>
    public partial class UserInterface : Window
    {
        /// <summary>
        /// Username given to the placeholder list entry; _UpdateUI and the button rules compare
        /// against it by value to tell the placeholder from a stored account.
        /// </summary>
        private readonly string LISTBOX_ADDNEWUSER;
        /// <summary>
        /// Holds one row per camera, built once on load and reused for every account shown, so each
        /// display has to reset or overwrite every row.
        /// </summary>
        private ObservableCollection<CameraPermissionsDisplaySource> _camera_data;

        // -----------------------------------------------------------------------
        /// <summary>
        /// Return the user manager object.
        /// Helper class advised to inherit from IUserManagerUIHelper
        /// </summary>
        public IUserManagerUIHelper UserManagerUIHelper { get; set; }

        // -----------------------------------------------------------------------
        /// <summary>
        /// Constructor.
        /// </summary>
        public UserInterface()
        {
            // Set before InitializeComponent so the sentinel exists before any UI event can
            // compare against it.
            LISTBOX_ADDNEWUSER = "[ADD NEW USER]";

            _camera_data = new ObservableCollection<CameraPermissionsDisplaySource>();

            // Named elements such as MainTabControl exist only after this call, so the background
            // copies below must come after it.
            InitializeComponent();

            this.Background = MainTabControl.Background;
            MainGrid.Background = MainTabControl.Background;
            // Camera rows and the user list are built on Loaded rather than here, because both
            // call UserManagerUIHelper, which is assigned only after construction and must be set
            // before the window is shown.
            this.Loaded += new System.Windows.RoutedEventHandler(UserInterface_Loaded);
        }// UserInterface()

        // -----------------------------------------------------------------------
        /// <summary>
        /// Populate the available users list.
        /// </summary>
        private void _LoadUsers(String select_user)
        {
            // Rebuilds the list from the helper's current accounts, so any earlier selection and
            // unsaved form edits are discarded.
            List<UserInformation> users_list = UserManagerUIHelper.GetUsers();

            ListBoxUsernames.Items.Clear();
            ListBoxUsernames.DisplayMemberPath = "Username";

            foreach (UserInformation user in users_list)
            {
                ListBoxUsernames.Items.Add(user);
            }// foreach()

            // Sorting is done by the item view on Username, so the list order does not depend on
            // the order GetUsers returns.
            ListBoxUsernames.Items.SortDescriptions.Add(new SortDescription("Username", ListSortDirection.Ascending));

            // A fresh placeholder is made on every reload; it holds an empty password and default
            // values for every other field.
            UserInformation add_user_item = _CreateNewUser();
            ListBoxUsernames.Items.Add(add_user_item);

            if (string.IsNullOrWhiteSpace(select_user))
            {
                ListBoxUsernames.SelectedItem = add_user_item;
            }// if()
            else
            {
                // Try and find the username to select
                foreach (Object obj in ListBoxUsernames.Items)
                {
                    // Case-insensitive match, since saved usernames are lowercased in
                    // _GetUserFromUI while the caller may pass any case; the cast holds because
                    // only UserInformation objects are ever added.
                    if (((UserInformation)obj).Username.ToLower() == select_user.ToLower())
                    {
                        // The match replaces the placeholder reference, so the check below selects
                        // the found account; with no match the placeholder stays selected.
                        add_user_item = (UserInformation)obj;
                        break;
                    }// if()
                }// foreach()

                // After the Clear above nothing is selected, so this branch picks the matched
                // account or the placeholder.
                if (ListBoxUsernames.SelectedItem == null)
                {
                    ListBoxUsernames.SelectedItem = add_user_item;
                }// if()
            }// else()
            TextBoxUsername.Focus();
        }// _LoadUsers()

        // -----------------------------------------------------------------------
        /// <summary>
        /// Window loaded.
        /// </summary>
        private void UserInterface_Loaded(object sender, RoutedEventArgs e)
        {
            // Camera names are keyed from 0 while rows are numbered from 1; for example with 3
            // cameras and names {0: "Door"} the rows become 1 "Door", 2 "Camera #2", 3 "Camera
            // #3".
            int max_cameras = UserManagerUIHelper.GetMaximumSupportedCameras();
            Dictionary<int, string> camera_names = UserManagerUIHelper.GetCameraNames();

            for (int loop = 0; loop < max_cameras; loop++)
            {
                if (!camera_names.ContainsKey(loop))
                {
                    // Fills the gap in the dictionary returned by the helper, so the next line can
                    // always index it.
                    camera_names[loop] = "Camera #" + (loop + 1).ToString();
                }// if()

                _camera_data.Add(new CameraPermissionsDisplaySource((loop + 1), true, camera_names[loop]));
            }// for()

            // Rows are bound as a DataContext, so ticks in the grid change each row's Permitted in
            // place and _GetCameraPermissionFromUI reads them back from _camera_data.
            DataGridCameraPermissions.DataContext = _camera_data;

            // An empty name leaves the placeholder selected, so the window opens ready to add an
            // account.
            _LoadUsers(string.Empty);
        }// UserInterface_Loaded()

        // -----------------------------------------------------------------------
        private UserInformation _CreateNewUser()
        {
            UserInformation add_user = new UserInformation()
            {
                Password = string.Empty,
                Username = LISTBOX_ADDNEWUSER
            };

            return add_user;
        }// _CreateNewUser()

        // -----------------------------------------------------------------------
        /// <summary>
        /// Username selection changed.
        /// </summary>
        private void ListBoxUsernames_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedItem is null while the list is cleared during a reload; that event is
            // skipped so the form keeps its contents until a new selection is made.
            if (ListBoxUsernames.SelectedItem != null)
            {
                _UpdateUI((UserInformation)ListBoxUsernames.SelectedItem);
            }// if()
        }// ListBoxUsernames_SelectionChanged()

        // -----------------------------------------------------------------------
        private void _UpdateUI(UserInformation user)
        {
            // The placeholder shows an empty username box so its sentinel text is never typed into
            // a new account by accident.
            TextBoxUsername.Text = (user.Username == LISTBOX_ADDNEWUSER ? string.Empty : user.Username);
            PasswordBoxPassword1.Password = user.Password;
            PasswordBoxPassword2.Password = user.Password;

            // Administrator and Disabled accounts lock both permission grids; Standard and any
            // other level unlock them and tick the User button.
            switch (user.AuthorityLevel)
            {
                case UserLevel.Administrator:
                    GridSystemPermissions.IsEnabled = false;
                    GridCameraPermission.IsEnabled = false;
                    RadioButtonAdmin.IsChecked = true;
                    break;
                case UserLevel.Standard:
                    GridSystemPermissions.IsEnabled = true;
                    GridCameraPermission.IsEnabled = true;
                    RadioButtonUser.IsChecked = true;
                    break;
                case UserLevel.Disabled:
                    GridSystemPermissions.IsEnabled = false;
                    GridCameraPermission.IsEnabled = false;
                    RadioButtonDisabled.IsChecked = true;
                    break;
                default:
                    RadioButtonUser.IsChecked = true;
                    GridSystemPermissions.IsEnabled = true;
                    GridCameraPermission.IsEnabled = true;
                    break;
            }

            CheckBoxDefaultUser.IsChecked = user.DefaultUser;
            // Once an account is the default its box is locked ticked, so the default can only
            // move by ticking it on another account.
            CheckBoxDefaultUser.IsEnabled = !CheckBoxDefaultUser.IsChecked.Value;

            if (user.CameraAccess == null)
            {
                // Replaces a null map on the account object itself, so the list item keeps the
                // empty map afterwards.
                user.CameraAccess = new Dictionary<int, bool>();
            }// if()

            // All camera rows are cleared first, so ticks from the previously shown account do not
            // carry over. A camera missing from the map is refused, as GetCameraAccess treats it.
            _SetAllCameraPermission(false);

            foreach (KeyValuePair<int, bool> entry in user.CameraAccess)
            {
                // Keys are 0-based camera indexes; keys with no matching row are ignored.
                _UpdateCameraPermission(entry.Key, entry.Value);
            }// foreach()

            // Every system box is cleared first so that only flags present on this account end up
            // ticked.
            CheckBoxPermitExport.IsChecked = false;
            CheckBoxPermitLive.IsChecked = false;
            CheckBoxPermitPTZ.IsChecked = false;
            CheckBoxPermitRemote.IsChecked = false;
            CheckBoxPermitSearch.IsChecked = false;
            CheckBoxPermitSystem.IsChecked = false;
            CheckBoxPermitUsers.IsChecked = false;
            CheckBoxPermitTurnOff.IsChecked = false;

            if (user.Authorization.HasFlag(UserAuthority.ExportVideo))
            {
                CheckBoxPermitExport.IsChecked = true;
            }// if()

            if (user.Authorization.HasFlag(UserAuthority.LiveView))
            {
                CheckBoxPermitLive.IsChecked = true;
            }// if()

            if (user.Authorization.HasFlag(UserAuthority.PTZControl))
            {
                CheckBoxPermitPTZ.IsChecked = true;
            }// if()

            if (user.Authorization.HasFlag(UserAuthority.RemoteAccess))
            {
                CheckBoxPermitRemote.IsChecked = true;
            }// if()

            if (user.Authorization.HasFlag(UserAuthority.SearchView))
            {
                CheckBoxPermitSearch.IsChecked = true;
            }// if()

            if (user.Authorization.HasFlag(UserAuthority.SetupCameras))
            {
                CheckBoxPermitSystem.IsChecked = true;
            }// if()

            if (user.Authorization.HasFlag(UserAuthority.SetupUsers))
            {
                CheckBoxPermitUsers.IsChecked = true;
            }// if()

            if (user.Authorization.HasFlag(UserAuthority.Shutdown))
            {
                CheckBoxPermitTurnOff.IsChecked = true;
            }// if()

            // When HasFlag reports All, every box is ticked even if the individual bits above were
            // not set.
            if (user.Authorization.HasFlag(UserAuthority.All))
            {
                CheckBoxPermitExport.IsChecked = true;
                CheckBoxPermitLive.IsChecked = true;
                CheckBoxPermitPTZ.IsChecked = true;
                CheckBoxPermitRemote.IsChecked = true;
                CheckBoxPermitSearch.IsChecked = true;
                CheckBoxPermitSystem.IsChecked = true;
                CheckBoxPermitUsers.IsChecked = true;
                CheckBoxPermitTurnOff.IsChecked = true;
            }// if()

            // The placeholder can only be added, and stored accounts can only be updated or
            // deleted; Disabled cannot be chosen while creating an account.
            ButtonAdd.IsEnabled = (user.Username == LISTBOX_ADDNEWUSER);
            ButtonDelete.IsEnabled = (user.Username != LISTBOX_ADDNEWUSER);
            ButtonUpdate.IsEnabled = (user.Username != LISTBOX_ADDNEWUSER);
            RadioButtonDisabled.IsEnabled = (user.Username != LISTBOX_ADDNEWUSER);
        }// _UpdateUI()

        // -----------------------------------------------------------------------
        private void _UpdateCameraPermission(int camera,
                                             bool permitted)
        {
            foreach (CameraPermissionsDisplaySource permission in _camera_data)
            {
                // CameraNumber is compared as text against the 1-based number; for example key 4
                // matches the row "5".
                if (permission.CameraNumber == (camera + 1).ToString())
                {
                    permission.Permitted = permitted;
                    break;
                }// if()
            }// foreach()
        }// _UpdateCameraPermission()

        // -----------------------------------------------------------------------
        private void _SetAllCameraPermission(bool permitted)
        {
            // Used to clear rows before an account's map is applied, to tick them all for
            // administrators, and by the select-all box.
            foreach (CameraPermissionsDisplaySource permission in _camera_data)
            {
                permission.Permitted = permitted;
            }// foreach()
        }// _SetAllCameraPermission()

        // -----------------------------------------------------------------------
        private Dictionary<int, bool> _GetCameraPermissionFromUI()
        {
            Dictionary<int, bool> camera_perms = new Dictionary<int, bool>();

            foreach (CameraPermissionsDisplaySource permission in _camera_data)
            {
                // Reverses the numbering used when rows are built, so row "5" is stored under key
                // 4; every row gives an entry, so unticked cameras are saved as an explicit false.
                camera_perms[Convert.ToInt32(permission.CameraNumber) - 1] = permission.Permitted;
            }// foreach()

            return camera_perms;
        }// _GetCameraPermissionFromUI()

        // -----------------------------------------------------------------------
        private bool _GetUserFromUI(EditMode mode)
        {
            // The result reports whether the helper call or the admin check succeeded; the button
            // handlers ignore it.
            bool success_status = false;
            string status = string.Empty;

            UserInformation user = new UserInformation();

            // Captured before any change so Update and Delete can address the stored account even
            // when the username box was edited; for Add it is the placeholder sentinel.
            String original_username = ((UserInformation)ListBoxUsernames.SelectedItem).Username;

            // Delete skips building and validating the account; only the selected entry's name and
            // flags are used.
            if (mode != EditMode.Delete)
            {
                if (string.IsNullOrWhiteSpace(status))
                {
                    // Usernames are stored trimmed and lowercased, matching the case-insensitive
                    // lookup in _LoadUsers.
                    user.Username = TextBoxUsername.Text.Trim().ToLower();
                    user.Password = PasswordBoxPassword1.Password.Trim();
                    user.CameraAccess = _GetCameraPermissionFromUI();

                    // Each radio button is tested in turn and the last checked one sets the level;
                    // with none checked the account keeps its default level.
                    if (RadioButtonAdmin.IsChecked.Value)
                    {
                        user.AuthorityLevel = UserLevel.Administrator;
                    }// if()

                    if (RadioButtonUser.IsChecked.Value)
                    {
                        user.AuthorityLevel = UserLevel.Standard;
                    }// if()

                    if (RadioButtonDisabled.IsChecked.Value)
                    {
                        user.AuthorityLevel = UserLevel.Disabled;
                    }// if()

                    user.DefaultUser = CheckBoxDefaultUser.IsChecked.Value;
                    user.SetAuthorization(UserAuthority.ExportVideo, CheckBoxPermitExport.IsChecked.Value);
                    user.SetAuthorization(UserAuthority.LiveView, CheckBoxPermitLive.IsChecked.Value);
                    user.SetAuthorization(UserAuthority.PTZControl, CheckBoxPermitPTZ.IsChecked.Value);
                    user.SetAuthorization(UserAuthority.RemoteAccess, CheckBoxPermitRemote.IsChecked.Value);
                    user.SetAuthorization(UserAuthority.SearchView, CheckBoxPermitSearch.IsChecked.Value);
                    user.SetAuthorization(UserAuthority.SetupCameras, CheckBoxPermitSystem.IsChecked.Value);
                    user.SetAuthorization(UserAuthority.SetupUsers, CheckBoxPermitUsers.IsChecked.Value);
                    user.SetAuthorization(UserAuthority.Shutdown, CheckBoxPermitTurnOff.IsChecked.Value);

                    // Checks run in order and only the first failure is reported; the password
                    // match is tested only after both name and password are valid.
                    if (!user.ValidateUsername())
                    {
                        status = "Invalid Username. Use only alphanumeric characters.";
                    }// if()
                    else if (!user.ValidatePassword())
                    {
                        status = "Invalid Password. Use only alphanumeric characters.";
                    }// else if()
                    else if (PasswordBoxPassword1.Password.Trim() != PasswordBoxPassword2.Password.Trim())
                    {
                        status = "Password Mismatch.";
                    }// else if()
                }// if()
            }// if()

            // Any validation message stops the operation, and the function then returns false
            // without touching stored accounts.
            if (!string.IsNullOrEmpty(status))
            {
                SelectionMenuHelper.ShowDialogOk(this, status);
            }// if()

            else
            {
                switch (mode)
                {
                    case EditMode.Add:
                    {
                        success_status = UserManagerUIHelper.Add(user);
                        // The list is reloaded and the new name selected even when Add returned
                        // false; no message is shown for Add here.
                        _LoadUsers(user.Username);
                    }break;

                    case EditMode.Update:
                    {
                        success_status = true;

                        // The guard applies only when the stored account is an administrator and
                        // the form no longer makes it one; the helper is then asked with the
                        // stored account's name, and a false answer blocks the update.
                        if ((((UserInformation)ListBoxUsernames.SelectedItem).AuthorityLevel == UserLevel.Administrator) &&
                            ((user.AuthorityLevel != UserLevel.Administrator) ||
                             (user.AuthorityLevel == UserLevel.Disabled)))
                        {
                            success_status = UserManagerUIHelper.IsAnyAdminUserLeft(((UserInformation)ListBoxUsernames.SelectedItem).Username);
                        }// if()

                        if (!success_status)
                        {
                            SelectionMenuHelper.ShowDialogOk(this, "Cannot Update !\r\nThere must be at least one Admin user.");
                        }// if()
                        else
                        {
                            // The stored name is passed separately from the edited account so a
                            // rename updates the existing record.
                            success_status = UserManagerUIHelper.Update(original_username, user);
                            _LoadUsers(user.Username);

                            SelectionMenuHelper.ShowDialogOk(this, (success_status ? "Updated " : "Failed to update ") + "\r\nUser: " + user.Username);
                        }// else
                    }break;

                    case EditMode.Delete:
                    {
                        success_status = true;

                        // An administrator can be deleted only when the helper reports another
                        // administrator would remain.
                        if ((((UserInformation)ListBoxUsernames.SelectedItem).AuthorityLevel == UserLevel.Administrator) &&
                            !UserManagerUIHelper.IsAnyAdminUserLeft(((UserInformation)ListBoxUsernames.SelectedItem).Username))
                        {
                            success_status = false;
                            SelectionMenuHelper.ShowDialogOk(this, "Cannot Delete !\r\nThere must be at least one Admin user");
                        }// if()

                        if (success_status)
                        {
                            // The default account must lose that role first; the check uses the
                            // stored entry, not the checkbox on the form.
                            if (((UserInformation)ListBoxUsernames.SelectedItem).DefaultUser)
                            {
                                SelectionMenuHelper.ShowDialogOk(this, "Cannot Delete !\r\nThis is currently the default user, set another user as the default before deleting this one.");
                            }// if()
                            else if (SelectionMenuHelper.ShowDialogYesNo(this, "Delete User : " + original_username) == 0)
                            {
                                UserManagerUIHelper.Remove(original_username);
                                // After removal the placeholder is selected, since the deleted
                                // name no longer exists.
                                _LoadUsers(string.Empty);
                            }// else if()
                        }// if()
                    }break;
                }// switch()
            }// else()

            return success_status;
        }// _GetUserFromUI()

        // -----------------------------------------------------------------------
        private void ButtonAdd_Click(object sender, RoutedEventArgs e)
        {
            _GetUserFromUI(EditMode.Add);
        }// ButtonAdd_Click()

        // -----------------------------------------------------------------------
        private void ButtonUpdate_Click(object sender, RoutedEventArgs e)
        {
            _GetUserFromUI(EditMode.Update);
        }// ButtonUpdate_Click()

        // -----------------------------------------------------------------------
        private void ButtonDelete_Click(object sender, RoutedEventArgs e)
        {
            _GetUserFromUI(EditMode.Delete);
        }// ButtonDelete_Click()

        // -----------------------------------------------------------------------
        private void RadioButtonAdmin_Click(object sender, RoutedEventArgs e)
        {
            // Administrators get every system permission and every camera, and both grids are then
            // locked so those ticks are saved unchanged.
            GridSystemPermissions.IsEnabled = !RadioButtonAdmin.IsChecked.Value;

            if (RadioButtonAdmin.IsChecked.Value)
            {
                CheckBoxPermitExport.IsChecked = true;
                CheckBoxPermitLive.IsChecked = true;
                CheckBoxPermitPTZ.IsChecked = true;
                CheckBoxPermitRemote.IsChecked = true;
                CheckBoxPermitSearch.IsChecked = true;
                CheckBoxPermitSystem.IsChecked = true;
                CheckBoxPermitUsers.IsChecked = true;
                CheckBoxPermitTurnOff.IsChecked = true;
            }// if()

            // Runs whatever the button's state, so every camera row is ticked after this click.
            _SetAllCameraPermission(true);

            GridSystemPermissions.IsEnabled = !RadioButtonAdmin.IsChecked.Value;
            GridCameraPermission.IsEnabled = !RadioButtonAdmin.IsChecked.Value;
        }// RadioButtonAdmin_Click()

        // -----------------------------------------------------------------------
        private void RadioButtonUser_Click(object sender, RoutedEventArgs e)
        {
            GridSystemPermissions.IsEnabled = RadioButtonUser.IsChecked.Value;
            GridCameraPermission.IsEnabled = RadioButtonUser.IsChecked.Value;

            // Switching to a standard account resets system permissions to live view only; camera
            // ticks are left as they were.
            if (RadioButtonUser.IsChecked.Value)
            {
                CheckBoxPermitExport.IsChecked = false;
                CheckBoxPermitLive.IsChecked = true;
                CheckBoxPermitPTZ.IsChecked = false;
                CheckBoxPermitRemote.IsChecked = false;
                CheckBoxPermitSearch.IsChecked = false;
                CheckBoxPermitSystem.IsChecked = false;
                CheckBoxPermitUsers.IsChecked = false;
                CheckBoxPermitTurnOff.IsChecked = false;
            }// if()
        }// RadioButtonUser_Click()

        // -----------------------------------------------------------------------
        private void RadioButtonDisabled_Click(object sender, RoutedEventArgs e)
        {
            // Disabling only locks the grids; the ticked values stay and are saved with the
            // account.
            GridSystemPermissions.IsEnabled = !RadioButtonDisabled.IsChecked.Value;
            GridCameraPermission.IsEnabled = !RadioButtonDisabled.IsChecked.Value;
        }// RadioButtonDisabled_Click()

        // -----------------------------------------------------------------------
        private void CheckBoxSelectAllCameras_Click(object sender, RoutedEventArgs e)
        {
            // Ticks or clears every camera row to match the select-all box, overwriting any
            // individual choices.
            _SetAllCameraPermission(CheckBoxSelectAllCameras.IsChecked.Value);
        }// CheckBoxSelectAllCameras_Click()

        // -----------------------------------------------------------------------
        private void ButtonExit_Click(object sender, RoutedEventArgs e)
        {
            // Closing discards unsaved form edits; only changes already sent through the helper
            // are kept.
            Close();
        }// ButtonExit_Click()
    }// UserInterface
}// namespace
