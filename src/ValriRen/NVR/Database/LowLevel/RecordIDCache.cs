/*
 * Hands out unused record IDs per datapath, with paths compared case-insensitively, keeping in
 * memory the IDs already taken and a batch of free ones. The first use of a path reads its
 * existing IDs from the data files through V2DataFileFormat. Every method then works from that
 * cache under one lock on the dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ValriRen.NVR.Database.LowLevel
{
    public static class RecordIDCache
    {
        static System.StringComparer comparer = System.StringComparer.OrdinalIgnoreCase;
        static Dictionary<string, RecordID> _recordid = new Dictionary<string, RecordID>(comparer);

        public static void AddNewFormatAndLegacyRecordID(string datapath, List<int> legacyid)
        {
            lock (_recordid)
            {
                if (!_recordid.ContainsKey(datapath))
                {
                    _ReadExisting(datapath);
                }

                // Extra IDs only go into Existing, so they are excluded when the next batch of
                // free IDs is built.
                _recordid[datapath].Existing.AddRange(legacyid);
            }
        }

        public static bool GetNextRecordID(string datapath, out int id)
        {
            id = 0;
            lock (_recordid)
            {
                if (!_recordid.ContainsKey(datapath))
                {
                    _ReadExisting(datapath);
                }

                id = _GetNextDataFileID(_recordid[datapath]);
            }
            bool result = id != 0;
            return result;
        }

        static void _ReadExisting(string datapath)
        {
            V2DataFileFormat datafileformat = new V2DataFileFormat();
            _recordid[datapath] = new RecordID();
            _recordid[datapath].Existing.AddRange(datafileformat.FindDataFileID(datapath));
        }

        static int _GetNextDataFileID(RecordID recordid)
        {
            int result = -1;
            if (recordid.Available.Count == 0)
            {
                // Builds the lowest free IDs in 1..49999999, at most 100000 at a time; with
                // Existing {1, 2, 5}, the batch starts 3, 4, 6, 7.
                recordid.Available.AddRange(Enumerable.Range(1, 49999999).Except(recordid.Existing).Take(100000).ToList());
            }

            if (recordid.Available.Count > 0)
            {
                result = recordid.Available[0];
                // Moving the ID into Existing keeps it out of later batches and makes Exists
                // report it.
                recordid.Existing.Add(result);
                recordid.Available.Remove(result);
            }

            return result;
        }

        public static bool Exists(string datapath, int id)
        {
            bool result = false;

            lock (_recordid)
            {
                if (!_recordid.ContainsKey(datapath))
                {
                    _ReadExisting(datapath);

                }

                result = _recordid[datapath].Existing.Contains(id);
            }
            return result;
        }

        class RecordID
        {
            public List<int> Existing { get; set; }
            public List<int> Available { get; set; }

            public RecordID()
            {
                // Both lists are preallocated with a capacity of 15,000,000.
                var initialsize = 15000000;
                Existing = new List<int>(initialsize);
                Available = new List<int>(initialsize);
            }
        }
    }


}
