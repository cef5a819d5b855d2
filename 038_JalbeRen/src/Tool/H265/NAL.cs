/*
 * Reads the leading fields of an H.265 sequence parameter set to get the picture width and height.
 * NALBitstream reads the payload bit by bit, most significant bit first, skips
 * emulation-prevention bytes and decodes Exp-Golomb values. CQH265Tool.ParseSPS creates one reader
 * per call and skips the profile, tier and level fields bit by bit until it reaches the luma
 * sample sizes. CQNalData holds NAL units of one type together with two flags.
 */
using System;
using System.Collections.Generic;

namespace JalbeRen.Tool.H265{
    /// <summary>
    /// ParseSPS fills profile, level, width and height in a local copy only, and nal_length_size is
    /// never set there.
    /// </summary>
    public struct vc_params_t
    { /* Parameter Sets */
        public int width,
               height,
               profile,
               level,
               nal_length_size;
        private void clear()
        {
        }
    };
    public class NALBitstream
    {
        /// <summary>
        /// m_idx is the next unread byte, m_bits is how many bits of m_byte are still unread, and
        /// m_zeros counts consecutive zero bytes for emulation-prevention removal.
        /// </summary>
        private byte[] m_data;
        private Int32 m_len;
        private Int32 m_idx;

        private Int32 m_bits;
        private byte m_byte;
        private Int32 m_zeros;

        public NALBitstream()
        {

        }
        public NALBitstream(byte[] data, Int32 len)
        {
            Init(data,len);
        }
        private void Init(byte[] data, Int32 len)
        {
            m_data = data;
            m_len = len;
            m_idx = 0;
            m_bits = 0;
            m_byte = 0;
            m_zeros = 0;
        }

        /// <summary>
        /// Returns 0 once m_len is reached rather than throwing, so reads past the end yield zero
        /// bits. When two zero bytes are followed by 0x03, that 0x03 is skipped: 00 00 03 01 reads
        /// as 00 00 01.
        /// </summary>
        public byte GetBYTE()
        {
            if (m_idx >= m_len)
            {
                return 0;
            }
            byte s = m_data[m_idx++];
            if (s == 0)
            {
                m_zeros++;
                if ((m_idx < m_len) && (m_zeros == 2) && (m_data[m_idx] == 0x03))
                {
                    ++m_idx;
                    // The count restarts after a skip, so in 00 00 03 00 00 03 each 0x03 is
                    // dropped.
                    m_zeros = 0;
                    return s;
                }
            }
            else
            {
                m_zeros = 0;
            }
            return s;
        }

        public uint GetBit()
        {
            if (m_bits == 0)
            {
                m_byte = GetBYTE();
                m_bits = 8;
            }
            m_bits--;
            return (uint)((m_byte >> m_bits) & 0x01);
        }
        /// <summary>
        /// Any bits beyond 32 shift the earlier bits out of the uint, so the 44-bit calls serve
        /// only to advance the position.
        /// </summary>
        public uint GetWord(int bits)
        {
            uint n = 0;
            for (; bits > 0; bits--)
            {
                n = n << 1;
                n += GetBit();
            }
            return n;
        }
        /// <summary>
        /// Counts leading zero bits n, reads n more bits and adds 2^n - 1. For 00111, n is 2 and
        /// the next two bits 11 give 3, so the result is 3 + 3 = 6. The loop also stops at the end
        /// of the data.
        /// </summary>
        public uint GetUE()
        {
            int n = 0;
            while ((m_idx < m_len) && (GetBit() == 0))
            {
                n++;
            }
            return GetWord(n) + ((uint)((1 << n) - 1));
        }
        /// <summary>
        /// Maps the unsigned code so odd values are positive: 1→1, 2→-1, 3→2, 4→-2.
        /// </summary>
        public int GetSE()
        {
            uint n = GetUE();
            bool pos = ((n & 1) == 1);
            Int32 s = (Int32)(n + 1) >> 1;
            if (!pos)
            {
                s = -s;
            }
            return s;
        }
    }
    public class CQNalData
    {
        /// <summary>
        /// Defaults to array_completeness true, reserved false and an empty unit list.
        /// </summary>
        public CQNalData(){
            array_completeness = true;
            reserved = false;//固定为0， 1比特
            nalUnits = new List<byte[]>();
        }
        public Boolean array_completeness { get; set; }//置1，表示NAL单元数组中的所有NAL单元为nal_unit_type所示类型；置0，表示NAL单元数组中的下一个NAL单元的数据对于解码器而言不兼容（这里没说明具体含义）
        public Boolean reserved { get; set; }//固定为0， 1比特
        public int nal_unit_type { get; set; }//指示NAL单元的类型，8比特
        public List<byte[]> nalUnits { get; set; }
    }
    public class CQH265Tool
    {
        /// <summary>
        /// Reads as if data starts at the SPS payload after the NAL unit header. Width and height
        /// start at 720x480 and are overwritten once read, so a later false return still hands out
        /// the parsed size.
        /// </summary>
        public Boolean ParseSPS(byte[] data, out int width, out int height){
            width = 720;//默认不可能出错的值
            height = 480;//默认不可能出错的值
            vc_params_t parameters = new vc_params_t();
            if (data.Length < 20)
            {
                return false;
            }
            NALBitstream bs = new NALBitstream(data, data.Length);

            /* skip header bytes */
            bs.GetWord(4);      // video_parameter_set_id
            Int32 max_sub_layers_minus1 = (Int32)bs.GetWord(3);
            // Values above 6 are rejected so the six-entry flag arrays below cannot overflow.
            if (max_sub_layers_minus1 > 6)
            {
                return false;
            }
            /* VPS */
            bs.GetWord(1);
            bs.GetWord(2);
            bs.GetWord(1);
            /* Profile Tier Level */
            parameters.profile = (Int32)bs.GetWord(5);
            // General profile compatibility flags.
            bs.GetWord(32);
            bs.GetWord(1);//progressive_source_flag
            bs.GetWord(1);//interlaced_source_flag
            bs.GetWord(1);//non_packed_constraint_flag
            bs.GetWord(1);//frame_only_constraint_flag
            bs.GetWord(44);//Reserved
            parameters.level = (Int32)bs.GetWord(8);

            byte[] profile_present_flag = new byte[6];
            byte[] level_present_flag = new byte[6];
            int i;
            for (i = 0; i < max_sub_layers_minus1; i++)
            {
                profile_present_flag[i] = (byte)bs.GetWord(1);
                level_present_flag[i] = (byte)bs.GetWord(1);
            }
            // Pads the flag pairs to eight slots: with max_sub_layers_minus1 = 2, six pairs (12
            // bits) are skipped.
            if (max_sub_layers_minus1 > 0)
            {
                for (i = max_sub_layers_minus1; i < 8; i++)
                {
                    bs.GetWord(2);
                }
            }
            // Each flagged sub-layer has an 88-bit profile block and an 8-bit level, and these are
            // skipped only when their flags are set.
            for (i = 0; i < max_sub_layers_minus1; i++)
            {
                if (profile_present_flag[i] != 0)
                {
                    bs.GetWord(2);
                    bs.GetWord(1);
                    bs.GetWord(5);
                    bs.GetWord(32);
                    bs.GetWord(1);//progressive_source_flag
                    bs.GetWord(1);//interlaced_source_flag
                    bs.GetWord(1);//non_packed_constraint_flag
                    bs.GetWord(1);//frame_only_constraint_flag
                    bs.GetWord(44);//Reserved
                }
                if (level_present_flag[i] != 0)
                {
                    bs.GetWord(8);
                }
            }
            /* SPS */
            uint sps_id = bs.GetUE();//sps id
            if (sps_id > 15)
            {
                return false;
            }
            uint chroma_format_idc = bs.GetUE();
            if (chroma_format_idc > 3)
            {
                return false;
            }
            uint separate_colour_plane_flag = 0;
            // This flag is present only for chroma_format_idc 3.
            if (chroma_format_idc == 3)
            {
                separate_colour_plane_flag = bs.GetWord(1);
            }
            uint pic_width_in_luma_samples = bs.GetUE();
            parameters.width = (Int32)pic_width_in_luma_samples;
            width = (Int32)pic_width_in_luma_samples;
            uint pic_height_in_luma_samples = bs.GetUE();
            parameters.height = (Int32)pic_height_in_luma_samples;
            height = (Int32)pic_height_in_luma_samples;
            // When the conformance window flag is set, its four offsets are skipped, and the
            // returned size is not cropped by them.
            if (bs.GetWord(1) == 1)
            {
                bs.GetUE();
                bs.GetUE();
                bs.GetUE();
                bs.GetUE();
            }
            uint bit_depth_luma_minus8 = bs.GetUE();
            uint bit_depth_chroma_minus8 = bs.GetUE();
            // Streams whose luma and chroma bit depths differ make the call return false.
            if (bit_depth_luma_minus8 != bit_depth_chroma_minus8)
            {
                return false;
            }
            return true;
        }
    }
}
