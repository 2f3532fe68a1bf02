/*
 * Splits MPEG-4 elementary stream data into planes at each visual object plane start code and
 * classifies each plane by its coding type. Every ReadM4VData overload goes through _ReadM4VData,
 * whose first chunk is whatever precedes the first start code, the stream header. GetVOPSequence
 * records one type per chunk in VOPSequence, and GetNearestIVOPIndex searches that list, so the
 * list must be filled first.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace ValriRen.NVR.FFMPEG.RawVideo
{
    /// <summary>
    /// This will get a sample frame from and MPEG4 file
    /// </summary>
    public class ObjectPlaneParser
    {
        public enum FFMPEGDataType
        {
            GVOP,
            Image,
            MPEG4File,
            Test
        }

        public enum VOPType
        {
            I_VOP,
            P_VOP,
            B_VOP,
            S_VOP,
            UNKNOWN_VOP,
            /// <summary>
            /// The stream header ahead of the first plane reads as type 0 too; callers tell it
            /// from an I-VOP by its length (GOPHeaderLength).
            /// </summary>
            GOVHEADER = I_VOP
        }

        public int GOPHeaderLength()
        {
            int retval = 54;
            return retval;
        }
        
        /// <summary>
        /// Byte 4 is the first byte after the 00 00 01 B6 start code, and its top two bits are the
        /// MPEG-4 vop_coding_type. Example: 0x5A &amp; 0xC0 = 0x40, a P_VOP. Arrays of 5 bytes or
        /// fewer return UNKNOWN_VOP; longer ones always get one of the four types, since the mask
        /// yields only those four values.
        /// </summary>
        public VOPType GetVOPType( byte[] data )
        {
            VOPType retval = VOPType.UNKNOWN_VOP;
            int and = 0xC0;

            bool not_empty = ( data.Length > 5 );
            if ( not_empty)
            {
                int type = and & data[4];
                if (type == 0x00)
                {
                    retval = VOPType.I_VOP;
                }
                if (type == 0x40)
                {
                    retval = VOPType.P_VOP;
                }
                if (type == 0x80)
                {
                    retval = VOPType.B_VOP;
                }
                if (type == 0xC0)
                {
                    retval = VOPType.S_VOP;
                }
            }

            return retval;
        }

        public List<VOPType> VOPSequence { get; set; }

        /// <summary>
        /// Entry i matches vop[i], so index 0 holds the header's type.
        /// </summary>
        public void GetVOPSequence(List<byte[]> vop)
        {
            VOPSequence = new List<VOPType>();
            for (int i = 0; i < vop.Count; ++i)
            {
                VOPSequence.Add(GetVOPType(vop[i]));
            }
        }

        /// <summary>
        /// frame_to_display is zero-based, so the search starts at list index frame_to_display + 1
        /// and walks back to 0, where the header can itself read as I_VOP. The out value is how
        /// many planes the target lies after the I-VOP found. Example: frame 5 with an I-VOP at
        /// index 3 returns 3 with out 6 - 3 = 3.
        /// </summary>
        public int GetNearestIVOPIndex(int frame_to_display, out int new_frame_to_display)
        {
            int retval = -1;

            // because we are using a quantity
            int tmp_idx = frame_to_display + 1;
            int idx = tmp_idx;
            for (; idx >= 0; --idx)
            {
                bool is_iframe = (VOPSequence[idx] == VOPType.I_VOP);
                if (is_iframe)
                {
                    retval = idx;
                    break;
                }
            }

            // When no I-VOP is found retval is -1 and this gives frame_to_display + 2.
            new_frame_to_display = (tmp_idx - retval); 

            return retval;
        }
        

        /// <summary>
        /// Slides a 4-byte window through the stream one byte at a time while collecting bytes.
        /// Each time the window equals the start code, everything collected before those four bytes
        /// becomes a chunk and collection restarts with the start code. Bytes after the last start
        /// code come back in remaining_data. Example: H1 H2 00 00 01 B6 a b 00 00 01 B6 c gives
        /// chunks [H1 H2] and [00 00 01 B6 a b] and remainder [00 00 01 B6 c].
        /// </summary>
        private List<byte[]> _ReadM4VData(Stream ms, out byte[] remaining_data)
        {
            // Types are appended only when VOPSequence already exists, so a fresh parser collects
            // none.
            bool get_vopseq = (VOPSequence != null);

            remaining_data = new byte[0];
            byte[] buffer = new byte[4];
            // Slots a short read leaves unfilled stay 0xFF, which cannot match the start code's
            // leading zeros.
            buffer[0] = 0xFF;
            buffer[1] = 0xFF;
            buffer[2] = 0xFF;
            buffer[3] = 0xFF;

            // fill the buffer with the first byte0 to byte3
            ms.Read(buffer, 0, 4);

            List<byte> vop = new List<byte>();
            vop.Add(buffer[0]);
            vop.Add(buffer[1]);
            vop.Add(buffer[2]);
            vop.Add(buffer[3]);

            // vop buffer
            List<byte[]> full_vop_buffer = new List<byte[]>();

            while (ms.Position < ms.Length)
            {

                bool vop_start = (buffer[0] == (byte)0 && buffer[1] == (byte)0 && buffer[2] == (byte)1 && buffer[3] == (byte)0xB6);
                if (vop_start)
                {
                    byte[] rollover = new byte[0];

                    // Skips an empty chunk when the stream begins with a start code.
                    bool buffer_over = ((vop.Count - 4) > 0);
                    if (buffer_over)
                    {
                        rollover = new byte[vop.Count - 4];
                        vop.CopyTo(0, rollover, 0, vop.Count - 4);
                        full_vop_buffer.Add(rollover);
                    }

                    vop.Clear();
                    vop.Add(buffer[0]);
                    vop.Add(buffer[1]);
                    vop.Add(buffer[2]);
                    vop.Add(buffer[3]);

                    // retrieve the vop type
                    bool get_vop_type = (get_vopseq && rollover.Length > 0);
                    if (get_vop_type)
                    {
                        VOPSequence.Add(GetVOPType(rollover));
                    }
                }
                

               

                buffer[0] = buffer[1];
                buffer[1] = buffer[2];
                buffer[2] = buffer[3];
                buffer[3] = (byte)ms.ReadByte();
                vop.Add(buffer[3]);
            }

            bool has_remainder = (ms.Position == ms.Length);
            if (has_remainder)
            {
                remaining_data = new byte[vop.Count];
                vop.CopyTo(0, remaining_data, 0, vop.Count);
            }


            return full_vop_buffer;
                
            
        }

        /// <summary>
        /// The trailing plane is added as the last entry so the list holds every plane.
        /// </summary>
        public List<byte[]> ReadM4VData(string filename)
        {
            List<byte[]> retval = null;

            using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read))
            {
                BinaryReader br = new BinaryReader(fs);

                byte[] remainder = new byte[0];
                retval = _ReadM4VData(fs, out remainder);

                retval.Add(remainder);
            }

            return retval;
        }

        public List<byte[]> ReadM4VData(byte[] m4vdata)
        {
            MemoryStream ms = new MemoryStream(m4vdata);
            byte[] remainder = new byte[0];
            List<byte[]> retval = _ReadM4VData(ms, out remainder);

            retval.Add(remainder);

            return retval;
        }

        /// <summary>
        /// Leaves the trailing bytes to the caller instead of adding them to the list.
        /// </summary>
        public List<byte[]> ReadM4VData(byte[] m4vdata, out byte[] remainder)
        {
            MemoryStream ms = new MemoryStream(m4vdata);
            List<byte[]> retval = _ReadM4VData(ms, out remainder);
            return retval;
        }

        public List<byte[]> ReadM4VData(MemoryStream ms, out byte[] remainder)
        {
            // Rewinds first, so the whole stream is split whatever its current position.
            ms.Position = 0;
            List<byte[]> retval = _ReadM4VData(ms, out remainder);
            return retval;
        }
    }
}
