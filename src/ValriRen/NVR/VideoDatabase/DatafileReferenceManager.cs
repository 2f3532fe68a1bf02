/*
 * Keeps a folder's data file references by id behind one lock object. Add and SetReference write
 * entries, and the other members read single entries, sorted ids or a count. GetIndex and
 * GetFilename read through GetReference(long), so they take the same lock.
 */
using System.Collections.Generic;
using System.Linq;
using ValriRen.NVR.VideoCapture.VideoIndexing;

namespace ValriRen.NVR.VideoDatabase
{
    /// <summary>
    /// The data file references of a folder keyed by reference id; every access goes through the lock.
    /// </summary>
    public class DatafileReferenceManager
    {
        /// <summary>
        /// Keyed by reference id; Add overwrites an entry whose id is already present.
        /// </summary>
        private Dictionary<long, DataFileReference> _references = new Dictionary<long, DataFileReference>();
        private object _sync = new object();

        public void Add(long id, DataFileReference reference)
        {
            lock (_sync)
            {
                _references[id] = reference;
            }
        }

        /// <summary>
        /// Hands back the stored dictionary instance itself, so changes a caller makes to it show
        /// up in this manager.
        /// </summary>
        public Dictionary<long, DataFileReference> GetReference()
        {
            lock (_sync)
            {
                return _references;
            }
        }

        public DataFileReference GetReference(long id)
        {
            lock (_sync)
            {
                DataFileReference reference;
                // When the id is missing, TryGetValue leaves reference null, so null is returned.
                _references.TryGetValue(id, out reference);
                return reference;
            }
        }

        public void SetReference(Dictionary<long, DataFileReference> references)
        {
            lock (_sync)
            {
                // A null argument is replaced by an empty dictionary, so the other members never
                // see a null _references.
                _references = references ?? new Dictionary<long, DataFileReference>();
            }
        }

        public List<long> GetIDs()
        {
            lock (_sync)
            {
                // Ids are sorted ascending and copied into a new list, e.g. keys 7, 2, 5 give [2,
                // 5, 7].
                return _references.Keys.OrderBy(id => id).ToList();
            }
        }

        public VideoFileFrameIndexTable GetIndex(long id)
        {
            DataFileReference reference = GetReference(id);
            // A missing id gives null here and an empty string from GetFilename.
            return reference == null ? null : reference.Index;
        }

        public string GetFilename(long id)
        {
            DataFileReference reference = GetReference(id);
            return reference == null ? string.Empty : reference.Filename;
        }

        public bool Exists(long id)
        {
            lock (_sync)
            {
                return _references.ContainsKey(id);
            }
        }

        public int Count()
        {
            lock (_sync)
            {
                return _references.Count;
            }
        }
    }
}
