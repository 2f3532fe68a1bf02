using System;
using System.Collections.Generic;

namespace ValriRen.NVR.UserAccess
{
    /// <summary>
    /// Keeps the whole user list as one value in ApplicationConfigurationStorage. Every change
    /// rereads the list and saves it back in full.
    /// </summary>
    public class UserManager
    {
        private enum UserConfiguationKeys
        {
            Users
        }

        #region Private Members

        private ApplicationConfigurationStorage<UserConfiguationKeys> _storage = new ApplicationConfigurationStorage<UserConfiguationKeys>();

        #endregion Private Members

        #region Constructor

        /// <summary>
        /// The user manager manages UserInformation items in a ApplicationConfigurationStorage object.
        /// </summary>
        public UserManager()
        {
        }

        #endregion Constructor

        #region User Managment Methods

        /// <summary>
        /// Gets the user names.
        /// </summary>
        /// <returns></returns>
        public List<string> GetUserNames()
        {
            List<string> names = new List<string>();

            List<UserInformation> current_users = GetUsers();

            foreach(UserInformation user in current_users)
            {
                names.Add(user.Username);
            }

            return names;
        }

        /// <summary>
        /// Gets the users.
        /// </summary>
        /// <returns></returns>
        public List<UserInformation> GetUsers()
        {
            // Falls back to an empty list when no users are stored yet.
            List<UserInformation> user_filters = _storage.Get(UserConfiguationKeys.Users, new List<UserInformation>());

            return user_filters;
        }

        /// <summary>
        /// Determines whether [is user authorized] [the specified username].
        /// </summary>
        /// <param name="username">The username.</param>
        /// <param name="password">The password.</param>
        /// <param name="authority">The authority.</param>
        /// <returns>
        ///   <c>true</c> if [is user authorized] [the specified username]; otherwise, <c>false</c>.
        /// </returns>
        public bool IsUserAuthorized(string username, string password, UserAuthority authority)
        {
            bool is_authorized = false;

            if(!string.IsNullOrWhiteSpace(username) &&
               !string.IsNullOrWhiteSpace(password))
            {
                List<UserInformation> users = GetUsers();

                foreach(UserInformation user in users)
                {
                    // Only the input is lowered and trimmed, which relies on Add and Update saving
                    // names already normalized. The password is trimmed but stays case-sensitive.
                    // There is no break, so the last match decides the result.
                    if(user.Username == username.ToLower().Trim() &&
                       user.Password == password.Trim())
                    {
                        is_authorized = user.IsAuthorized(authority);
                    }
                }
            }

            return is_authorized;
        }

        /// <summary>
        /// Determines whether [is user authorized] [the specified user].
        /// </summary>
        /// <param name="user">The user.</param>
        /// <param name="authority">The authority.</param>
        /// <returns>
        ///   <c>true</c> if [is user authorized] [the specified user]; otherwise, <c>false</c>.
        /// </returns>
        public bool IsUserAuthorized(UserInformation user, UserAuthority authority)
        {
            // user must not be null.
            bool is_authorized = IsUserAuthorized(user.Username, user.Password, authority);

            return is_authorized;
        }

        /// <summary>
        /// If there are 0 users, the added user is the default user with security level administrator.
        /// </summary>
        /// <param name="user">The user.</param>
        /// <returns></returns>
        public bool Add(UserInformation user)
        {
            bool added = false;

            // Exists ignores case, so "Bob" is rejected when "bob" is stored. A duplicate returns
            // false and nothing is saved.
            if(!Exists(user.Username))
            {
                // This must come before GetUsers below. _ClearDefaultUser saves its own copy, and
                // a list read earlier would write the old default flags back over it.
                if(user.DefaultUser)
                {
                    _ClearDefaultUser();
                }

                List<UserInformation> users = GetUsers();

                // if this is the first user, ensure that they are the default user
                if(users.Count == 0)
                {
                    user.DefaultUser = true;
                    user.AuthorityLevel = UserLevel.Administrator;
                    user.Authorization = UserAuthority.All;
                }

                // Stored lowered and trimmed, e.g. "  Bob " becomes "bob", so the lookups that
                // lower their input can match.
                user.Username = user.Username.ToLower().Trim();
                users.Add(user);

                _SaveUsers(users);

                added = true;
            }

            return added;
        }

        /// <summary>
        /// Clears the default user property for all users.
        /// </summary>
        private void _ClearDefaultUser()
        {
            List<UserInformation> users = GetUsers();

            foreach(UserInformation user in users)
            {
                if(user.DefaultUser)
                {
                    user.DefaultUser = false;
                }
            }

            _SaveUsers(users);
        }

        /// <summary>
        /// Removes the specified username.  If this is the default user, this method will not remove the user.
        /// </summary>
        /// <param name="username">The username.</param>
        public void Remove(string username)
        {
            _Remove(username, false);
        }

        /// <summary>
        /// Removes the specified username.
        /// </summary>
        /// <param name="username">The username.</param>
        private void _Remove(string username, bool ignore_default_user_setting)
        {
            if(!string.IsNullOrWhiteSpace(username))
            {
                UserInformation user = null;

                List<UserInformation> users = GetUsers();

                foreach(UserInformation u in users)
                {
                    if(u.Username.Trim().ToLower() == username.Trim().ToLower())
                    {
                        user = u;
                        break;
                    }
                }

                if(user != null)
                {
                    // The default user is kept unless the flag is set. The list is saved either
                    // way, unchanged in that case.
                    if(!user.DefaultUser || ignore_default_user_setting)
                    {
                        users.Remove(user);
                    }

                    _SaveUsers(users);
                }
            }
        }

        /// <summary>
        /// Gets the default user.
        /// </summary>
        /// <returns></returns>
        public UserInformation GetDefaultUser()
        {
            UserInformation user = null;

            List<UserInformation> users = GetUsers();

            foreach(UserInformation u in users)
            {
                if(u.DefaultUser)
                {
                    user = u;

                    // Only the returned object is stamped. The change is not saved here.
                    user.LastLoginTime = DateTime.Now;

                    break;
                }
            }

            return user;
        }

        /// <summary>
        /// Gets the user.
        /// </summary>
        /// <param name="username">The username.</param>
        /// <param name="password">The password.</param>
        /// <returns></returns>
        public bool GetUser(string username, string password, out UserInformation user)
        {
            user = null;

            if(!string.IsNullOrWhiteSpace(username) && !string.IsNullOrWhiteSpace(password))
            {
                List<UserInformation> users = GetUsers();

                foreach(UserInformation u in users)
                {
                    if(u.Username.ToLower() == username.ToLower().Trim() && u.Password == password.Trim())
                    {
                        user = u;
                        user.LastLoginTime = DateTime.Now;
                        break;
                    }
                }
            }

            return user != null;
        }

        /// <summary>
        /// Determines whether the specified username and password is a user.
        /// </summary>
        /// <param name="username">The username.</param>
        /// <param name="password">The password.</param>
        /// <returns>
        ///   <c>true</c> if the specified username is user; otherwise, <c>false</c>.
        /// </returns>
        public bool IsUser(string username, string password)
        {
            UserInformation user = null;

            bool user_found = GetUser(username, password, out user);

            return user_found;
        }

        /// <summary>
        /// Determines whether [is any admin user left] [the specified ignore username].
        /// </summary>
        /// <param name="ignore_this_username">The ignore this username.</param>
        /// <returns></returns>
        public bool IsAnyAdminUserLeft(string ignore_this_username)
        {
            bool is_any_admin_left = false;

            // An empty name returns false even when administrators exist.
            if(!string.IsNullOrWhiteSpace(ignore_this_username))
            {
                List<UserInformation> users = GetUsers();

                foreach(UserInformation user in users)
                {
                    if(user.AuthorityLevel == UserLevel.Administrator &&
                       user.Username != ignore_this_username.ToLower().Trim())
                    {
                        is_any_admin_left = true;

                        break;
                    }
                }
            }

            return is_any_admin_left;
        }

        /// <summary>
        /// Updates the specified user.
        /// </summary>
        /// <param name="find_username">The username of the user to update.</param>
        /// <param name="user">The user.</param>
        public bool Update(string find_username, UserInformation user)
        {
            bool updated = false;

            if(!string.IsNullOrWhiteSpace(find_username) &&
               !string.IsNullOrWhiteSpace(user.Username) &&
               !string.IsNullOrWhiteSpace(user.Password))
            {
                user.Username = user.Username.ToLower().Trim();

                List<UserInformation> users = GetUsers();

                UserInformation found_user = null;

                foreach(UserInformation u in users)
                {
                    if(u.Username == find_username.ToLower().Trim())
                    {
                        found_user = u;
                        break;
                    }
                }

                if(found_user != null)
                {
                    // Becoming default clears the flag on all other users first.
                    if(user.DefaultUser && !found_user.DefaultUser)
                    {
                        _ClearDefaultUser();
                    }

                    // Losing default clears every flag, so no user stays marked default.
                    if(found_user.DefaultUser && !user.DefaultUser)
                    {
                        _ClearDefaultUser();
                    }

                    // The flag allows the default user to be replaced. The list is read again
                    // because _Remove has saved its own copy.
                    this._Remove(found_user.Username, ignore_default_user_setting: true);

                    // get the current list of users after removing the user
                    users = GetUsers();

                    users.Add(user);

                    _SaveUsers(users);

                    updated = true;
                }
            }

            return updated;
        }

        /// <summary>
        /// Determines whether the specified username exists.
        /// </summary>
        /// <param name="username">The username.</param>
        /// <returns>
        ///   <c>true</c> if the specified username exists; otherwise, <c>false</c>.
        /// </returns>
        public bool Exists(string username)
        {
            bool exists = false;

            if(!string.IsNullOrWhiteSpace(username))
            {
                List<UserInformation> users = GetUsers();

                foreach(UserInformation user in users)
                {
                    if(user.Username.Trim().ToLower() == username.Trim().ToLower())
                    {
                        exists = true;

                        break;
                    }
                }
            }

            return exists;
        }

        /// <summary>
        /// Save list of user as application storage.
        /// </summary>
        /// <param name="users">The users.</param>
        private void _SaveUsers(List<UserInformation> users)
        {
            _storage.Set(UserConfiguationKeys.Users, users);
        }

        #endregion User Managment Methods
    }
}
