/*
 * Keeps two maps, one for reads and one for writes, from a find id to an OpenFile that holds a
 * BinaryFile and a running byte count. ReadFirst or WriteFirst opens the file and registers it.
 * The Next calls look the file up by id and add to its count, and the Close calls stop the file
 * and drop its entry. One lock guards only the dictionary accesses, not the BinaryFile calls.
 * Starting a transfer under an id that is already in use first closes the earlier transfer with
 * that id.
 */
using System;
using System.Collections.Generic;
using ValriRen.Utilities.File;
using ValriRen.NVR.Networking;

namespace ValriRen.NVR.Utilities
{
    /// <summary>
    /// Reads and writes files chunk by chunk through BinaryFile, several at once, each open file
    /// kept under its find id (the given id, or a new GUID when none is given). Reads return
    /// DefaultBufferSize bytes per chunk; a read at the end of the file succeeds with no data.
    /// </summary>
    public class BinaryFileTransfer
    {
        /// <summary>
        /// Length is the number of bytes read or written so far. GetReadLength, GetWriteLength and
        /// IsWriteComplete report it.
        /// </summary>
        private class OpenFile
        {
            public BinaryFile File = new BinaryFile();
            public long Length = 0;
        }

        /// <summary>
        /// Reads and writes are separate maps, so the same id can name an open read and an open
        /// write at the same time.
        /// </summary>
        private Dictionary<string, OpenFile> _reads = new Dictionary<string, OpenFile>();
        private Dictionary<string, OpenFile> _writes = new Dictionary<string, OpenFile>();
        private object _sync = new object();

        public int DefaultBufferSize { get; set; }

        public BinaryFileTransfer()
        {
            // ReadFirst copies this value into BinaryFile.BufferSize, so a change affects only
            // reads opened afterwards. WriteFirst does not use it.
            DefaultBufferSize = 8000;
        }

        private OpenFile _Get(Dictionary<string, OpenFile> files, string fileid)
        {
            OpenFile file = null;
            lock (_sync)
            {
                // A null id is looked up as the empty string, because Dictionary throws on a null
                // key. The stored ids are never empty, so a null id simply finds nothing.
                files.TryGetValue(fileid ?? string.Empty, out file);
            }
            return file;
        }

        /// <summary>
        /// Opens the file and reads its first chunk. Chunks is the number of chunks after it.
        /// </summary>
        public FindFirstInformation ReadFirst(string filename, string fileid)
        {
            FindFirstInformation info = new FindFirstInformation();
            OpenFile file = new OpenFile();
            file.File.Name = filename;
            file.File.BufferSize = DefaultBufferSize;
            if (file.File.StartRead())
            {
                byte[] data;
                // The first chunk is read straight after the file opens; its data length starts
                // the running count.
                file.File.ReadNext(out data);
                file.Length = data.Length;
                info.FileData = data;
                info.FileSize = file.File.Size;
                // This is BufferTotal minus the chunk just read, floored at zero. For example,
                // BufferTotal 5 gives 4, and BufferTotal 0 gives 0 rather than -1.
                info.Chunks = Math.Max(file.File.BufferTotal - 1, 0);
                info.FindID = string.IsNullOrEmpty(fileid) ? Guid.NewGuid().ToString() : fileid;
                info.Success = true;
                // If a read is already open under this id, it is stopped and removed before the
                // new file takes the slot. Otherwise its BinaryFile would be overwritten without
                // StopRead.
                CloseRead(info.FindID);
                lock (_sync)
                {
                    _reads[info.FindID] = file;
                }
            }
            else
            {
                // On failure nothing is registered, so a later ReadNext with the same id reports
                // an unknown id.
                info.ErrorMessage = string.IsNullOrEmpty(file.File.ErrorMessage) ? "Cannot open " + filename : file.File.ErrorMessage;
            }
            return info;
        }

        public FindNextInformation ReadNext(string fileid)
        {
            FindNextInformation info = new FindNextInformation();
            OpenFile file = _Get(_reads, fileid);
            if (file != null)
            {
                byte[] data;
                bool read = file.File.ReadNext(out data);
                // The count grows by each chunk delivered, so GetReadLength equals the total bytes
                // handed out so far.
                file.Length += data.Length;
                info.FileData = data;
                // BinaryFile reports the end of the file as a failed read with no error message.
                info.Success = read || string.IsNullOrEmpty(file.File.ErrorMessage);
                info.ErrorMessage = file.File.ErrorMessage;
            }
            else
            {
                // This is also the result after CloseRead, because closing removes the id.
                info.ErrorMessage = "Unknown file id " + fileid;
            }
            return info;
        }

        public long GetReadLength(string fileid)
        {
            OpenFile file = _Get(_reads, fileid);
            // An unknown id gives 0, the same as an open file from which nothing has been read
            // yet.
            return file != null ? file.Length : 0;
        }

        public void CloseRead(string fileid)
        {
            OpenFile file = _Get(_reads, fileid);
            if (file != null)
            {
                // The file is stopped before its entry is removed, so a closed id no longer refers
                // to an open BinaryFile.
                file.File.StopRead();
                lock (_sync)
                {
                    _reads.Remove(fileid);
                }
            }
        }

        /// <summary>
        /// Creates the file (overwrite allowed or not) and writes the first chunk to it.
        /// </summary>
        public FindFirstInformation WriteFirst(string filename, byte[] data, bool overwrite, string fileid)
        {
            FindFirstInformation info = new FindFirstInformation();
            OpenFile file = new OpenFile();
            // Because of short-circuit evaluation, WriteNext runs only after StartWrite succeeds.
            // Either failure leads to StopWrite, and no entry is stored.
            if (file.File.StartWrite(filename, overwrite) && file.File.WriteNext(data))
            {
                // The count starts at the size of the first chunk written.
                file.Length = data.Length;
                info.FindID = string.IsNullOrEmpty(fileid) ? Guid.NewGuid().ToString() : fileid;
                info.Success = true;
                // As in ReadFirst, a write already open under this id is stopped and dropped
                // before the new file replaces it.
                CloseWrite(info.FindID);
                lock (_sync)
                {
                    _writes[info.FindID] = file;
                }
            }
            else
            {
                file.File.StopWrite();
                info.ErrorMessage = file.File.ErrorMessage;
            }
            return info;
        }

        public FindNextInformation WriteNext(string fileid, byte[] data)
        {
            FindNextInformation info = new FindNextInformation();
            OpenFile file = _Get(_writes, fileid);
            if (file != null)
            {
                // Length grows only when a write succeeds, so after a failure the count still
                // matches the bytes accepted.
                info.Success = file.File.WriteNext(data);
                if (info.Success)
                    file.Length += data.Length;
                else
                    info.ErrorMessage = file.File.ErrorMessage;
            }
            else
            {
                info.ErrorMessage = "Unknown file id " + fileid;
            }
            return info;
        }

        public long GetWriteLength(string fileid)
        {
            OpenFile file = _Get(_writes, fileid);
            return file != null ? file.Length : 0;
        }

        public bool IsWriteComplete(string fileid, long file_size)
        {
            // This is true only while the write is still open and the count equals file_size. For
            // example, chunks of 8000, 8000 and 4000 match 20000. After CloseWrite the id is gone,
            // so the check must come before closing.
            return _Get(_writes, fileid) != null && GetWriteLength(fileid) == file_size;
        }

        public void CloseWrite(string fileid)
        {
            OpenFile file = _Get(_writes, fileid);
            if (file != null)
            {
                // The file is stopped before the entry is removed; an unknown id does nothing.
                file.File.StopWrite();
                lock (_sync)
                {
                    _writes.Remove(fileid);
                }
            }
        }
    }
}
