using System;
using System.Diagnostics;
using System.IO;

namespace ValriRen.Utilities.File
{
    using Math = System.Math;

    public class BinaryFile
    {
        #region Delegates
        /// <summary>
        /// Raised as the copy progresses.
        /// </summary>
        public event CopyProgressDelegate CopyProgress;

        /// <summary>
        /// Raised as the copy progresses, with cancellable event arguments.
        /// </summary>
        public event EventHandler<CopyProgressEventArgs> CopyProgressEx;
        #endregion

        #region Defines
        private const int DEFAULT_BUFFER_SIZE = 8000;
        private const String ERROR_TEXT_1000 = "1000:User Cancelled";
        #endregion

        #region Member Variables
        // internal objects
        private FileStream _filestream_read = null;
        private FileStream _filestream_write = null;
        private BinaryReader _binary_reader = null;
        private BinaryWriter _binary_writer = null;
        // buffer size in bytes
        private int _BufferSize;
        // total number of buffers
        private int _BufferTotal;
        // total size of file
        private long _Size;
        // My filename
        private string _Name;
        // holds the last error message for this object
        private string _ErrorMessage;
        /// <summary>
        /// Holds the cancel request state.
        /// </summary>
        bool _cancel = false;
        #endregion

        #region Properties
        /// <summary>
        /// Returns the last message error.
        /// </summary>
        public string ErrorMessage
        {
            get { return _ErrorMessage; }
        }

        /// <summary>
        /// Get or set the files name.
        /// </summary>
        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }

        /// <summary>
        /// Get the files sizes in bytes.
        /// </summary>
        public long Size
        {
            get { return _Size; }
        }

        /// <summary>
        /// Get or set the buffer size to use when reading/writing to the file.
        /// </summary>
        public int BufferSize
        {
            get { return _BufferSize; }
            set { _BufferSize = value; }
        }

        /// <summary>
        /// Get the total number of buffers needed to read the file.
        /// </summary>
        public int BufferTotal
        {
            get { return _BufferTotal; }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Constructor
        /// </summary>
        public BinaryFile()
        {
            _Name = string.Empty;
            _Size = 0;
            // 8000 bytes per chunk unless BufferSize is changed before StartRead.
            _BufferSize = DEFAULT_BUFFER_SIZE;
            _ErrorMessage = String.Empty;
        }

        /// <summary>
        /// Open file for read access only, returns true for success, false otherwise.
        /// </summary>
        /// <returns></returns>    
        public bool StartRead()
        {
            // Assume failure
            bool status = false;
            try
            {
                // Does the file exist?
                if (System.IO.File.Exists(_Name))
                {
                    _filestream_read = new FileStream(_Name, FileMode.Open, FileAccess.Read);
                    _binary_reader = new BinaryReader(_filestream_read);

                    // Get the size of the file in bytes
                    _Size = _filestream_read.Length;
                    // Calculate the buffer total
                    _BufferTotal = (int)Math.Ceiling((double)_Size / (double)_BufferSize);
                    // Success
                    status = true;
                }
            }
            catch (SystemException e)
            {
                _ErrorMessage = e.Message;
            }

            if (!status)
            {
                _Size = 0;
            }

            return status;
        }

        /// <summary>
        /// Open file for write access only, returns true for success, false otherwise.
        /// </summary>
        /// <param name="file_name">Name of target file.</param>
        /// <param name="overwite">True if overwrite is allowed, false otherwise.</param>
        /// <returns></returns>
        public bool StartWrite(string file_name, bool overwite)
        {
            // Assume failure
            bool status = false;
            FileMode mode = FileMode.Create;

            // Do we want to overwrite any existing files?
            if (!overwite)
            {
                // CreateNew makes the open throw if the file exists, and that message is recorded
                // below.
                mode = FileMode.CreateNew;
            }

            try
            {
                _filestream_write = new FileStream(file_name, mode, FileAccess.Write);
                _binary_writer = new BinaryWriter(_filestream_write);
                // Success
                status = true;
            }
            catch (SystemException e)
            {
                _ErrorMessage = e.Message;
            }

            return status;
        }

        /// <summary>
        /// Read binary data from the open file, returns true for success, false otherwise.
        /// </summary>
        /// <param name="buffer">Returned data buffer.</param>
        /// <returns></returns>
        public bool ReadNext(out byte[] buffer)
        {
            byte[] data_buffer = new byte[_BufferSize];
            bool status = true;

            try
            {
                // ReadBytes returns a shorter array at end of file, so the buffer length is the
                // count actually read. An empty array means end of file and leaves no error
                // message.
                data_buffer = _binary_reader.ReadBytes(data_buffer.Length);

                if (data_buffer.Length < 1)
                {
                    status = false;
                }
            }
            catch (SystemException e)
            {
                status = false;
                _ErrorMessage = e.Message;
            }

            buffer = data_buffer;
            return status;
        }

        /// <summary>
        /// Write binary data to the open file, returns true for success, false otherwise.
        /// </summary>
        /// <param name="buffer">Data buffer to write.</param>
        /// <returns></returns>
        public bool WriteNext(byte[] buffer)
        {
            bool status = false;

            try
            {
                _binary_writer.Write(buffer);
                status = true;
            }
            catch (SystemException e)
            {
                _ErrorMessage = e.Message;
            }

            return status;
        }

        /// <summary>
        /// Read binary data from the file at this position, returns bytes read or zero for failure.
        /// </summary>
        /// <param name="file_name">File name to read.</param>
        /// <param name="startposition">Read position to start reading from.</param>
        /// <param name="buffer">Buffer to copy data to.</param>
        /// <returns>Bytes read or zero for failure.</returns>
        public long ReadNext(string file_name, long startposition, out byte[] buffer)
        {
            // Allocate the memory buffer size
            byte[] data_buffer = new byte[_BufferSize];
            bool status = true;
            FileMode fileMode = FileMode.Open;

            try
            {
                // Open the file given
                using (FileStream filestream = new FileStream(file_name, fileMode, FileAccess.Read))
                using (BinaryReader binary_reader = new BinaryReader(filestream))
                {
                    // Read the next section of stream, as per the buffer size
                    if (startposition > binary_reader.BaseStream.Length)
                    {
                        status = false;     // Cannot read past the end of the file...
                        _ErrorMessage = "Attempt to read past end of file";
                    }
                    else
                    {
                        // Read the next chunk                    
                        binary_reader.BaseStream.Position = startposition;
                        data_buffer = binary_reader.ReadBytes(data_buffer.Length);

                        if (data_buffer.Length < 1)
                        {
                            status = false;
                        }
                        else
                        {
                            // Returns the position after the chunk, so the caller can pass it back
                            // to read the next one. Worked example: with an 8000-byte buffer on a
                            // 20000-byte file, starting at 16000 reads 4000 bytes and returns
                            // 20000. A start equal to the length reads nothing and returns 0.
                            startposition = binary_reader.BaseStream.Position;
                        }
                    }

                    // Closing the reader also closes the stream; the extra close and the using
                    // blocks are harmless.
                    binary_reader.Close();
                    filestream.Close();
                }
            }
            catch (SystemException e)
            {
                status = false;
                _ErrorMessage = e.Message;
            }

            // Failure
            buffer = data_buffer;
            if (!status)
            {
                // Zero means failure or no data, which cannot be told apart from the return value
                // alone.
                startposition = 0;
            }
            return startposition;
        }

        /// <summary>
        /// Write binary data to the file specified, returns true for success, false otherwise.
        /// </summary>
        /// <param name="file_name">Name of target file.</param>
        /// <param name="buffer">Data buffer to write.</param>
        /// <returns></returns>
        public bool WriteNext(string file_name, byte[] buffer)
        {
            bool status = false;
            // Append creates the file if missing and writes at its end. It must be paired with
            // FileAccess.Write.
            FileMode fileMode = FileMode.Append;

            try
            {
                using (FileStream filestream = new FileStream(file_name, fileMode, FileAccess.Write))
                using (BinaryWriter binary_writer = new BinaryWriter(filestream))
                {
                    status = true;

                    if (status)
                    {
                        status = false;
                        binary_writer.Write(buffer);
                        binary_writer.Close();
                        filestream.Close();
                        status = true;
                    }
                }
            }
            catch (SystemException e)
            {
                _ErrorMessage = e.Message;
            }

            return status;
        }

        /// <summary>
        /// Close the file opened for read access.
        /// </summary>
        public void StopRead()
        {
            // The fields are not cleared, so these may run again on closed streams. Closing a
            // closed stream has no effect.
            if (_binary_reader != null)
            {
                _binary_reader.Close();
            }
            if (_filestream_read != null)
            {
                _filestream_read.Close();
            }
        }

        /// <summary>
        /// Close the file opened for write access.
        /// </summary>
        public void StopWrite()
        {
            if (_binary_writer != null)
            {
                _binary_writer.Close();
            }
            if (_filestream_write != null)
            {
                _filestream_write.Close();
            }
        }

        /// <summary>
        /// Get the read position of the file, returns the position or -1 for failure.
        /// </summary>
        /// <returns></returns>
        public long GetReadPosition()
        {
            long position = -1;

            try
            {
                // Returns -1 when no file is open, because the null reader's exception is caught.
                position = _binary_reader.BaseStream.Position;
            }
            catch (Exception)
            {
                position = -1;
            }

            return position;
        }

        /// <summary>
        /// Set the read position of the file, returns true for success, false otherwise.
        /// </summary>
        /// <param name="position">The read position in the file.</param>
        /// <returns></returns>
        public bool SetReadPosition(long position)
        {
            bool status = false;
            try
            {
                // A negative position or no open reader makes this return false. The error message
                // is not updated.
                _binary_reader.BaseStream.Position = position;
                status = true;
            }
            catch (Exception)
            {
                status = false;
            }

            return status;
        }

        /// <summary>
        /// Convert byte array to string, returns an empty string on failure.
        /// </summary>
        /// <param name="buffer">The byte array to convert.</param>
        /// <returns></returns>
        public string ByteArrayToString(byte[] buffer)
        {
            string result = string.Empty;

            try
            {
                // ASCII decoding turns bytes above 127 into '?'. A null buffer is caught and gives
                // an empty string.
                result = System.Text.Encoding.ASCII.GetString(buffer);
            }
            catch (SystemException e)
            {
                _ErrorMessage = e.Message;
            }

            return result;
        }

        /// <summary>
        /// Copies one file to another.
        /// </summary>
        /// <param name="source_file">The source file.</param>
        /// <param name="target_file">The target file.</param>
        /// <param name="overwrite">Allow overwriting of existing file?</param>
        /// <returns></returns>
        public bool CopyFile(string source_file, string target_file, bool overwrite)
        {
            _Name = source_file;
            _ErrorMessage = string.Empty;
            // A Cancel from an earlier copy does not stop this one.
            _cancel = false;
            bool status = StartRead();
            long file_offset = 0;
            bool cancel = false;
            
            int percent = 0;
            if (status)
            {
                byte[] buffer = null;
                // The target is opened before the first chunk is read. An empty source gives an
                // empty chunk, so the loop never runs and the target stays empty.
                status = StartWrite(target_file, overwrite);

                if (status)
                {
                    status = ReadNext(out buffer);
                }

                // The loop ends when a read returns no bytes (end of file), a read or write fails,
                // or cancel is requested.
                while (status)
                {
                    status = WriteNext(buffer);

                    if (status)
                    {
                        file_offset += buffer.Length;

                        // Calculate percentage copied so far
                        percent = (int)(((float)file_offset / (float)_Size) * 100);
                        

                        if (CopyProgress != null)
                        {
                            CopyProgress(percent, _Size, file_offset, buffer, ref cancel);
                        }

                        EventHandler<CopyProgressEventArgs> handler = CopyProgressEx;
                        if (handler != null)
                        {
                            CopyProgressEventArgs e = new CopyProgressEventArgs();
                            e.Percentage = percent;
                            e.FileSize = _Size;
                            e.BytesCopied = file_offset;
                            e.Buffer = buffer;
                            handler(this, e);
                            // This overwrites any cancel set by a CopyProgress handler, so when
                            // both events have handlers, the CopyProgressEx result decides.
                            cancel = e.Cancel;                            
                            Debug.WriteLine("cancel : " + e.Cancel);
                        }

                        // Does the caller wants to cancel?
                        if (cancel || GetCancel())
                        {
                            _ErrorMessage = ERROR_TEXT_1000;
                            break;
                        }

                        status = ReadNext(out buffer);
                    }
                }
            }

            // Close the files
            StopWrite();
            StopRead();
            
            // Success?
            if (string.IsNullOrEmpty(_ErrorMessage))
            {
                status = true;
            }
            else
            {
                status = false;
            }
            return status;
        }

        public void Cancel()
        {
            // The lock lets another thread, such as the UI, request a cancel while CopyFile runs.
            lock (this)
            {
                _cancel = true;
            }
        }

        public bool GetCancel()
        {
            bool cancel_status = false;
            lock (this)
            {
                cancel_status = _cancel;
            }
            return cancel_status;
        }

        #endregion
    }
}
