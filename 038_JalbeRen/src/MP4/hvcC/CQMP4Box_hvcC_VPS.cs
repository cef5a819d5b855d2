/*
 * Holds the fields of a parsed H.265 video parameter set and its hypothetical reference decoder
 * parameters as plain data. HrdParameters nests arrays of SubLayerHrdParameters for the NAL and
 * VCL cases, and nothing here allocates those arrays.
 */
using System;
using System.Collections.Generic;

namespace JalbeRen.MP4.hvcC
{
	/// <summary>
	/// @brief	Vps创建 profile和level信息时使用。
	/// </summary>
	public class CQMP4Box_hvcC_VPS
	{
		public Byte       vps_video_parameter_set_id { get; set; }
		public Byte       vps_max_layers_minus1 { get; set; }
		public Byte       vps_max_sub_layers_minus1 { get; set; }
		public Byte       vps_temporal_id_nesting_flag { get; set; }
		public ProfileTierLevel   profile_tier_level { get; set; }
		public Byte       vps_sub_layer_ordering_info_present_flag { get; set; }
		public UInt32[]    vps_max_dec_pic_buffering_minus1 { get; set; }
		public UInt32[]    vps_max_num_reorder_pics { get; set; }
		public UInt32[]    vps_max_latency_increase_plus1 { get; set; }
		public Byte       vps_max_layer_id { get; set; }
		public UInt32    vps_num_layer_sets_minus1 { get; set; }
		/// <summary>
		/// Indexed first by layer set and then by layer id up to vps_max_layer_id, marking which
		/// layers each set includes.
		/// </summary>
		public byte[][]   layer_id_included_flag { get; set; }
		public Byte       vps_timing_info_present_flag { get; set; }
		public UInt32    vps_num_units_in_tick { get; set; }
		public UInt32    vps_time_scale { get; set; }
		public Byte       vps_poc_proportional_to_timing_flag { get; set; }
		public UInt32    vps_num_ticks_poc_diff_one_minus1 { get; set; }
		/// <summary>
		/// In H.265, hrd_layer_set_idx, cprms_present_flag and hrd_parameters each hold one entry
		/// per HRD parameter set counted here.
		/// </summary>
		public UInt32    vps_num_hrd_parameters { get; set; }
		public UInt32[] hrd_layer_set_idx { get; set; }
		public byte[] cprms_present_flag { get; set; }
		public List<HrdParameters> hrd_parameters { get; set; }
		public byte       vps_extension_flag { get; set; }
	};

	public class HrdParameters
	{
		public byte nal_hrd_parameters_present_flag { get; set; }
		public byte vcl_hrd_parameters_present_flag { get; set; }
		public byte sub_pic_hrd_params_present_flag { get; set; }
		public byte tick_divisor_minus2 { get; set; }
		public byte du_cpb_removal_delay_increment_length_minus1 { get; set; }
		public byte sub_pic_cpb_params_in_pic_timing_sei_flag { get; set; }
		public byte dpb_output_delay_du_length_minus1 { get; set; }
		/// <summary>
		/// In H.265 the bit rate is (bit_rate_value_minus1 + 1) * 2^(6 + bit_rate_scale); a value
		/// of 999 with scale 4 gives 1000 * 1024 = 1,024,000 bits per second.
		/// </summary>
		public byte bit_rate_scale { get; set; }
		/// <summary>
		/// CPB size works the same way with 2^(4 + cpb_size_scale).
		/// </summary>
		public byte cpb_size_scale { get; set; }
		public byte cpb_size_du_scale { get; set; }
		public byte initial_cpb_removal_delay_length_minus1 { get; set; }
		public byte au_cpb_removal_delay_length_minus1 { get; set; }
		public byte dpb_output_delay_length_minus1 { get; set; }
		public byte[] fixed_pic_rate_general_flag { get; set; }
		public byte[] fixed_pic_rate_within_cvs_flag { get; set; }
		public UInt32[] elemental_duration_in_tc_minus1 { get; set; }
		public byte[] low_delay_hrd_flag { get; set; }
		public UInt32[] cpb_cnt_minus1 { get; set; }
		public SubLayerHrdParameters[] nal_sub_layer_hrd_parameters { get; set; }
		public SubLayerHrdParameters[] vcl_sub_layer_hrd_parameters { get; set; }
	}

	/// <summary>
	/// Per-CPB values for one sub-layer; in H.265 each array has cpb_cnt_minus1 + 1 entries, and
	/// these are public fields rather than properties.
	/// </summary>
	public class SubLayerHrdParameters
	{
		public UInt32[] bit_rate_value_minus1;
		public UInt32[] cpb_size_value_minus1;
		public UInt32[] cpb_size_du_value_minus1;
		public UInt32[] bit_rate_du_value_minus1;
		public byte[] cbr_flag;
	}

}
