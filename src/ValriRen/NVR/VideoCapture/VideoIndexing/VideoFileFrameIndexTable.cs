/*
 * Keeps one timestamp per video frame together with header values: frame count, duration, frame
 * rate, camera id, version, bookmarks and string extended data. Lookups and range queries scan
 * TimeIndex in a straight line. Trimming methods cut frames from either end. To write,
 * ToStringArray puts the header in fixed slots followed by one 17-digit timestamp per frame, and
 * ToByteArray passes that array to the shared Serialize helper. Save writes the bytes to
 * VideoFile.idx in a folder; Load and FromByteArray reverse the chain into FromStringArray.
 * Validate guards both directions, so an inconsistent table is never written and is reported as
 * failed when read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Collections;


namespace ValriRen.NVR.VideoCapture.VideoIndexing
{
    [Serializable]
    public class VideoFileFrameIndexTable
    {
        /// <summary>
        /// FromStringArray reads the extended data slot only when the stored version is above 1.
        /// </summary>
        private const int INDEX_VERSION = 2;  // increment for major changes otherwise don't change //
        /// <summary>
        /// This gives exactly 17 characters, which is the length _TryParseDataTime demands when
        /// reading.
        /// </summary>
        private const string DATETIME_FORMAT = "yyyyMMddHHmmssfff";
        private const string INDEX_FILENAME = "VideoFile.idx";

        // Properties //
        public int TotalFrames { get; set; }

        public decimal DurationInSeconds { get; set; }

        public int FPS { get; set; }   // frames per second //

        public int CameraID { get; set; }

        public int IndexVersion { get; set; }

        public List<DateTime> TimeIndex { get; set; }

        public Dictionary<string, string> ExtendedData { get; set; }  // string->string format //
        // Properties //

        private string _record_delimiter = Encoding.ASCII.GetString(new byte[] { 3 });  // end of text //
        /// <summary>
        /// Header slots 0–6 are filled and slots 7–9 are left unset. Frame timestamps start at
        /// array index 10.
        /// </summary>
        private int _reserved_header_info_count = 10;

        private char[] _extendeddata_delimiter_key = new char[] { (char)2 };  // start of text //
        private char[] _extendeddata_delimiter_entry = new char[] { (char)3 };  // end of text //

        private string[] _bookmarks = new string[] { };


        public VideoFileFrameIndexTable()
        {
            TimeIndex = new List<DateTime>();
            IndexVersion = INDEX_VERSION;
            ExtendedData = new Dictionary<string, string>();
        }


        /// <summary>
        /// Returns the first index in list order whose time is at or after the given time. For
        /// example, with frames at .000, .040 and .080 s, a query at .050 gives 2. When nothing
        /// matches it returns false and position 0, so the bool must be checked.
        /// </summary>
        public bool GetEqualOrGreaterThanPosition(DateTime time, out int position)
        {
            bool result = false;
            position = 0;

            for (int i = 0; i < TimeIndex.Count; i++)
            {
                if (TimeIndex[i] >= time)
                {
                    position = i;
                    result = true;
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Scans from the end for the last time at or before the query; in the same example, .050
        /// gives 1.
        /// </summary>
        public bool GetEqualOrLessThanPosition(DateTime time, out int position)
        {
            bool result = false;
            position = 0;

            for (int i = TimeIndex.Count - 1; i >= 0; i--)
            {
                if (TimeIndex[i] <= time)
                {
                    position = i;
                    result = true;
                    break;
                }
            }

            return result;
        }

        public void RemoveBeginningToIndex(int index_start)
        {
            if (TimeIndex.Count > index_start)
            {
                // This removes entries 0 to index_start-1, so the entry at index_start becomes the
                // first. For example, 100 entries trimmed at 30 leave 70. TotalFrames is not
                // changed, so Validate fails until the caller updates TotalFrames and
                // DurationInSeconds.
                TimeIndex.RemoveRange(0, index_start);  // removes 0 to index //
            }
        }

        public void RemoveAfterIndexToEnd(int index_end)
        {
            if (TimeIndex.Count > index_end)
            {
                // Entries 0 to index_end are kept. For example, 100 entries with index_end 30
                // leave 31. As with the other trim, TotalFrames must be updated afterwards.
                TimeIndex.RemoveRange(index_end + 1, TimeIndex.Count - index_end - 1); // removes index+1 to count-end-1 //
            }
        }

        // Get times based on starts and ends//
        public List<KeyValuePair<int, DateTime>> GetTimes(DateTime start, DateTime end)
        {
            // Both ends are inclusive. Each result pairs a frame's position in TimeIndex with its
            // time.
            List<KeyValuePair<int, DateTime>> results = new List<KeyValuePair<int, DateTime>>();

            for (int i = 0; i < TimeIndex.Count; i++)
            {
                if ((TimeIndex[i] >= start) && (TimeIndex[i] <= end))
                {
                    KeyValuePair<int, DateTime> kvp = new KeyValuePair<int, DateTime>(i, TimeIndex[i]);
                    results.Add(kvp);
                }
            }

            return results;
        }

        public void AddBookmarks(IList bookmark_list)
        {
            // Replaces any earlier bookmarks. Each element's ToString is stored, so a null element
            // throws.
            _bookmarks = new string[bookmark_list.Count];

            for (int i = 0; i < bookmark_list.Count; i++)
            {
                _bookmarks[i] = bookmark_list[i].ToString();
            }
        }

        public string[] GetBookmarks()
        {
            // Returns the internal array itself.
            string[] bookmarks = _bookmarks;

            return bookmarks;
        }

        // Double check for consistency - insure the index is correctly made //
        public bool Validate()
        {
            bool result = false;

            // Duration must equal frames divided by fps exactly in decimal. For example, 300
            // frames at 30 fps needs exactly 10. 100 frames at 30 fps gives 3.333… to 28 digits,
            // so a rounded duration fails.
            if ((TotalFrames > 0) && (DurationInSeconds > 0) 
                && (FPS > 0) && (TimeIndex.Count > 0))
            {
                if (TotalFrames == TimeIndex.Count)
                {
                    if (DurationInSeconds == (decimal)TotalFrames / (decimal)FPS)
                    {
                        result = true;
                    }
                }
            }

            return result;
        }

        // writes to byte array an index //
        public bool ToByteArray(out byte[] data)
        {
            bool result = false;

            string[] sindex = new string[] { };
            data = new byte[] { };

            // If validation fails, the method returns false and data stays empty.
            result = ToStringArray(out sindex);

            if (result)
            {
                ValriRen.Utilities.XML.Binary.Serialize bserial = new ValriRen.Utilities.XML.Binary.Serialize();

                data = bserial.ToArray(sindex);
            }

            return result;
        }

        // extract index struct from source byte array //
        public bool FromByteArray(byte[] data)
        {
            bool result = false;

            if (data.Length > 0)
            {
                ValriRen.Utilities.XML.Binary.Serialize bserial = new ValriRen.Utilities.XML.Binary.Serialize();

                // A deserialized object that is not a string array makes this cast throw.
                string[] sindex = (string[])bserial.FromArray(data);

                result = FromStringArray(sindex);
            }

            return result;
        }

        // writes index file //
        public bool Save(string folder)
        {
            bool result = false;

            byte[] data = new byte[] { };

            if (ToByteArray(out data))
            {
                ValriRen.Utilities.XML.Binary.Serialize bserial = new ValriRen.Utilities.XML.Binary.Serialize();

                result = bserial.ToDisk(Path.Combine(folder, INDEX_FILENAME), data, true);
            }

            return result;
        }

        // reads the index //
        public bool Load(string folder)
        {
            bool result = false;

            ValriRen.Utilities.XML.Binary.Serialize bserial = new ValriRen.Utilities.XML.Binary.Serialize();

            // A null result from disk gives false, and FromByteArray is not called.
            var data = bserial.FromDisk(Path.Combine(folder, INDEX_FILENAME));

            if (data != null)
            {
                result = FromByteArray((byte[])data);
            }

            return result;
        }

        // Subordinate methods //
        public bool ToStringArray(out string[] sindex)
        {
            bool result = false;

            sindex = new string[] { };     // string array version of index file content //

            if (Validate())
            {
                sindex = new string[_reserved_header_info_count + TimeIndex.Count];

                sindex[0] = TotalFrames.ToString();
                // Both writing here and Convert.ToDecimal when reading use the current culture's
                // decimal separator.
                sindex[1] = DurationInSeconds.ToString();
                sindex[2] = FPS.ToString();
                sindex[3] = CameraID.ToString();
                sindex[4] = IndexVersion.ToString();
                sindex[5] = _FlattenBookmarks();
                sindex[6] = _FlattenExtendedData();

                for (int i = 0; i < TimeIndex.Count; i++)
                {
                    sindex[_reserved_header_info_count + i] = TimeIndex[i].ToString(DATETIME_FORMAT);
                }


                result = true;
            }

            return result;
        }

        private string _FlattenBookmarks()
        {
            StringBuilder sbfb = new StringBuilder(string.Empty);

            for (int i = 0; i < _bookmarks.Length; i++)
            {
                // Every bookmark, including the last one, is followed by the delimiter. For
                // example, ["a","b"] becomes "a", delimiter, "b", delimiter.
                sbfb.Append(_bookmarks[i] + _record_delimiter);
            }


            string fb = sbfb.ToString();

            return fb;
        }

        private void _ParseBookmarks(string flat_bookmarks)
        {
            _bookmarks = new string[] { };

            if (!string.IsNullOrEmpty(flat_bookmarks))
            {
                // RemoveEmptyEntries drops the empty piece after the trailing delimiter, and it
                // also drops any empty bookmark.
                _bookmarks = flat_bookmarks.Split(new string[] { _record_delimiter }, StringSplitOptions.RemoveEmptyEntries);
            }
        }

        private string _FlattenExtendedData()
        {
            string fed = string.Empty;
            List<string> to_be_cleaned = new List<string>();

            // Keys with null values are collected first and changed in a second loop. This is
            // because the dictionary can't be modified while its Keys are being enumerated, and
            // Encoding.GetBytes would throw on null.
            foreach (string key in ExtendedData.Keys)  // find keys with nulls for data - convert to string.empty //
            {
                if (ExtendedData[key] == null)
                {
                    to_be_cleaned.Add(key);
                }
            }

            for (int i = 0; i < to_be_cleaned.Count; i++)
            {
                ExtendedData[to_be_cleaned[i]] = string.Empty;
            }

            foreach (string key in ExtendedData.Keys)
            {
                if (!string.IsNullOrEmpty(fed))
                {
                    fed += _extendeddata_delimiter_entry[0].ToString();
                }

                // Base64 output contains no control characters, so the delimiter bytes 2 and 3
                // can't appear inside a key or value. ASCII encoding turns non-ASCII characters
                // into '?'.
                var base64_key = Convert.ToBase64String(Encoding.ASCII.GetBytes(key));
                var base64_val = Convert.ToBase64String(Encoding.ASCII.GetBytes(ExtendedData[key]));

                // For example, {"a":"b"} becomes "YQ==", the key delimiter, then "Yg==". Further
                // entries are joined with the entry delimiter.
                fed = fed + base64_key + _extendeddata_delimiter_key[0].ToString() + base64_val;
            }

            return fed;
        }

        private void _ParseExtendedData(string flat_extendeddata)
        {
            // An empty string splits into one empty entry, which gives a single item and stops the
            // loop. Parsing stops at the first malformed entry. Values already in ExtendedData are
            // kept unless a parsed key overwrites them.
            string[] entries = flat_extendeddata.Split(_extendeddata_delimiter_entry);

            for (int i = 0; i < entries.Length; i++)
            {
                string[] item = entries[i].Split(_extendeddata_delimiter_key);

                if (item.Length == 2)
                {
                    string key = Encoding.ASCII.GetString(Convert.FromBase64String(item[0]));
                    string val = Encoding.ASCII.GetString(Convert.FromBase64String(item[1]));

                    if (!string.IsNullOrEmpty(key))
                    {
                        ExtendedData[key] = val;
                    }
                }
                else
                {
                    break;
                }
            }
        }

        public bool FromStringArray(string[] sindex)
        {
            bool result = false;

            if (sindex != null)
            {
                // At least 11 entries are needed, meaning the header plus at least one timestamp.
                if (sindex.Length > _reserved_header_info_count)
                {
                    TotalFrames = Convert.ToInt32(sindex[0]);
                    DurationInSeconds = Convert.ToDecimal(sindex[1]);
                    FPS = Convert.ToInt32(sindex[2]);
                    CameraID = Convert.ToInt32(sindex[3]);
                    IndexVersion = Convert.ToInt32(sindex[4]);

                    _ParseBookmarks(sindex[5]);

                    if (IndexVersion > 1)
                    {
                        _ParseExtendedData(sindex[6]);
                    }

                    // Reads TotalFrames timestamps from index 10 onward. An array shorter than 10
                    // + TotalFrames throws IndexOutOfRangeException, which is not caught here.
                    // Times are appended to the existing TimeIndex, so loading into a table that
                    // already has entries breaks the count check in Validate.
                    for (int i = 0; i < TotalFrames; i++)
                    {
                        DateTime dt;

                        result = _TryParseDataTime(sindex[i + _reserved_header_info_count], out dt);

                        if (result)
                        {
                            TimeIndex.Add(dt);
                        }
                        else
                        {
                            break;
                        }
                    }

                    // result holds the outcome of the last timestamp parse. When TotalFrames is 0
                    // the loop never runs, so the method returns false.
                    if (result)
                    {
                        result = Validate();
                    }
                }
            }

            return result;
        }

        private bool _TryParseDataTime(string sdatetime, out DateTime datetime)
        {
            bool result = false;

            datetime = new DateTime();

            // Only the exact yyyyMMddHHmmssfff length is accepted. Non-digits or out-of-range
            // fields throw inside the try and come back as false.
            if (sdatetime.Length == 17)  // yyyyMMddHHmmssfff //
            {
                try
                {
                    datetime = new DateTime(
                        Convert.ToInt32(sdatetime.Substring(0, 4)), // yyyy
                        Convert.ToInt32(sdatetime.Substring(4, 2)), // MM
                        Convert.ToInt32(sdatetime.Substring(6, 2)), // dd
                        Convert.ToInt32(sdatetime.Substring(8, 2)), // HH
                        Convert.ToInt32(sdatetime.Substring(10, 2)), // mm
                        Convert.ToInt32(sdatetime.Substring(12, 2)), // ss
                        Convert.ToInt32(sdatetime.Substring(14, 3))); // fff

                    result = true;
                }
                catch (Exception)
                {
                }
            }

            return result;
        }
    }
}
