/*
 * Holds the fields of a parsed H.265 sequence parameter set and its VUI block as public properties
 * with no parsing or validation. CQMP4Box_hvcC_SPS nests ProfileTierLevel, ScalingListData, a list
 * of ShortTermRefPicSet and a VuiParameters object, which in turn nests HrdParameters. Nothing
 * here allocates arrays or nested objects, so the code that fills an instance must create them,
 * and H.265 presence flags decide which fields carry meaning.
 */
using System;
using System.Collections.Generic;

namespace JalbeRen.MP4.hvcC
{
	/// <summary>
	/// @brief	Sps创建 profile和level信息时使用。
	/// </summary>
	public class CQMP4Box_hvcC_SPS
	{
		public Byte sps_video_parameter_set_id { get; set; }
		/// <summary>
		/// Stored as count minus one, as in H.265: 0 means a single temporal sub-layer.
		/// </summary>
		public Byte sps_max_sub_layers_minus1 { get; set; }
		public Byte sps_temporal_id_nesting_flag { get; set; }
		public ProfileTierLevel profile_tier_level { get; set; }
		public UInt32 sps_seq_parameter_set_id { get; set; }
		/// <summary>
		/// In H.265, 0 is monochrome, 1 is 4:2:0, 2 is 4:2:2 and 3 is 4:4:4;
		/// separate_colour_plane_flag is only coded when this is 3.
		/// </summary>
		public UInt32 chroma_format_idc { get; set; }
		public byte separate_colour_plane_flag { get; set; }
		public UInt32 pic_width_in_luma_samples { get; set; }
		public UInt32 pic_height_in_luma_samples { get; set; }
		/// <summary>
		/// Offsets are in chroma units: a 1920x1088 4:2:0 picture with conf_win_bottom_offset 4
		/// crops 4 x 2 = 8 rows to show 1920x1080.
		/// </summary>
		public byte conformance_window_flag { get; set; }
		public UInt32 conf_win_left_offset { get; set; }
		public UInt32 conf_win_right_offset { get; set; }
		public UInt32 conf_win_top_offset { get; set; }
		public UInt32 conf_win_bottom_offset { get; set; }
		/// <summary>
		/// Bit depth minus 8: 0 means 8-bit and 2 means 10-bit samples.
		/// </summary>
		public UInt32 bit_depth_luma_minus8 { get; set; }
		public UInt32 bit_depth_chroma_minus8 { get; set; }
		/// <summary>
		/// A value of 4 gives a picture order count LSB range of 2^(4+4) = 256.
		/// </summary>
		public UInt32 log2_max_pic_order_cnt_lsb_minus4 { get; set; }
		public byte sps_sub_layer_ordering_info_present_flag { get; set; }
		public UInt32[] sps_max_dec_pic_buffering_minus1 { get; set; }
		public UInt32[] sps_max_num_reorder_pics { get; set; }
		public UInt32[] sps_max_latency_increase { get; set; }
		/// <summary>
		/// Log2 sizes: a minus3 value of 0 gives 8x8 minimum coding blocks, and a diff of 3 makes
		/// the largest 64x64.
		/// </summary>
		public UInt32 log2_min_luma_coding_block_size_minus3 { get; set; }
		public UInt32 log2_diff_max_min_luma_coding_block_size { get; set; }
		/// <summary>
		/// Likewise 0 gives 4x4 minimum transforms, and a diff of 3 allows up to 32x32.
		/// </summary>
		public UInt32 log2_min_transform_block_size_minus2 { get; set; }
		public UInt32 log2_diff_max_min_transform_block_size { get; set; }
		public UInt32 max_transform_hierarchy_depth_inter { get; set; }
		public UInt32 max_transform_hierarchy_depth_intra { get; set; }
		public byte scaling_list_enabled_flag { get; set; }
		public byte sps_scaling_list_data_present_flag { get; set; }
		public ScalingListData scaling_list_data { get; set; }
		public byte amp_enabled_flag { get; set; }
		public byte sample_adaptive_offset_enabled_flag { get; set; }
		public byte pcm_enabled_flag { get; set; }
		public byte pcm_sample_bit_depth_luma_minus1 { get; set; }
		public byte pcm_sample_bit_depth_chroma_minus1 { get; set; }
		public UInt32 log2_min_pcm_luma_coding_block_size_minus3 { get; set; }
		public UInt32 log2_diff_max_min_pcm_luma_coding_block_size { get; set; }
		public byte pcm_loop_filter_disabled_flag { get; set; }
		/// <summary>
		/// In H.265 this count gives the number of entries expected in short_term_ref_pic_set.
		/// </summary>
		public UInt32 num_short_term_ref_pic_sets { get; set; }
		public List<ShortTermRefPicSet> short_term_ref_pic_set { get; set; }
		public byte long_term_ref_pics_present_flag { get; set; }
		public UInt32 num_long_term_ref_pics_sps { get; set; }
		public UInt32[] lt_ref_pic_poc_lsb_sps { get; set; }
		public byte[] used_by_curr_pic_lt_sps_flag { get; set; }
		public byte sps_temporal_mvp_enabled_flag { get; set; }
		public byte strong_intra_smoothing_enabled_flag { get; set; }
		/// <summary>
		/// vui_parameters carries meaning only when this flag is 1.
		/// </summary>
		public byte vui_parameters_present_flag { get; set; }
		public VuiParameters vui_parameters { get; set; }
		public byte sps_extension_flag { get; set; }
	}

	public class VuiParameters
	{
		public byte aspect_ratio_info_present_flag { get; set; }
		public byte aspect_ratio_idc { get; set; }
		/// <summary>
		/// Meaningful only when aspect_ratio_idc is 255, the H.265 value for an explicitly coded
		/// sample aspect ratio.
		/// </summary>
		public UInt16 sar_width { get; set; }
		public UInt16 sar_height { get; set; }
		public byte overscan_info_present_flag { get; set; }
		public byte overscan_appropriate_flag { get; set; }
		public byte video_signal_type_present_flag { get; set; }
		public byte video_format { get; set; }
		public byte video_full_range_flag { get; set; }
		public byte colour_description_present_flag { get; set; }
		public byte colour_primaries { get; set; }
		public byte transfer_characteristics { get; set; }
		public byte matrix_coeffs { get; set; }
		public byte chroma_loc_info_present_flag { get; set; }
		public UInt32 chroma_sample_loc_type_top_field { get; set; }
		public UInt32 chroma_sample_loc_type_bottom_field { get; set; }
		public byte neutral_chroma_indication_flag { get; set; }
		public byte field_seq_flag { get; set; }
		public byte frame_field_info_present_flag { get; set; }
		public byte default_display_window_flag { get; set; }
		public UInt32 def_disp_win_left_offset { get; set; }
		public UInt32 def_disp_win_right_offset { get; set; }
		public UInt32 def_disp_win_top_offset { get; set; }
		public UInt32 def_disp_win_bottom_offset { get; set; }
		public byte vui_timing_info_present_flag { get; set; }
		/// <summary>
		/// A clock tick lasts vui_num_units_in_tick / vui_time_scale seconds; 1001 and 60000 give
		/// about 59.94 ticks per second.
		/// </summary>
		public UInt32 vui_num_units_in_tick { get; set; }
		public UInt32 vui_time_scale { get; set; }
		public byte vui_poc_proportional_to_timing_flag { get; set; }
		public UInt32 vui_num_ticks_poc_diff_one_minus1 { get; set; }
		public byte vui_hrd_parameters_present_flag { get; set; }
		public HrdParameters hrd_parameters { get; set; }
		/// <summary>
		/// The fields from here to the end are coded only when this flag is 1.
		/// </summary>
		public byte bitstream_restriction_flag { get; set; }
		public byte tiles_fixed_structure_flag { get; set; }
		public byte motion_vectors_over_pic_boundaries_flag { get; set; }
		public byte restricted_ref_pic_lists_flag { get; set; }
		public UInt32 min_spatial_segmentation_idc { get; set; }
		public UInt32 max_bytes_per_pic_denom { get; set; }
		public UInt32 max_bits_per_min_cu_denom { get; set; }
		public UInt32 log2_max_mv_length_horizontal { get; set; }
		public UInt32 log2_max_mv_length_vertical { get; set; }
	}

}
