using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ValriRen.Utilities
{
    /// <summary>
    /// Keyed objects kept in one binary-serialized Dictionary&lt;string, object&gt; file. The file is
    /// &lt;folder&gt;[\ApplicationName]\Filename; the folder is the one given to SetFolderName, or
    /// the (all users) application data folder. The file is read on first use after the folder or
    /// file name is set; with AutoSave every change is written at once.
    /// </summary>
    public class ConfigurationStorage
    {
        public delegate void ErrorMessageLoggingDelegate(string category, string message);

        public ErrorMessageLoggingDelegate ErrorMessageLoggingCallBack { get; set; }
        public bool AllUsers { get; set; }
        public string ApplicationName { get; set; } = string.Empty;
        public bool AutoSave { get; set; }
        public bool BackupOnSave { get; set; }
        public bool UseApplicationNameAsSubFolder { get; set; } = true;

        string _filename = "settings.cfg";
        string _folder = string.Empty;
        Dictionary<string, object> _data = null;

        public string Filename
        {
            get { return _filename; }
            set { _filename = value; _data = null; }
        }

        public void SetFolderName(string folder)
        {
            _folder = folder;
            _data = null;
        }

        public string GetFolderName()
        {
            string folder = string.IsNullOrEmpty(_folder) ? Environment.GetFolderPath(AllUsers ? Environment.SpecialFolder.CommonApplicationData : Environment.SpecialFolder.ApplicationData) : _folder;
            return UseApplicationNameAsSubFolder && !string.IsNullOrEmpty(ApplicationName) ? Path.Combine(folder, ApplicationName) : folder;
        }

        string _FilePath()
        {
            return Path.Combine(GetFolderName(), Filename);
        }

        /// <summary>
        /// Reads the file, or its ".bak" copy when the file is missing or unreadable. Neither gives
        /// an empty store.
        /// </summary>
        public bool Load()
        {
            XML.Binary.Serialize ser = new XML.Binary.Serialize();
            string path = _FilePath();
            Dictionary<string, object> data = null;
            if (System.IO.File.Exists(path))
            {
                data = ser.FromDisk(path) as Dictionary<string, object>;
                if (data == null)
                {
                    _LogError("Load", "Unreadable configuration file : " + path);
                }
            }
            if (data == null && System.IO.File.Exists(path + ".bak"))
            {
                data = ser.FromDisk(path + ".bak") as Dictionary<string, object>;
            }
            _data = data ?? new Dictionary<string, object>();
            return data != null;
        }

        /// <summary>
        /// Writes the store; with BackupOnSave the previous file is kept as ".bak" first.
        /// </summary>
        public bool Save()
        {
            bool ok = false;
            string path = _FilePath();
            try
            {
                Directory.CreateDirectory(GetFolderName());
                if (BackupOnSave && System.IO.File.Exists(path))
                {
                    System.IO.File.Copy(path, path + ".bak", true);
                }
                ok = new XML.Binary.Serialize().ToDisk(path, _Data(), true);
                if (!ok)
                {
                    _LogError("Save", "Failed to write configuration file : " + path);
                }
            }
            catch (Exception ex)
            {
                _LogError("Save", ex.Message + ", " + path);
            }
            return ok;
        }

        Dictionary<string, object> _Data()
        {
            if (_data == null)
            {
                Load();
            }
            return _data;
        }

        public bool Exists(string key)
        {
            return _Data().ContainsKey(key);
        }

        /// <summary>
        /// The stored value when it is a T, else default_value.
        /// </summary>
        public T GetPrivate<T>(string key, T default_value)
        {
            object value;
            return _Data().TryGetValue(key, out value) && value is T ? (T)value : default_value;
        }

        public void SetPrivate(string key, object value)
        {
            SetPrivateEx(key, value);
        }

        /// <summary>
        /// False when AutoSave is on and the write fails.
        /// </summary>
        public bool SetPrivateEx(string key, object value)
        {
            _Data()[key] = value;
            return !AutoSave || Save();
        }

        public T Get<T>(string key, T default_value)
        {
            return GetPrivate<T>(key, default_value);
        }

        public void Set(string key, object value)
        {
            SetPrivateEx(key, value);
        }

        public void Delete(string key)
        {
            if (_Data().Remove(key) && AutoSave)
            {
                Save();
            }
        }

        public string[] GetKeys()
        {
            return _Data().Keys.ToArray();
        }

        /// <summary>
        /// Removes the file and its backup, and empties the store.
        /// </summary>
        public void DeleteFile()
        {
            string path = _FilePath();
            System.IO.File.Delete(path);
            System.IO.File.Delete(path + ".bak");
            _data = new Dictionary<string, object>();
        }

        void _LogError(string category, string message)
        {
            if (ErrorMessageLoggingCallBack != null)
            {
                ErrorMessageLoggingCallBack(category, message);
            }
        }
    }
}
