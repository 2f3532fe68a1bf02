/*
 * Keeps application settings in one shared configuration file and gives typed, section-based
 * access to it, plus timestamped backup copies of that file. SystemStorage is the static core: the
 * first public call (other than MakeCopy) loads the file, every write only marks the settings
 * dirty, and a one-second timer, or an explicit Commit, saves them under a shared lock.
 * ApplicationConfigurationStorage<T> turns a section value of type T into a name through ToString
 * and either stores whole values under it or keeps a BasicPropertyBag of keyed values there. The
 * two property-grid classes carry display attributes for editing configuration objects.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Windows;
using System.ComponentModel;
using Xceed.Wpf.Toolkit.PropertyGrid;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
using ValriRen.NVR.Utilities;

namespace ValriRen.NVR
{
    [System.Serializable]
    [DataContract]
    public class ApplicationConfigurationObject
    {
        [Description("[Advanced]In menus pressing ctrl-A will display hidden advanced options. Select this to always show those options.")]
        [DisplayName("Always Show Advanced Options")]
        [Category("Special")]
        [DataMember]
        public bool AlwaysShowAdvancedOptions { get; set; }

        [Browsable(false)]
        public bool IsConfigurationOnRemoteClient { get; set; }
        
        [Browsable(false)]
        public ValriRen.NVR.Utilities.BasicPropertyBag TypeEditorPropertyBag { get; set; }

        /// <summary>
        /// Looks up the named property on the runtime type and overwrites the non-public field
        /// named Browsable, matched case-insensitively, on the BrowsableAttribute that its
        /// descriptor reports. A name that matches no property leaves everything unchanged.
        /// </summary>
        public void SetBrowsableProperty(string strPropertyName, bool bIsBrowsable)
        {
            PropertyDescriptor descriptor = TypeDescriptor.GetProperties(GetType())[strPropertyName];
            if (descriptor != null)
            {
                var attrib = (BrowsableAttribute)descriptor.Attributes[typeof(BrowsableAttribute)];
                var isBrowsableField = attrib.GetType().GetField("Browsable", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.IgnoreCase);
                isBrowsableField.SetValue(attrib, bIsBrowsable);
            }
        }
    }

    [Serializable]
    public class WizardResolutionSliderParams : ApplicationConfigurationObject
    {
        /// <summary>
        /// Fills Resolutions with one placeholder string per tick, so with the default of 10 the
        /// list holds 10 entries. Changing MaximumValues later does not resize the list.
        /// </summary>
        public WizardResolutionSliderParams()
        {
            this.MaximumValues = 10;
            this.Resolutions = new List<string>();
            for (int i = 0; i < this.MaximumValues; i++)
            {
                this.Resolutions.Add("Hello");
            }
        }

        [Category("1.General")]
        [Description("The number of tick positions on the slider.")]
        [DisplayName("Maximum Selections")]
        public int MaximumValues { get; set; }

        [Description("Recording Resolution")]
        [Category("2.Options")]
        [DisplayName("Record Resolution")]
        [ItemsSource(typeof(ResolutionItemsSource))]
        public List<string> Resolutions { get; set; }
    }

    public static class SystemStorage
    {
        /// <summary>
        /// All members share this one storage instance, and every read, write, save and copy of it
        /// goes through _sync.
        /// </summary>
        static ValriRen.Utilities.ConfigurationStorage _storage = new ValriRen.Utilities.ConfigurationStorage();
        static bool _initialized = false;
        static object _sync = new object();
        static System.Threading.Timer _t = null;
        /// <summary>
        /// Set by SetPrivate and cleared only after a successful save in _t_cb, so settings written
        /// between saves are stored together on the next tick.
        /// </summary>
        static bool _isdirty = false;

        /// <summary>
        /// Double-checked initialization: the unlocked test skips the lock on every later call, and
        /// the test inside the lock stops two racing first callers from loading twice.
        /// </summary>
        public static void Initialize()
        {
            if (!_initialized)
            {
                lock (_sync)
                {
                    if (_initialized) return;
                    var constants = new Constants();
                    // AutoSave is turned off because saving is driven by the timer and Commit
                    // below.
                    _storage.AutoSave = false;
                    _storage.AllUsers = true;
                    _storage.Filename = "application.cfg";
                    _storage.ApplicationName = "ApplicationConfiguration";
                    _storage.BackupOnSave = true; //Also have backups on save
                    _storage.SetFolderName(constants.APPLICATION.FOLDERS.SYSTEM_CONFIG_FOLDER);
                    _storage.Load();
                    // Created without a due time so it does not fire until Change sets both the
                    // first delay and the period to 1000 ms.
                    _t = new System.Threading.Timer(_t_cb);
                    _t.Change(1000, 1000);
                    _initialized = true;
                }
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread each second. If a setting was written, it saves the file
        /// under the lock; otherwise it does nothing, so idle ticks cost no file I/O.
        /// </summary>
        static void _t_cb(object state)
        {
            if (_isdirty)
            {
                lock (_sync)
                {
                    _storage.Save();
                    _isdirty = false;
                }
            }
        }

        /// <summary>
        /// Runs the timer callback on the caller's thread, so pending changes are saved before it
        /// returns; with nothing pending it does nothing.
        /// </summary>
        public static void Commit() //save now!
        {
            _t_cb(null);
        }

        public static void SetPrivate(string setting_name, object setting_value)
        {
            Initialize();
            lock (_sync)
            {
                _storage.SetPrivate(setting_name, setting_value);
                _isdirty = true;
            }
        }

        public static U GetPrivate<U>(string section, U default_value)
        {
            Initialize();
            U val = default_value;
            lock (_sync)
            {
                val = _storage.GetPrivate<U>(section, default_value);
            }
            return val;
        }

        public static bool Exists(string setting_name)
        {
            Initialize();
            bool val = false;
            lock (_sync)
            {
                val = _storage.Exists(setting_name);
            }
            return val;
        }

        public static string GetFolderName()
        {
            Initialize();
            string folder = _storage.GetFolderName();
            return folder;
        }

        /// <summary>
        /// With no path, copies into a Backups folder under the configuration folder and creates
        /// that folder first. If the target is a folder, the copy is named from the current date
        /// and time followed by the configuration filename, so successive backups do not collide at
        /// one-second resolution. Any other path is used as the target file and overwritten.
        /// Returns false if the folder could not be created or the copy failed.
        /// </summary>
        public static bool CopyTo(string path = "") //Current to a selected copy
        {
            Initialize();
            var constants = new Constants();
            var bResult = true;
            var iofs = new ValriRen.NVR.Database.LowLevel.FileSystemIO();

            if (string.IsNullOrWhiteSpace(path))
            {
                path = System.IO.Path.Combine(GetFolderName(), "Backups");
                bResult = iofs.CreateFolder(path); 
            }
            if (ValriRen.Utilities.Folder.IsFolder(path))
            {
                var filename = System.IO.Path.Combine(path, DateTime.Now.ToString(constants.APPLICATION.DATETIMEDISPLAY.DATE_SHORT_FILESAFE_FORMATSTRING + " - " + constants.APPLICATION.DATETIMEDISPLAY.TIME_WITH_SECONDS_FILESAFE_FORMATSTRING) + " - " + _storage.Filename);
                path = filename;
            }
           
            lock (_sync)
            {
                if (bResult)
                {
                    bResult = iofs.CopyFile(System.IO.Path.Combine(GetFolderName(), _storage.Filename), path, true); //No Wait
                }
            }

            return bResult;
        }

        /// <summary>
        /// Copies the current file to the given full path with overwrite. Unlike the other public
        /// members it does not call Initialize, and any exception is caught and reported only as
        /// false.
        /// </summary>
        public static bool MakeCopy(string targetpathname)
        {
            var bResult = false;
            lock (_sync)
            {
                try
                {
                    System.IO.File.Copy(System.IO.Path.Combine(_storage.GetFolderName(), _storage.Filename), targetpathname, true);
                    bResult = true;
                }
                catch (Exception)
                {
                }
            }
            return bResult;
        }

        /// <summary>
        /// Lists the files in the backup folder whose extension matches the configuration file's
        /// extension. A missing folder or a failed directory read yields an empty list, never null.
        /// </summary>
        public static List<string> GetCopies(string path = "")
        {
            Initialize();
            var list = new List<string>();

            if (string.IsNullOrWhiteSpace(path))
            {
                path = System.IO.Path.Combine(GetFolderName(), "Backups");
            }
            if (ValriRen.Utilities.Folder.IsFolder(path))
            {
                try
                {
                    var files = System.IO.Directory.GetFiles(path, "*" + System.IO.Path.GetExtension(_storage.Filename));
                    list = new List<string>(files);
                }
                catch (Exception)
                {
                }
            }
            return list;
        }

        /// <summary>
        /// Keeps the newest copies by last write time and deletes the rest. For example, with 12
        /// copies and keep 10, the times are sorted newest first and the entries at positions 10
        /// and 11, the two oldest, are deleted. With keep copies or fewer nothing is touched, and
        /// any exception stops the pass silently.
        /// </summary>
        public static void DeleteCopies(int keep = 10)
        {
            Initialize();
            var list = GetCopies();
            try
            {
                if (list.Count > keep)
                {
                    var shortlist = new Dictionary<DateTime, string>();
                    var orderlist = new List<DateTime>();
                    foreach (var file in list)
                    {
                        System.IO.FileInfo fi = new System.IO.FileInfo(file);
                        // Keyed by timestamp, so copies with identical write times share one entry
                        // that holds the last such file seen.
                        shortlist[fi.LastWriteTime] = file;
                        orderlist.Add(fi.LastWriteTime);
                    }
                    orderlist = _SortDescending(orderlist); //We want descending order
                    var iofs = new ValriRen.NVR.Database.LowLevel.FileSystemIO();
                    for (int i = 0; i < orderlist.Count; i++)
                    {
                        if (i >= keep)
                        {
                            iofs.DeleteFile(shortlist[orderlist[i]]);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

        }

        /// <summary>
        /// With no path, restores the copy with the newest last write time from the backup folder
        /// and does nothing if there are none. With a path, restores that file. After a successful
        /// copy the file is reloaded under the lock, so in-memory settings match the restored file.
        /// </summary>
        public static bool CopyToCurrent(string path = "") //A selected copy to current
        {
            Initialize();
            var bResult = false;
            var iofs = new ValriRen.NVR.Database.LowLevel.FileSystemIO();

            if(string.IsNullOrWhiteSpace(path))
            {
                List<string> list = GetCopies();
                if(list.Count > 0)
                {
                    Dictionary<DateTime, string> shortlist = new Dictionary<DateTime, string>();
                    List<DateTime> orderlist = new List<DateTime>();
                    foreach(var file in list)
                    {
                        System.IO.FileInfo fi = new System.IO.FileInfo(file);
                        shortlist[fi.LastWriteTime] = file;
                        orderlist.Add(fi.LastWriteTime);
                    }
                    orderlist = _SortDescending(orderlist); //We want descending order
                    string filename = shortlist[orderlist[0]];

                    lock (_sync) 
                    {

                        bResult = iofs.CopyFile( filename, System.IO.Path.Combine(GetFolderName(),_storage.Filename),true); //No Wait
                        // The reload replaces what is in memory without marking it dirty, so the
                        // next timer tick does not write the restored file back.
                        if (bResult) _storage.Load();
                    }
                }
            }
            else
            {
                lock (_sync)
                {
                    bResult = iofs.CopyFile(path, System.IO.Path.Combine(GetFolderName(), _storage.Filename), true); //No Wait
                    if (bResult) _storage.Load();
                }
            }
            return bResult;
        }

        /// <summary>
        /// Sorts the list in place, oldest first, and returns the same list.
        /// </summary>
        static List<DateTime> _SortAscending(List<DateTime> list)
        {
            list.Sort(delegate(DateTime a, DateTime b)
            {
                return (a.CompareTo(b));
            });
            return list;
        }

        /// <summary>
        /// Sorts the list in place, newest first, and returns the same list. The two callers above
        /// depend on position 0 being the newest copy.
        /// </summary>
        static List<DateTime> _SortDescending(List<DateTime> list)
        {
            list.Sort(delegate(DateTime a, DateTime b)
            {
                return (b.CompareTo(a));
            });
            return list;
        }

    }


    /// <summary>
    /// T is only used through ToString, so two section values that print the same name refer to the
    /// same stored section.
    /// </summary>
    public class ApplicationConfigurationStorage<T>
    {
        public ApplicationConfigurationStorage()
        {
        }

        public void Commit() //save now!
        {
            SystemStorage.Commit();
        }

        public string GetFolderName()
        {
            string folder = SystemStorage.GetFolderName();
            return folder;
        }

        /// <summary>
        /// Reads the section's property bag, or an empty one if the section is absent, sets the
        /// key, and stores the whole bag back as the section value. This replaces anything else
        /// stored directly under that section name.
        /// </summary>
        public void Set(T section, string key, Object data)
        {
            var section_name = section.ToString();
            var publicpropertybag = new BasicPropertyBag();

            publicpropertybag = SystemStorage.GetPrivate<BasicPropertyBag>(section_name, new BasicPropertyBag());
            publicpropertybag.Set(key, data);

            SystemStorage.SetPrivate(section_name, publicpropertybag);
        }

        /// <summary>
        /// Stores the value as the whole section, replacing any keyed bag kept there by the other
        /// Set overloads.
        /// </summary>
        public void Set(T section, Object data)
        {
            var section_name = section.ToString();
            SystemStorage.SetPrivate(section_name, data);
        }

        /// <summary>
        /// The integer key is turned into text, so key 5 and key "5" address the same entry.
        /// </summary>
        public void Set(T section, int key, Object data)
        {
            this.Set(section, key.ToString(), data);
        }

        /// <summary>
        /// A missing section gives an empty bag, so the default value comes back from the bag's own
        /// lookup rather than an error.
        /// </summary>
        public U Get<U>(T section, string key, U default_value)
        {
            U val = default_value;
            var publicpropertybag = new BasicPropertyBag();
            publicpropertybag = SystemStorage.GetPrivate<BasicPropertyBag>(section.ToString(), new BasicPropertyBag());
            val = publicpropertybag.Get<U>(key, default_value);
            return val;
        }

        public U Get<U>(T section, int key, U default_value)
        {
            var val = Get<U>(section, key.ToString(), default_value);
            return val;
        }

        public U Get<U>(T section, U default_value)
        {
            U val = default_value;
            var section_name = section.ToString();
            val = SystemStorage.GetPrivate<U>(section_name, default_value);
            return val;
        }

        public bool Exists(T section)
        {
            var section_name = section.ToString();
            bool val = false;
            val = SystemStorage.Exists(section_name); 
            return val;
        }

        /// <summary>
        /// A missing section gives an empty bag, so the result is false and nothing is created or
        /// stored.
        /// </summary>
        public bool Exists(T section, string key)
        {
            var section_name = section.ToString();
            bool val = false;
            var publicpropertybag = SystemStorage.GetPrivate<BasicPropertyBag>(section.ToString(), new BasicPropertyBag());
            val = publicpropertybag.Exists(key); 
            return val;
        }

        public bool Exists(T section, int key)
        {
            var val = Exists(section, key.ToString());
            return val;
        }

        public bool MakeCopy(string target)
        {
            var val = SystemStorage.MakeCopy(target);
            return val;
        }

        public bool CopyTo(string path = "") //Current to a selected copy
        {
            var val = SystemStorage.CopyTo(path);
            return val;
        }

        public List<string> GetCopies(string path = "")
        {
            var val = SystemStorage.GetCopies(path);
            return val;
        }

        public void DeleteCopies(int keep = 10)
        {
            SystemStorage.DeleteCopies(keep);
        }

        /// <summary>
        /// A successful restore reloads the shared storage, so every instance of this class sees
        /// the restored values at once.
        /// </summary>
        public bool CopyToCurrent(string path = "") //A selected copy to current
        {
            var val = SystemStorage.CopyToCurrent(path);
            return val;
        }

    }



}
