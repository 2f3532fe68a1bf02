/*
 * Keeps a process-wide, de-duplicated list of video buffering folder paths that survives restarts,
 * plus a short list of the most recent file names found. The static constructor loads the list
 * from a primary index file with a backup. It also starts a timer that, every two seconds, saves a
 * copy of the list if AddPath has changed it since the last save. Commit runs the same save step
 * at once. All list access goes through one lock, and callers receive copies rather than the live
 * lists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using ValriRen.NVR.Database.LowLevel;

namespace ValriRen.NVR.Database
{
    public static class VideoBufferPathsCache
    {
        #region Ctor / Dtor

        /// <summary>
        /// Runs once before first use, and _index_folder must be set before _GetIndexFilenames is
        /// called. If neither file loads, the cache starts empty.
        /// </summary>
        static VideoBufferPathsCache()
        {
            _paths = new List<string>();
            _sync = new object();
            _isdirty = false;
            _is_busy = 0;
            _index_folder = string.Empty;
            _last_filefind = new List<string>();

            _index_folder = new Constants().DATABASE.FILENAMES.VIDEO_DATABASE_FOLDER;

            //Load data..
            string idx, bak;
            idx = _GetIndexFilenames().Item1;
            bak = _GetIndexFilenames().Item2;
            if (!FileSystemIO.RedundantSerialize.LoadData(idx, bak, out _paths))
            {
                //if loading fails, then make new empty store..
                _paths = new List<string>();
            }

            // The timer is kept in a static field so it stays referenced. It first fires after two
            // seconds and then every two seconds.
            _t = new Timer(_t_cb, null, 2000, 2000); //every 2 secs..
        }

        #endregion

        #region Timer Worker Thread Methods

        /// <summary>
        /// Returns without saving if a save is already running, and saves nothing when no change is
        /// pending.
        /// </summary>
        public static void Commit()
        {
            _t_cb(null);
        }

        private static void _t_cb(object state)
        {
            //guard against multiple calls into this function. at the end of the function.
            if (Interlocked.CompareExchange(ref _is_busy, 1, 0) == 0)
            {
                // The list is copied and the dirty flag cleared under the lock, while the slower
                // file write happens outside it, so AddPath is not held up by disk I/O. A path
                // added during the save marks the cache dirty again for the next tick.
                List<string> snapshot = null;
                lock (_sync)
                {
                    if (_isdirty)
                    {
                        snapshot = new List<string>(_paths);
                        _isdirty = false;
                    } //endif
                }
                if (snapshot != null)
                {
                    _Save(snapshot);
                }

                // Clearing the flag lets the next tick or Commit run.
                _is_busy = 0;
            } //endif
        }

        #endregion

        #region Thread-Sync

        public static List<string> GetPaths()
        {
            List<string> paths = new List<string>();
            lock (_sync)
            {
                paths = new List<string>(_paths);
            }
            return (paths);
        }

        /// <summary>
        /// Paths are compared with default string equality, so paths that differ only in case are
        /// stored separately. Only an actual addition marks the cache for saving.
        /// </summary>
        public static void AddPath(string path)
        {
            lock (_sync)
            {
                if (!_paths.Contains(path))
                {
                    _paths.Add(path);
                    _isdirty = true;
                }
            }
        }

        #endregion

        #region Last file found

        public static List<string> GetLastFind()
        {
            List<string> l = new List<string>();
            lock (_sync)
            {
                l = new List<string>(_last_filefind);
            }
            return (l);
        }

        /// <summary>
        /// Keeps at most the five most recent names and drops the oldest first.
        /// </summary>
        public static void SetLastFind(string filename)
        {
            lock (_sync)
            {
                _last_filefind.Add(filename);
                if (_last_filefind.Count > 5)
                {
                    _last_filefind.RemoveAt(0);
                }
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Both files sit in the configured video database folder, named
        /// VideoBufferingLocations.idx and VideoBufferingLocations.Backup.
        /// </summary>
        private static Tuple<string, string> _GetIndexFilenames()
        {
            string idx_filename = "VideoBufferingLocations.idx";
            string idx, bak;
            idx = Path.Combine(_index_folder, idx_filename);
            bak = Path.Combine(_index_folder, Path.GetFileNameWithoutExtension(idx_filename) + ".Backup"); //use the Backup extension
            return (new Tuple<string, string>(idx, bak));
        }

        private static void _Save(List<string> paths)
        {
            string idx, bak;
            idx = _GetIndexFilenames().Item1;
            bak = _GetIndexFilenames().Item2;
            FileSystemIO.RedundantSerialize.SaveData(idx, bak, paths);
        }

        #endregion

        #region Data

        private static List<string> _paths;

        private static object _sync;
        private static bool _isdirty;
        private static Timer _t;
        private static int _is_busy;
        private static string _index_folder;

        private static List<string> _last_filefind;

        #endregion
    }
}
