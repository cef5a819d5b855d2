using System;
using System.Collections.Generic;
using System.IO;
using JalbeRen.Tool.H265;

namespace JalbeRen.Tool
{
    /// <summary>
    /// H.264 helpers: splitting an Annex B frame into its NAL units and reading the picture size
    /// from an SPS.
    /// </summary>
    public class CQH264Tool
    {
        /// <summary>
        /// Splits a frame at its 00 00 01 and 00 00 00 01 start codes; each NAL unit is returned
        /// without its start code and the zero bytes before the next one.
        /// </summary>
        public void Split(MemoryStream frame, out List<byte[]> nals)
        {
            nals = new List<byte[]>();
            byte[] data = frame.ToArray();
            int begin = -1;
            for (int i = 0; i + 2 < data.Length; i++)
            {
                if (data[i] == 0 && data[i + 1] == 0 && data[i + 2] == 1)
                {
                    if (begin >= 0)
                    {
                        AddNal(nals, data, begin, i);
                    }
                    begin = i + 3;
                    i += 2;
                }
            }
            if (begin >= 0)
            {
                AddNal(nals, data, begin, data.Length);
            }
        }

        private static void AddNal(List<byte[]> nals, byte[] data, int begin, int end)
        {
            while (end > begin && data[end - 1] == 0)
            {
                end--;
            }
            byte[] nal = new byte[end - begin];
            Array.Copy(data, begin, nal, 0, nal.Length);
            nals.Add(nal);
        }

        /// <summary>
        /// Reads the picture width and height, less the cropping, from an SPS that starts with its
        /// NAL header byte.
        /// </summary>
        public Boolean ParseSPS(byte[] sps, out int width, out int height)
        {
            width = 0;
            height = 0;
            if (sps == null || sps.Length < 4 || (sps[0] & 0x1f) != 7)
            {
                return false;
            }
            NALBitstream bs = new NALBitstream(sps, sps.Length);
            bs.GetWord(8);                          // NAL header
            uint profile_idc = bs.GetWord(8);
            bs.GetWord(8);                          // constraint flags
            bs.GetWord(8);                          // level_idc
            bs.GetUE();                             // seq_parameter_set_id
            uint chroma_format_idc = 1;
            if (profile_idc == 100 || profile_idc == 110 || profile_idc == 122 || profile_idc == 244 || profile_idc == 44 ||
                profile_idc == 83 || profile_idc == 86 || profile_idc == 118 || profile_idc == 128 || profile_idc == 138 ||
                profile_idc == 139 || profile_idc == 134 || profile_idc == 135)
            {
                chroma_format_idc = bs.GetUE();
                if (chroma_format_idc == 3)
                {
                    bs.GetWord(1);                  // separate_colour_plane_flag
                }
                bs.GetUE();                         // bit_depth_luma_minus8
                bs.GetUE();                         // bit_depth_chroma_minus8
                bs.GetWord(1);                      // qpprime_y_zero_transform_bypass_flag
                if (bs.GetWord(1) == 1)             // seq_scaling_matrix_present_flag
                {
                    for (int i = 0; i < (chroma_format_idc != 3 ? 8 : 12); i++)
                    {
                        if (bs.GetWord(1) == 1)
                        {
                            SkipScalingList(bs, i < 6 ? 16 : 64);
                        }
                    }
                }
            }
            bs.GetUE();                             // log2_max_frame_num_minus4
            uint pic_order_cnt_type = bs.GetUE();
            if (pic_order_cnt_type == 0)
            {
                bs.GetUE();                         // log2_max_pic_order_cnt_lsb_minus4
            }
            else if (pic_order_cnt_type == 1)
            {
                bs.GetWord(1);                      // delta_pic_order_always_zero_flag
                bs.GetSE();                         // offset_for_non_ref_pic
                bs.GetSE();                         // offset_for_top_to_bottom_field
                uint cycle = bs.GetUE();
                for (uint i = 0; i < cycle; i++)
                {
                    bs.GetSE();
                }
            }
            bs.GetUE();                             // max_num_ref_frames
            bs.GetWord(1);                          // gaps_in_frame_num_value_allowed_flag
            uint width_in_mbs = bs.GetUE() + 1;
            uint height_in_map_units = bs.GetUE() + 1;
            uint frame_mbs_only_flag = bs.GetWord(1);
            if (frame_mbs_only_flag == 0)
            {
                bs.GetWord(1);                      // mb_adaptive_frame_field_flag
            }
            bs.GetWord(1);                          // direct_8x8_inference_flag
            uint left = 0, right = 0, top = 0, bottom = 0;
            if (bs.GetWord(1) == 1)                 // frame_cropping_flag
            {
                left = bs.GetUE();
                right = bs.GetUE();
                top = bs.GetUE();
                bottom = bs.GetUE();
            }
            // Crop offsets count in chroma samples: two luma samples across for 4:2:0 and 4:2:2,
            // and two lines down for 4:2:0, doubled again for field coding.
            uint crop_x = (chroma_format_idc == 1 || chroma_format_idc == 2) ? 2u : 1u;
            uint crop_y = ((chroma_format_idc == 1) ? 2u : 1u) * (2 - frame_mbs_only_flag);
            width = (int)(width_in_mbs * 16 - crop_x * (left + right));
            height = (int)((2 - frame_mbs_only_flag) * height_in_map_units * 16 - crop_y * (top + bottom));
            return true;
        }

        private static void SkipScalingList(NALBitstream bs, int size)
        {
            int last = 8, next = 8;
            for (int j = 0; j < size; j++)
            {
                if (next != 0)
                {
                    next = (last + bs.GetSE() + 256) % 256;
                }
                last = next == 0 ? last : next;
            }
        }
    }
}
