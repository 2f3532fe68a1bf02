/*
 * Stores a frame index inside a video file by appending a block to its end. The block is an 8-byte
 * marker, then the serialized index compressed with Deflate, then a packed footer struct holding
 * the video's original length, the data length and the marker packed into a long.
 * _GetAppendedDataFooter reads that footer from the file's last bytes and checks it against the
 * file length. ExtractIndex then seeks to the original length, checks the marker and reads the
 * data. RemoveIndex cuts the file back to its original length, and UpdateIndex is RemoveIndex
 * followed by AppendIndex. The footer helper leaves its streams open on success, and every caller
 * closes them.
 */
using System;
using System.Linq;
using System.IO;
using System.Diagnostics;
using System.Runtime.InteropServices;
using ValriRen.Utilities;
using System.IO.MemoryMappedFiles;

namespace ValriRen.NVR.VideoCapture.VideoIndexing
{
    public class VideoFileIndexer
    {
        public bool AppendIndex(string filename, VideoFileFrameIndexTable index)
        {
            bool result = false;

            // The steps run in a chain: validate, serialize, compress, append. The result is false
            // at the first step that fails.
            result = index.Validate();

            if (result)
            {
                byte[] compressed = new byte[] { };

                result = index.ToByteArray(out compressed);

                if (result)
                {
                    compressed = _CompressData(compressed);

                    result = compressed.Length > 0;

                    if (result)
                    {
                        result = _AppendData(filename, compressed);
                    }
                }
                else
                {
                    Debug.WriteLine("to byte array failed");
                }
            }
            else
            {
                Debug.WriteLine("video index validate failed");
            }

            return result;
        }

        public bool ExtractIndex(string filename, out VideoFileFrameIndexTable index)
        {
            bool result = false;

            index = new VideoFileFrameIndexTable();

            byte[] dataH264;

            if (_ExtractData(filename, out dataH264))
            {
                dataH264 = _DeCompressData(dataH264);

                result = index.FromByteArray(dataH264);
            }

            // On failure the caller gets null instead of a half-filled table.
            if (!result)
            {
                index = null;
            }

            return result;
        }

        public bool UpdateIndex(string filename, VideoFileFrameIndexTable index)
        {
            bool result = false;

            // The file must already carry a valid footer. Otherwise RemoveIndex returns false and
            // nothing is appended.
            if (index.Validate())
            {
                if (RemoveIndex(filename))
                {
                    result = AppendIndex(filename, index);
                }
            }

            return result;
        }

        private byte[] _CompressData(byte[] data)
        {
            MemoryStream out_ms = new MemoryStream();

            System.IO.Compression.DeflateStream deflateStream = new System.IO.Compression.DeflateStream(out_ms, System.IO.Compression.CompressionMode.Compress);

            try
            {
                deflateStream.Write(data, 0, data.Length);
            }
            catch (Exception)
            {
            }

            // Closing the deflate stream flushes the last compressed block, so it must come before
            // ToArray. MemoryStream.ToArray still works after the stream is closed.
            deflateStream.Close();
            
            byte[] result = out_ms.ToArray();

            return result;
        }

        private byte[] _DeCompressData(byte[] data)
        {
            MemoryStream in_ms = new MemoryStream(data);

            System.IO.Compression.DeflateStream deflateStream = new System.IO.Compression.DeflateStream(in_ms, System.IO.Compression.CompressionMode.Decompress);
            MemoryStream out_ms = new MemoryStream();

            byte[] buffer = new byte[1024];
            int read_length = 0;

            // Decompresses in 1024-byte chunks until Read returns 0.
            do
            {
                read_length = deflateStream.Read(buffer, 0, buffer.Length);

                if (read_length > 0)
                {
                    out_ms.Write(buffer, 0, read_length);
                }
            }
            while (read_length > 0);

            deflateStream.Close();

            byte[] result = out_ms.ToArray();

            return result;
        }

        private bool _AppendData(string filename, byte[] data)
        {
            bool result = false;

            try
            {
                // FileMode.Open requires the file to exist. Otherwise the exception is caught and
                // the method returns false.
                FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Write);
                BinaryWriter bw = new BinaryWriter(fs);

                fs.Position = fs.Length; // _{Header}_Data_{Footer} //

                APPENDED_DATA_INFO adi = new APPENDED_DATA_INFO();

                adi.Init();

                // The length is taken before anything is written, so it covers only the original
                // video bytes. Extract and Remove seek or truncate to this offset.
                adi.OriginalFileLength = fs.Length;

                bw.Write(adi.GetMarker());   // HEADER //

                bw.Write(data);

                adi.AppenedDataLength = data.Length;

                // The footer is the struct's Pack=1 layout of 1 + 8 + 8 + 8 = 25 bytes. For
                // example, a 1000-byte video with 200 compressed bytes grows to 1000 + 8 + 200 +
                // 25 = 1233 bytes.
                byte[] adi_b = BinaryStructConverter.ToByteArray<APPENDED_DATA_INFO>(adi);

                bw.Write(adi_b);
                //// _Data_{Footer} ////

                bw.Close();
                fs.Close();

                result = true;
            }
            catch (Exception ex)
            {
                Debug.WriteLine("video index " + ex.Message);
            }

            return result;
        }

        public bool RemoveIndex(string filename)
        {
            bool result = false;

            AppendedDataFooterReadArgs footer_read_args = _GetAppendedDataFooter(filename, FileAccess.ReadWrite);

            if (footer_read_args != null)
            {
                try
                {
                    // Truncating to the original length removes the marker, the data and the
                    // footer together.
                    footer_read_args.fs2.SetLength(footer_read_args.append_info.OriginalFileLength);
                    result = true;
                }
                catch (Exception)
                {
                }

                footer_read_args.CloseStreams();
            }

            return result;
        }

        /// <summary>
        /// Carries the open stream and reader from _GetAppendedDataFooter to its caller, along with
        /// the parsed footer and its size.
        /// </summary>
        private class AppendedDataFooterReadArgs
        {
            public APPENDED_DATA_INFO append_info { get; set; }
            public FileStream fs2 { get; set; }
            public BinaryReader br { get; set; }
            public int struct_length { get; set; }

            public void CloseStreams()
            {
                try
                {
                    if (br != null)
                    {
                        br.Close();
                    }

                    if (fs2 != null)
                    {
                        fs2.Close();
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        private AppendedDataFooterReadArgs _GetAppendedDataFooter(string filename, FileAccess access_mode)
        {
            bool result = false;

            AppendedDataFooterReadArgs arg = new AppendedDataFooterReadArgs();

            if (System.IO.File.Exists(filename))
            {
                try
                {
                    arg.fs2 = new FileStream(filename, FileMode.Open, access_mode);
                    arg.br = new BinaryReader(arg.fs2);

                    arg.struct_length = BinaryStructConverter.GetSize<APPENDED_DATA_INFO>();

                    // The footer occupies the file's last struct_length bytes. A file shorter than
                    // that gives a negative position, which throws and is caught.
                    arg.fs2.Position = arg.fs2.Length - arg.struct_length;

                    byte[] data = arg.br.ReadBytes(arg.struct_length);

                    arg.append_info = BinaryStructConverter.FromByteArray<APPENDED_DATA_INFO>(data);

                    // The footer is accepted only if the file length matches its recorded sizes
                    // and the end marker matches, so arbitrary trailing bytes are rejected.
                    result = arg.append_info.Validate(arg.fs2.Length);
                }
                catch (Exception)
                {
                }
            }

            if (!result)  // Close on error only, otherwise caller MUST close //
            {
                arg.CloseStreams();
                arg = null;
            }

            return arg;
        }

        private bool _ExtractData(string filename, out byte[] data)
        {
            bool return_status = false;

            data = new byte[] { };

            AppendedDataFooterReadArgs footer_read_args = _GetAppendedDataFooter(filename, FileAccess.Read);

            if (footer_read_args != null)
            {
                try
                {
                    footer_read_args.fs2.Position = footer_read_args.append_info.OriginalFileLength;
                    // The 8 bytes at the original length are read as a long and compared with
                    // EndMarker, which was built from the same bytes the same way.
                    long end_marker = footer_read_args.br.ReadInt64();  // found "\0\x01\x02\xfe\xfe\x03\x04\0" start marker //

                    if (end_marker == footer_read_args.append_info.EndMarker)
                    {
                        // Using the example above: 1233 − 25 − 1000 − 8 = 200, which must match
                        // the stored data length.
                        int data_length = (int)(footer_read_args.fs2.Length
                            - footer_read_args.struct_length
                            - footer_read_args.append_info.OriginalFileLength - footer_read_args.append_info.MarkerLength);

                        if (data_length == footer_read_args.append_info.AppenedDataLength)
                        {
                            data = footer_read_args.br.ReadBytes(data_length);
                            return_status = true;
                        }
                    }
                }
                catch (Exception)
                {
                    return_status = false;
                }

                footer_read_args.CloseStreams();
            }

            return return_status;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct APPENDED_DATA_INFO
        {
            public byte MarkerLength;   // avoid conflicts with other system //
            public long OriginalFileLength;
            public long AppenedDataLength;
            public long EndMarker;  // eliminate scenario of truncated data at the end of file without removing the footer - catches scenario of the footer bytes but not all of the data //

            public void Init()
            {
                MarkerLength = 8;
                // BitConverter packs the 8 marker bytes in the machine's byte order. The
                // comparisons in Validate and _ExtractData use the same conversion.
                EndMarker = BitConverter.ToInt64(_Marker(), 0);
            }

            public byte[] GetMarker()
            {
                byte[] marker = _Marker();

                return marker;
            }

            private byte[] _Marker()
            {
                byte[] marker = new byte[] { 0, 1, 2, 0xFE, 0xFE, 3, 4, 0 };

                return marker;
            }

            public bool Validate(long file_length)
            {
                bool result = false;

                // The file length must equal the original length plus the data, the footer size
                // and the marker length added up.
                if (file_length == OriginalFileLength 
                    + AppenedDataLength + BinaryStructConverter.GetSize<APPENDED_DATA_INFO>() + (int)MarkerLength)
                {
                    result = (EndMarker == BitConverter.ToInt64(_Marker(), 0));
                }

                return result;
            }
        }
    }
}
