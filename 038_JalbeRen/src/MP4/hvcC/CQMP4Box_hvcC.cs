/*
 * Parses HEVC video and sequence parameter set NAL units from a bit reader into VPS and SPS
 * objects. Parse reads the two-byte NAL unit header and picks the unit type. It creates a fresh
 * VPS or SPS object and hands the same reader to ParseVPS or ParseSPS, which read fields strictly
 * in bitstream order. Both parsers share Parse_ProfileTierLevel, and the VUI, HRD, short-term
 * reference set and scaling-list helpers are nested calls whose results are stored on the object
 * being filled. Every helper advances the shared reader, so a wrong bit count in one shifts every
 * later field, and failed range checks throw with the partly filled object still assigned.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace JalbeRen.MP4.hvcC
{
	/// <summary>
	/// Holds the latest parsed VPS and SPS. Each Parse call with a matching NAL type replaces that
	/// one property with a new object and leaves the other property as it was.
	/// </summary>
	public class CQMP4Box_HvcCInfo
	{
		public CQMP4Box_hvcC_VPS VPS { get; set; }
		public CQMP4Box_hvcC_SPS SPS { get; set; }
		public CQMP4Box_HvcCInfo ()
		{
		}
		/// <summary>
		/// Reads the 16-bit NAL unit header (1 + 6 + 6 + 3 bits) and returns only the 6-bit type.
		/// The other three fields are read just to move the reader past the header and are then
		/// dropped.
		/// </summary>
		NALUnitType processNALUnitHeader (CQBitstreamReader bs) {
			bool forbidden_zero_bit = bs.getBit ();
			uint nal_unit_type = bs.getBits (6);
			uint nuh_layer_id = bs.getBits (6);
			uint nuh_temporal_id_plus1 = bs.getBits (3);

			return (NALUnitType)nal_unit_type;
		}

		public void Parse (CQBitstreamReader bs) {
			NALUnitType nut = processNALUnitHeader (bs);

			// Any other NAL type falls through with only its header consumed and neither property
			// changed.
			switch (nut) {
			case NALUnitType.NAL_VPS:
				// The object must exist before ParseVPS runs, because ParseVPS writes straight
				// into the VPS property; the same holds for SPS below.
				VPS = new CQMP4Box_hvcC_VPS ();
			 ParseVPS (bs);
				break;
			case NALUnitType.NAL_SPS:
				SPS = new CQMP4Box_hvcC_SPS ();
				ParseSPS (bs);
				break;
			}





		}

		/// <summary>
		/// Reads the SPS body that follows the NAL header, field by field, into the SPS property.
		/// It calls the profile, scaling-list, short-term reference set and VUI helpers at their
		/// places in the stream.
		/// </summary>
		void ParseSPS (CQBitstreamReader bs) {
			SPS.sps_video_parameter_set_id = (byte)bs.getBits (4);
			// A 3-bit value gives 0 to 7, so the per-sub-layer arrays below hold 1 to 8 entries.
			SPS.sps_max_sub_layers_minus1 = (byte)bs.getBits (3);
			SPS.sps_temporal_id_nesting_flag = (byte)bs.getBits (1);
			SPS.profile_tier_level = Parse_ProfileTierLevel (SPS.sps_max_sub_layers_minus1, bs);

			SPS.sps_seq_parameter_set_id = bs.getGolombU ();

			SPS.sps_seq_parameter_set_id = 0;

			SPS.chroma_format_idc = bs.getGolombU ();
			// The colour plane flag is in the stream only when chroma_format_idc is 3; in every
			// other case it is set to 0 explicitly.
			if (SPS.chroma_format_idc == 3) {
				SPS.separate_colour_plane_flag = (byte)bs.getBits (1);
			} else {
				SPS.separate_colour_plane_flag = 0;
			}

			SPS.pic_width_in_luma_samples = bs.getGolombU ();
			SPS.pic_height_in_luma_samples = bs.getGolombU ();
			
			SPS.conformance_window_flag = (byte)bs.getBits (1);
			// The four offsets are read only when the flag is set; otherwise these fields are not
			// written here.
			if (SPS.conformance_window_flag > 0) {
				SPS.conf_win_left_offset = bs.getGolombU ();
				SPS.conf_win_right_offset = bs.getGolombU ();
				SPS.conf_win_top_offset = bs.getGolombU ();
				SPS.conf_win_bottom_offset = bs.getGolombU ();
			}

			SPS.bit_depth_luma_minus8 = bs.getGolombU ();
			SPS.bit_depth_chroma_minus8 = bs.getGolombU ();
			SPS.log2_max_pic_order_cnt_lsb_minus4 = bs.getGolombU ();
			// The bound keeps the POC LSB length (this value + 4) at 16 bits at most, which is the
			// width later passed to getBits for lt_ref_pic_poc_lsb_sps.
			if (SPS.log2_max_pic_order_cnt_lsb_minus4 > 12)
				throw new Exception ("SPS: log2_max_pic_order_cnt_lsb_minus4 > 12");
			SPS.sps_sub_layer_ordering_info_present_flag = (byte)bs.getBits (1);
			SPS.sps_max_dec_pic_buffering_minus1 = new uint[SPS.sps_max_sub_layers_minus1 + 1];
			SPS.sps_max_num_reorder_pics = new uint[SPS.sps_max_sub_layers_minus1 + 1];
			SPS.sps_max_latency_increase = new uint[SPS.sps_max_sub_layers_minus1 + 1];

			// With the ordering flag set, every sub-layer is read; without it, only the last index
			// is. For example, sps_max_sub_layers_minus1 = 2 with the flag 0 reads only index 2
			// and leaves indices 0 and 1 at zero.
			for (int i = ((SPS.sps_sub_layer_ordering_info_present_flag > 0) ? 0 : SPS.sps_max_sub_layers_minus1); i <= SPS.sps_max_sub_layers_minus1; i++) {
				SPS.sps_max_dec_pic_buffering_minus1 [i] = bs.getGolombU (); 
				SPS.sps_max_num_reorder_pics [i] = bs.getGolombU (); 
				SPS.sps_max_latency_increase [i] = bs.getGolombU (); 
			}


			// The last entry is written by the loop above whatever the flag, so this check and the
			// bounds in processShortTermRefPicSet always see a read value.
			if (SPS.sps_max_dec_pic_buffering_minus1 [SPS.sps_max_sub_layers_minus1] > 15)
				throw new Exception ("SPS: sps_max_dec_pic_buffering_minus1 > 15");

			SPS.log2_min_luma_coding_block_size_minus3 = bs.getGolombU ();
			SPS.log2_diff_max_min_luma_coding_block_size = bs.getGolombU ();
			SPS.log2_min_transform_block_size_minus2 = bs.getGolombU ();
			SPS.log2_diff_max_min_transform_block_size = bs.getGolombU ();
			SPS.max_transform_hierarchy_depth_inter = bs.getGolombU ();
			SPS.max_transform_hierarchy_depth_intra = bs.getGolombU ();
			SPS.scaling_list_enabled_flag = (byte)bs.getBits (1);
			if (SPS.scaling_list_enabled_flag > 0) {
				SPS.sps_scaling_list_data_present_flag = (byte)bs.getBits (1);
				if (SPS.sps_scaling_list_data_present_flag > 0) {
					SPS.scaling_list_data = processScalingListData (bs);
				}
			}

			SPS.amp_enabled_flag = (byte)bs.getBits (1);
			SPS.sample_adaptive_offset_enabled_flag = (byte)bs.getBits (1);
			SPS.pcm_enabled_flag = (byte)bs.getBits (1);
			if (SPS.pcm_enabled_flag > 0) {
				SPS.pcm_sample_bit_depth_luma_minus1 = (byte)bs.getBits (4); 
				SPS.pcm_sample_bit_depth_chroma_minus1 = (byte)bs.getBits (4); 
				SPS.log2_min_pcm_luma_coding_block_size_minus3 = bs.getGolombU (); 
				SPS.log2_diff_max_min_pcm_luma_coding_block_size = bs.getGolombU (); 
				SPS.pcm_loop_filter_disabled_flag = (byte)bs.getBits (1);
			
			}

			// Up to 64 sets are allowed; a larger count throws before any set is read.
			SPS.num_short_term_ref_pic_sets = bs.getGolombU ();
			if (SPS.num_short_term_ref_pic_sets > 64)
				throw new Exception ("SPS: num_short_term_ref_pic_sets > 64");

			SPS.short_term_ref_pic_set = new List<ShortTermRefPicSet> ();
			// Sets must be parsed in order and appended one by one, because set i may be predicted
			// from an earlier set already in the list.
			for (int i = 0; i < SPS.num_short_term_ref_pic_sets; i++) {
				SPS.short_term_ref_pic_set.Add (processShortTermRefPicSet (i, SPS.num_short_term_ref_pic_sets,
					SPS.short_term_ref_pic_set, SPS, bs));
			}

			SPS.long_term_ref_pics_present_flag = (byte)bs.getBits (1);
			if (SPS.long_term_ref_pics_present_flag > 0) {
				SPS.num_long_term_ref_pics_sps = bs.getGolombU ();
				if (SPS.num_long_term_ref_pics_sps > 32)
					throw new Exception ("SPS: num_long_term_ref_pics_sps > 32");
				SPS.lt_ref_pic_poc_lsb_sps = new uint[SPS.num_long_term_ref_pics_sps];
				SPS.used_by_curr_pic_lt_sps_flag = new byte[SPS.num_long_term_ref_pics_sps];
				for (int i = 0; i < SPS.num_long_term_ref_pics_sps; i++) {
					// Each LSB value is log2_max_pic_order_cnt_lsb_minus4 + 4 bits wide; for
					// example a stored 4 reads 8 bits per entry.
					SPS.lt_ref_pic_poc_lsb_sps [i] = bs.getBits ((int)SPS.log2_max_pic_order_cnt_lsb_minus4 + 4);
					SPS.used_by_curr_pic_lt_sps_flag [i] = (byte)bs.getBits (1);
				}
			}

			SPS.sps_temporal_mvp_enabled_flag = (byte)bs.getBits (1);
			SPS.strong_intra_smoothing_enabled_flag = (byte)bs.getBits (1);
			SPS.vui_parameters_present_flag = (byte)bs.getBits (1);
			if (SPS.vui_parameters_present_flag > 0) {
				// VUI is parsed only when flagged; otherwise vui_parameters is not written here.
				SPS.vui_parameters = processVuiParameters (SPS.sps_max_sub_layers_minus1, bs);
			}
			SPS.sps_extension_flag = (byte)bs.getBits (1);
		}

		/// <summary>
		/// Parses one short-term reference picture set. Predicted sets take their entry count from
		/// the set they reference in refPicSets, while explicit sets read negative and positive
		/// delta POC lists bounded by the SPS picture buffer size.
		/// </summary>
		ShortTermRefPicSet processShortTermRefPicSet (int stRpsIdx, uint num_short_term_ref_pic_sets,
			List<ShortTermRefPicSet> refPicSets, CQMP4Box_hvcC_SPS sps, CQBitstreamReader bs) {
			ShortTermRefPicSet set = new ShortTermRefPicSet ();

			set.inter_ref_pic_set_prediction_flag = 0;
			set.delta_idx_minus1 = 0;
			// Set 0 can never be predicted, since there is no earlier set; its flag stays 0.
			if (stRpsIdx > 0) {
				set.inter_ref_pic_set_prediction_flag = (byte)bs.getBits (1);
			} 
			if (set.inter_ref_pic_set_prediction_flag > 0) {
				// ParseSPS always passes an index below the count, so for those calls
				// delta_idx_minus1 stays 0 and the reference is the set just before.
				if (stRpsIdx == num_short_term_ref_pic_sets) {
					set.delta_idx_minus1 = bs.getGolombU ();
				}
				set.delta_rps_sign = (byte)bs.getBits (1);

				set.abs_delta_rps_minus1 = bs.getGolombU ();

				// For example, stRpsIdx = 3 with delta_idx_minus1 = 0 gives RefRpsIdx = 2.
				int RefRpsIdx = stRpsIdx - ((int)set.delta_idx_minus1 + 1);
				uint NumDeltaPocs = 0;
				// A predicted reference set has no picture counts of its own, so its entries are
				// counted by checking which of used_by_curr_pic_flag and use_delta_flag is set. An
				// explicit set just adds its negative and positive counts.
				if (refPicSets [RefRpsIdx].inter_ref_pic_set_prediction_flag > 0) {
					for (int j = 0; j < refPicSets [RefRpsIdx].used_by_curr_pic_flag.Length; j++) {
						if (refPicSets [RefRpsIdx].used_by_curr_pic_flag [j] > 0 || refPicSets [RefRpsIdx].use_delta_flag [j] > 0) {
							NumDeltaPocs++;
						}
					}
				} else {
					NumDeltaPocs = refPicSets [RefRpsIdx].num_negative_pics + refPicSets [RefRpsIdx].num_positive_pics;
				}

				// One more entry than NumDeltaPocs is read; for a reference with 2 negative and 1
				// positive pictures, NumDeltaPocs is 3 and 4 flag pairs are read.
				set.used_by_curr_pic_flag = new byte[NumDeltaPocs + 1];
				set.use_delta_flag = new byte[NumDeltaPocs + 1];
				for (int j = 0; j <= NumDeltaPocs; j++) {
					set.used_by_curr_pic_flag [j] = (byte)bs.getBits (1);
					// use_delta_flag is in the stream only after a zero used_by_curr_pic_flag;
					// otherwise its slot keeps the array default of 0.
					if (set.used_by_curr_pic_flag [j] <= 0) {
						set.use_delta_flag [j] = (byte)bs.getBits (1);
					}
				}
			} else {

				set.num_negative_pics = bs.getGolombU ();
				set.num_positive_pics = bs.getGolombU ();
				// Both counts are checked against the last sps_max_dec_pic_buffering_minus1 entry,
				// so the SPS arrays must be filled before any set is parsed.
				if (set.num_negative_pics > sps.sps_max_dec_pic_buffering_minus1 [sps.sps_max_sub_layers_minus1])
					throw new Exception ("ShortTermRefPicSet: num_negative_pics > sps_max_dec_pic_buffering_minus1");
				if (set.num_positive_pics > sps.sps_max_dec_pic_buffering_minus1 [sps.sps_max_sub_layers_minus1])
					throw new Exception ("ShortTermRefPicSet: num_negative_pics > sps_max_dec_pic_buffering_minus1");

				set.delta_poc_s0_minus1 = new uint[set.num_negative_pics];
				set.used_by_curr_pic_s0_flag = new byte[set.num_negative_pics];
				for (int i = 0; i < set.num_negative_pics; i++) {
					set.delta_poc_s0_minus1 [i] = bs.getGolombU ();
					set.used_by_curr_pic_s0_flag [i] = (byte)bs.getBits (1);
				}

				set.delta_poc_s1_minus1 = new uint[set.num_positive_pics];
				set.used_by_curr_pic_s1_flag = new byte[set.num_positive_pics];
				for (int i = 0; i < set.num_positive_pics; i++) {
					set.delta_poc_s1_minus1 [i] = bs.getGolombU ();
					set.used_by_curr_pic_s1_flag [i] = (byte)bs.getBits (1);
				}
			}

			return set;
		}

		/// <summary>
		/// Parses VUI parameters. Each optional group first gets a default, then is overwritten
		/// only when its presence flag is set, so callers see a value for absent fields.
		/// </summary>
		VuiParameters processVuiParameters (int sps_max_sub_layers_minus1, CQBitstreamReader bs) {
			VuiParameters vui = new VuiParameters ();


			vui.aspect_ratio_idc = 0;
			vui.sar_width = 0;
			vui.sar_height = 0;
			vui.aspect_ratio_info_present_flag = (byte)bs.getBits (1);
			if (vui.aspect_ratio_info_present_flag > 0) {
				vui.aspect_ratio_idc = (byte)bs.getBits (8);
				// When aspect_ratio_idc is 255, explicit 16-bit SAR width and height follow; any
				// other index leaves both at 0.
				if (vui.aspect_ratio_idc == 255) {
					vui.sar_width = (ushort)bs.getBits (16);
					vui.sar_height = (ushort)bs.getBits (16);
				}
			}

			vui.overscan_info_present_flag = (byte)bs.getBits (1);
			if (vui.overscan_info_present_flag > 0) {
				vui.overscan_appropriate_flag = (byte)bs.getBits (1);
			}

			// These defaults stay in place when video_signal_type_present_flag is 0. When only the
			// colour description is absent, the three colour fields keep their defaults while
			// format and range are read.
			vui.video_format = 5;
			vui.video_full_range_flag = 0;
			vui.colour_primaries = 2;
			vui.transfer_characteristics = 2;
			vui.matrix_coeffs = 2;
			vui.video_signal_type_present_flag = (byte)bs.getBits (1);
			if (vui.video_signal_type_present_flag > 0) {
				vui.video_format = (byte)bs.getBits (3);
				vui.video_full_range_flag = (byte)bs.getBits (1);
				vui.colour_description_present_flag = (byte)bs.getBits (1);
				if (vui.colour_description_present_flag > 0) {
					vui.colour_primaries = (byte)bs.getBits (8);
					vui.transfer_characteristics = (byte)bs.getBits (8);
					vui.matrix_coeffs = (byte)bs.getBits (8);
				}
			}

			vui.chroma_sample_loc_type_top_field = 0;
			vui.chroma_sample_loc_type_bottom_field = 0;
			vui.chroma_loc_info_present_flag = (byte)bs.getBits (1);
			if (vui.chroma_loc_info_present_flag > 0) {
				vui.chroma_sample_loc_type_top_field = bs.getGolombU ();
				vui.chroma_sample_loc_type_bottom_field = bs.getGolombU ();
			}

			// These four flags are always in the stream, with no presence flag of their own.
			vui.neutral_chroma_indication_flag = (byte)bs.getBits (1);
			vui.field_seq_flag = (byte)bs.getBits (1);
			vui.frame_field_info_present_flag = (byte)bs.getBits (1);
			vui.default_display_window_flag = (byte)bs.getBits (1);

			vui.def_disp_win_left_offset = 0;
			vui.def_disp_win_right_offset = 0;
			vui.def_disp_win_right_offset = 0;
			vui.def_disp_win_bottom_offset = 0;
			if (vui.default_display_window_flag > 0) {
				vui.def_disp_win_left_offset = bs.getGolombU ();
				vui.def_disp_win_right_offset = bs.getGolombU ();
				vui.def_disp_win_top_offset = bs.getGolombU ();
				vui.def_disp_win_bottom_offset = bs.getGolombU ();
			}

			vui.vui_timing_info_present_flag = (byte)bs.getBits (1);
			// The tick and time scale are full 32-bit reads; the POC-proportional and HRD parts
			// are nested inside this block and are skipped with it.
			if (vui.vui_timing_info_present_flag > 0) {
				vui.vui_num_units_in_tick = bs.getBits (32);
				vui.vui_time_scale = bs.getBits (32);
				vui.vui_poc_proportional_to_timing_flag = (byte)bs.getBits (1);
				if (vui.vui_poc_proportional_to_timing_flag > 0) {
					vui.vui_num_ticks_poc_diff_one_minus1 = bs.getGolombU ();
				}
				vui.vui_hrd_parameters_present_flag = (byte)bs.getBits (1);
				if (vui.vui_hrd_parameters_present_flag > 0) {
					// The VUI form of HRD always carries the common information, so
					// commonInfPresentFlag is passed as 1.
					vui.hrd_parameters = processHrdParameters (1, sps_max_sub_layers_minus1, bs);
				}
			}

			vui.bitstream_restriction_flag = (byte)bs.getBits (1);
			// Restriction fields are read only when the flag is set; otherwise they are not
			// written here.
			if (vui.bitstream_restriction_flag > 0) {
				vui.tiles_fixed_structure_flag = (byte)bs.getBits (1);
				vui.motion_vectors_over_pic_boundaries_flag = (byte)bs.getBits (1);
				vui.restricted_ref_pic_lists_flag = (byte)bs.getBits (1);
				vui.min_spatial_segmentation_idc = bs.getGolombU ();
				vui.max_bytes_per_pic_denom = bs.getGolombU ();
				vui.max_bits_per_min_cu_denom = bs.getGolombU ();
				vui.log2_max_mv_length_horizontal = bs.getGolombU ();
				vui.log2_max_mv_length_vertical = bs.getGolombU ();
			}

			return vui;
		}

		/// <summary>
		/// Parses scaling list data over four size ids. Each matrix is either predicted from
		/// another matrix (one delta value) or carries explicit coefficients, plus a DC value for
		/// the two largest sizes.
		/// </summary>
		ScalingListData processScalingListData (CQBitstreamReader bs) {
			ScalingListData data = new ScalingListData ();
			data.scaling_list_pred_mode_flag = new byte[4][];
			data.scaling_list_pred_matrix_id_delta = new uint[4][];
			data.scaling_list_dc_coef_minus8 = new uint[2][];
			data.scaling_list_delta_coef = new uint[4][][];

			for (int sizeId = 0; sizeId < 4; sizeId++) {
				// Size id 3 has only 2 matrices; sizes 0 to 2 have 6 each, and the matrixId loop
				// below uses the same counts.
				if (sizeId == 3) {
					data.scaling_list_pred_mode_flag [sizeId] = new byte[2];
					data.scaling_list_pred_matrix_id_delta [sizeId] = new uint[2];
					data.scaling_list_dc_coef_minus8 [sizeId - 2] = new uint[2];
					data.scaling_list_delta_coef [sizeId] = new uint[2][];

				} else {
					data.scaling_list_pred_mode_flag [sizeId] = new byte[6];
					data.scaling_list_pred_matrix_id_delta [sizeId] = new uint[6];

					data.scaling_list_delta_coef [sizeId] = new uint[6][];

					// DC values exist only for size ids 2 and 3 and are stored at sizeId - 2, so
					// index 0 holds 6 slots and index 1 holds 2.
					if (sizeId >= 2)
						data.scaling_list_dc_coef_minus8 [sizeId - 2] = new uint[6];


				}

				for (int matrixId = 0; matrixId < ((sizeId == 3) ? 2 : 6); matrixId++) {
					data.scaling_list_pred_mode_flag [sizeId] [matrixId] = (byte)bs.getBits (1);
					// A zero pred-mode flag means only the matrix id delta is read, and the
					// coefficient array for that matrix stays null.
					if (data.scaling_list_pred_mode_flag [sizeId] [matrixId] <= 0) {
						data.scaling_list_pred_matrix_id_delta [sizeId] [matrixId] = bs.getGolombU ();
					} else {
						// coefNum is 16 for sizeId 0 (1 << 4) and 64 for sizeIds 1 to 3, since 1
						// << 6, 1 << 8 and 1 << 10 are all capped at 64.
						int coefNum = Math.Min (64, (1 << (4 + (sizeId << 1))));
						if (sizeId > 1) {
							data.scaling_list_dc_coef_minus8 [sizeId - 2] [matrixId] = (uint)bs.getGolombS ();
						}
						data.scaling_list_delta_coef [sizeId] [matrixId] = new uint[coefNum];
						for (int i = 0; i < coefNum; i++) {
							data.scaling_list_delta_coef [sizeId] [matrixId] [i] = (uint)bs.getGolombS ();
						}
					}
				}
			}

			return data;
		}

		/// <summary>
		/// Reads the VPS body that follows the NAL header into the VPS property. It includes the
		/// shared profile/tier/level block, sub-layer ordering data, layer sets and optional timing
		/// and HRD data.
		/// </summary>
		void ParseVPS (CQBitstreamReader bs) {
			VPS.vps_video_parameter_set_id = (byte)bs.getBits (4);
			// These 2 bits are read and discarded to keep the reader aligned.
			bs.getBits (2);
			VPS.vps_max_layers_minus1 = (byte)bs.getBits (6);
			VPS.vps_max_sub_layers_minus1 = (byte)bs.getBits (3);
			VPS.vps_temporal_id_nesting_flag = (byte)bs.getBits (1);
			// These 16 bits are read and discarded to keep the reader aligned before the profile
			// block.
			bs.getBits (16);
			VPS.profile_tier_level = Parse_ProfileTierLevel (VPS.vps_max_sub_layers_minus1, bs);
			VPS.vps_sub_layer_ordering_info_present_flag = (byte)bs.getBits (1);
			VPS.vps_max_dec_pic_buffering_minus1 = new uint[VPS.vps_max_sub_layers_minus1 + 1];
			VPS.vps_max_num_reorder_pics = new uint[VPS.vps_max_sub_layers_minus1 + 1];
			VPS.vps_max_latency_increase_plus1 = new uint[VPS.vps_max_sub_layers_minus1 + 1];

			// Same pattern as the SPS: with the flag 0, only the last sub-layer index is read and
			// the rest stay zero.
			for (int i = ((VPS.vps_sub_layer_ordering_info_present_flag > 0) ? 0 : VPS.vps_max_sub_layers_minus1); i <= VPS.vps_max_sub_layers_minus1; i++) {
				VPS.vps_max_dec_pic_buffering_minus1 [i] = bs.getGolombU (); 
				VPS.vps_max_num_reorder_pics [i] = bs.getGolombU (); 
				VPS.vps_max_latency_increase_plus1 [i] = bs.getGolombU (); 
			}

			VPS.vps_max_layer_id = (byte)bs.getBits (6);
			VPS.vps_num_layer_sets_minus1 = bs.getGolombU ();
			// The count is capped at 1024 layer sets, which also bounds the jagged array allocated
			// next.
			if (VPS.vps_num_layer_sets_minus1 > 1023)
				throw new Exception ("VPS: vps_num_layer_sets_minus1 > 1023");
			VPS.layer_id_included_flag = new byte[VPS.vps_num_layer_sets_minus1 + 1][];
			// Row 0 is never filled and stays null; rows 1 and up each get vps_max_layer_id + 1
			// flags. For example, max layer id 0 with 2 as the minus1 count reads one flag into
			// each of rows 1 and 2.
			for (int i = 1; i <= VPS.vps_num_layer_sets_minus1; i++) {
				VPS.layer_id_included_flag [i] = new byte[VPS.vps_max_layer_id + 1];
				for (int j = 0; j <= VPS.vps_max_layer_id; j++) {
					VPS.layer_id_included_flag [i] [j] = (byte)bs.getBits (1);
				}
			}

			VPS.vps_timing_info_present_flag = (byte)bs.getBits (1);
			if (VPS.vps_timing_info_present_flag > 0) {
				VPS.vps_num_units_in_tick = bs.getBits (32);
				VPS.vps_time_scale = bs.getBits (32);
				VPS.vps_poc_proportional_to_timing_flag = (byte)bs.getBits (1);
				if (VPS.vps_poc_proportional_to_timing_flag > 0) {
					VPS.vps_num_ticks_poc_diff_one_minus1 = bs.getGolombU ();
				}
				VPS.vps_num_hrd_parameters = bs.getGolombU ();
				// There can be no more HRD sets than layer sets; for example, 2 as
				// vps_num_layer_sets_minus1 allows at most 3.
				if (VPS.vps_num_hrd_parameters > VPS.vps_num_layer_sets_minus1 + 1)
					throw new Exception ("VPS: vps_num_hrd_parameters > vps_num_layer_sets_minus1 + 1");
				if (VPS.vps_num_hrd_parameters > 0) {
					VPS.hrd_layer_set_idx = new uint[VPS.vps_num_hrd_parameters];
					VPS.cprms_present_flag = new byte[VPS.vps_num_hrd_parameters];
					// The first HRD set always carries common information, so its flag is fixed to
					// 1 and only later sets read it.
					VPS.cprms_present_flag [0] = 1;
					for (int i = 0; i < VPS.vps_num_hrd_parameters; i++) {
						VPS.hrd_layer_set_idx [i] = bs.getGolombU ();
						if (i > 0) {
							VPS.cprms_present_flag [i] = (byte)bs.getBits (1);
						}
						VPS.hrd_parameters.Add (processHrdParameters (VPS.cprms_present_flag [i], VPS.vps_max_sub_layers_minus1, bs));
					}
				}
			}

			VPS.vps_extension_flag = (byte)bs.getBits (1);
		}

		/// <summary>
		/// Parses one HRD structure. Common NAL/VCL information is read only when
		/// commonInfPresentFlag is set, then per-sub-layer picture rate, delay and CPB data follow,
		/// with sub-layer HRD blocks for NAL and VCL as flagged.
		/// </summary>
		HrdParameters processHrdParameters (byte commonInfPresentFlag, int maxNumSubLayersMinus1, CQBitstreamReader bs) {
			var parameters = new HrdParameters ();

			// When common information is absent, both HRD kinds stay off, so no sub-layer HRD
			// blocks are read for this structure.
			parameters.nal_hrd_parameters_present_flag = 0;
			parameters.vcl_hrd_parameters_present_flag = 0;
			parameters.sub_pic_hrd_params_present_flag = 0;
			parameters.sub_pic_cpb_params_in_pic_timing_sei_flag = 0;
			if (commonInfPresentFlag > 0) {
				parameters.nal_hrd_parameters_present_flag = (byte)bs.getBits (1);
				parameters.vcl_hrd_parameters_present_flag = (byte)bs.getBits (1);

				if (parameters.nal_hrd_parameters_present_flag > 0 ||
				    parameters.vcl_hrd_parameters_present_flag > 0) {
					parameters.sub_pic_hrd_params_present_flag = (byte)bs.getBits (1);

					// Sub-picture timing lengths follow only when sub_pic_hrd_params_present_flag
					// is set; they are read before the bit rate and CPB scales.
					if (parameters.sub_pic_hrd_params_present_flag > 0) {
						parameters.tick_divisor_minus2 = (byte)bs.getBits (8);
						parameters.du_cpb_removal_delay_increment_length_minus1 = (byte)bs.getBits (5);
						parameters.sub_pic_cpb_params_in_pic_timing_sei_flag = (byte)bs.getBits (1);
						parameters.dpb_output_delay_du_length_minus1 = (byte)bs.getBits (5);

					}

					parameters.bit_rate_scale = (byte)bs.getBits (4);
					parameters.cpb_size_scale = (byte)bs.getBits (4);
					if (parameters.sub_pic_hrd_params_present_flag > 0) {
						parameters.cpb_size_du_scale = (byte)bs.getBits (4);
					}

					parameters.initial_cpb_removal_delay_length_minus1 = (byte)bs.getBits (5);
					parameters.au_cpb_removal_delay_length_minus1 = (byte)bs.getBits (5);
					parameters.dpb_output_delay_length_minus1 = (byte)bs.getBits (5);
				}
			}

			// Each per-sub-layer array holds maxNumSubLayersMinus1 + 1 entries, which is one per
			// index of the loop below.
			parameters.fixed_pic_rate_general_flag = new byte[maxNumSubLayersMinus1 + 1];
			parameters.fixed_pic_rate_within_cvs_flag = new byte[maxNumSubLayersMinus1 + 1];
			parameters.elemental_duration_in_tc_minus1 = new uint[maxNumSubLayersMinus1 + 1];
			parameters.low_delay_hrd_flag = new byte[maxNumSubLayersMinus1 + 1];
			parameters.cpb_cnt_minus1 = new uint[maxNumSubLayersMinus1 + 1];

			if (parameters.nal_hrd_parameters_present_flag > 0) {
				parameters.nal_sub_layer_hrd_parameters = new SubLayerHrdParameters[maxNumSubLayersMinus1 + 1];
			}

			if (parameters.vcl_hrd_parameters_present_flag > 0) {
				parameters.vcl_sub_layer_hrd_parameters = new SubLayerHrdParameters[maxNumSubLayersMinus1 + 1];
			}
			for (int i = 0; i <= maxNumSubLayersMinus1; i++) {
				parameters.fixed_pic_rate_general_flag [i] = (byte)bs.getBits (1);

				// A set general flag implies the within-CVS flag is 1 without reading it; only a
				// zero general flag reads the within-CVS bit.
				if (parameters.fixed_pic_rate_general_flag [i] > 0) {
					parameters.fixed_pic_rate_within_cvs_flag [i] = 1;
				}
				if (parameters.fixed_pic_rate_general_flag [i] <= 0) {
					parameters.fixed_pic_rate_within_cvs_flag [i] = (byte)bs.getBits (1);
				}

				// Exactly one of elemental duration or the low-delay flag is read; the other keeps
				// its zero array default.
				if (parameters.fixed_pic_rate_within_cvs_flag [i] > 0) {
					parameters.elemental_duration_in_tc_minus1 [i] = bs.getGolombU ();
				} else {
					parameters.low_delay_hrd_flag [i] = (byte)bs.getBits (1);
				}


				// A low-delay sub-layer reads no CPB count and keeps 0, so the sub-layer blocks
				// below then read a single entry.
				if (parameters.low_delay_hrd_flag [i] <= 0) {
					parameters.cpb_cnt_minus1 [i] = bs.getGolombU ();
					if (parameters.cpb_cnt_minus1 [i] > 31)
						throw new Exception ("HrdParameters: cpb_cnt_minus1 > 31");
				}

				// NAL and VCL blocks are read in this order, each sized by the same CPB count.
				if (parameters.nal_hrd_parameters_present_flag > 0) {
					parameters.nal_sub_layer_hrd_parameters [i] = processSubLayerHrdParameters (
						parameters.sub_pic_hrd_params_present_flag, parameters.cpb_cnt_minus1 [i], bs);
				}
				if (parameters.vcl_hrd_parameters_present_flag > 0) {
					parameters.vcl_sub_layer_hrd_parameters [i] = processSubLayerHrdParameters (
						parameters.sub_pic_hrd_params_present_flag, parameters.cpb_cnt_minus1 [i], bs);
				}
			}

			return parameters;
		}

		/// <summary>
		/// Reads CpbCnt + 1 entries of bit rate, CPB size and CBR flag; for example CpbCnt 0 reads
		/// one entry.
		/// </summary>
		SubLayerHrdParameters processSubLayerHrdParameters (byte sub_pic_hrd_params_present_flag, uint CpbCnt, CQBitstreamReader bs) {
			SubLayerHrdParameters parameters = new SubLayerHrdParameters ();

			parameters.bit_rate_value_minus1 = new uint[CpbCnt + 1];
			parameters.cpb_size_value_minus1 = new uint[CpbCnt + 1];
			parameters.cpb_size_du_value_minus1 = new uint[CpbCnt + 1];
			parameters.bit_rate_du_value_minus1 = new uint[CpbCnt + 1];
			parameters.cbr_flag = new byte[CpbCnt + 1];
			for (int i = 0; i <= CpbCnt; i++) {
				parameters.bit_rate_value_minus1 [i] = bs.getGolombU ();
				parameters.cpb_size_value_minus1 [i] = bs.getGolombU ();
				// Decoding-unit size and rate values are read only with sub-picture HRD; otherwise
				// these slots stay 0.
				if (sub_pic_hrd_params_present_flag > 0) {
					parameters.cpb_size_du_value_minus1 [i] = bs.getGolombU ();
					parameters.bit_rate_du_value_minus1 [i] = bs.getGolombU ();
				}
				parameters.cbr_flag [i] = (byte)bs.getBits (1);
			}


			return parameters;
		}


		/// <summary>
		/// Parses the profile, tier and level block shared by VPS and SPS. General fields come
		/// first, then per-sub-layer presence flags padded to a fixed width, then the optional
		/// per-sub-layer profile and level data.
		/// </summary>
		public ProfileTierLevel Parse_ProfileTierLevel (byte max_sub_layers_minus1, CQBitstreamReader bs) {
			ProfileTierLevel MTier = new ProfileTierLevel ();
			MTier.general_profile_space = (byte)bs.getBits (2);
			MTier.general_tier_flag = (byte)bs.getBits (1);
			MTier.general_profile_idc = (byte)bs.getBits (5);
			// general_profile_compatibility_flag must already have at least 32 slots when this
			// loop runs, since it is indexed without allocating.
			for (int i = 0; i < 32; i++) {
				MTier.general_profile_compatibility_flag [i] = (byte)bs.getBits (1);
			}

			MTier.general_progressive_source_flag = (byte)bs.getBits (1);
			MTier.general_interlaced_source_flag = (byte)bs.getBits (1);
			MTier.general_non_packed_constraint_flag = (byte)bs.getBits (1);
			MTier.general_frame_only_constraint_flag = (byte)bs.getBits (1);

			// Skips 44 bits (32 + 12) after the four source and constraint flags, then reads the
			// 8-bit general level.
			bs.getBits (32);
			bs.getBits (12);
			MTier.general_level_idc = (byte)bs.getBits (8);

			// Each sub-layer below the highest gets one profile flag and one level flag; with
			// max_sub_layers_minus1 = 0 these arrays are empty.
			MTier.sub_layer_profile_present_flag = new byte[max_sub_layers_minus1];
			MTier.sub_layer_level_present_flag = new byte[max_sub_layers_minus1];
			for (int i = 0; i < max_sub_layers_minus1; i++) {
				MTier.sub_layer_profile_present_flag [i] = (byte)bs.getBits (1);
				MTier.sub_layer_level_present_flag [i] = (byte)bs.getBits (1);
			}

			// Pads the flag block to 16 bits. For example, max_sub_layers_minus1 = 2 reads 2 flag
			// pairs (4 bits) here, then 2-bit reads for i = 2 to 7 (12 bits), giving 16 in all.
			if (max_sub_layers_minus1 > 0) {
				for (int i = max_sub_layers_minus1; i < 8; i++) {
					bs.getBits (2);
				}

			}
			MTier.sub_layer_profile_space = new byte[max_sub_layers_minus1];
			MTier.sub_layer_tier_flag = new byte[max_sub_layers_minus1];
			MTier.sub_layer_profile_idc = new byte[max_sub_layers_minus1];
			MTier.sub_layer_profile_compatibility_flag = new byte[max_sub_layers_minus1][];
			MTier.sub_layer_progressive_source_flag = new byte[max_sub_layers_minus1];
			MTier.sub_layer_interlaced_source_flag = new byte[max_sub_layers_minus1];
			MTier.sub_layer_non_packed_constraint_flag = new byte[max_sub_layers_minus1];
			MTier.sub_layer_frame_only_constraint_flag = new byte[max_sub_layers_minus1];
			MTier.sub_layer_level_idc = new byte[max_sub_layers_minus1];
			// Profile data, when present, is read before level data for the same sub-layer, which
			// keeps the fields in stream order.
			for (int i = 0; i < max_sub_layers_minus1; i++) {
				if (MTier.sub_layer_profile_present_flag [i] > 0) {
					MTier.sub_layer_profile_space [i] = (byte)bs.getBits (2);
					MTier.sub_layer_tier_flag [i] = (byte)bs.getBits (1);
					MTier.sub_layer_profile_idc [i] = (byte)bs.getBits (5);
					MTier.sub_layer_profile_compatibility_flag [i] = new byte[32];
					for (int j = 0; j < 32; j++) {
						MTier.sub_layer_profile_compatibility_flag [i] [j] = (byte)bs.getBits (1);
					}
					MTier.sub_layer_progressive_source_flag [i] = (byte)bs.getBits (1);
					MTier.sub_layer_interlaced_source_flag [i] = (byte)bs.getBits (1);
					MTier.sub_layer_non_packed_constraint_flag [i] = (byte)bs.getBits (1);
					MTier.sub_layer_frame_only_constraint_flag [i] = (byte)bs.getBits (1);
					// These 44 bits are skipped the same way as in the general profile.
					bs.getBits (32);
					bs.getBits (12);
				}
				if (MTier.sub_layer_level_present_flag [i] > 0) {
					MTier.sub_layer_level_idc [i] = (byte)bs.getBits (8);
				} else {
					// A sub-layer without its own level is given 1 here instead of being left at
					// 0.
					MTier.sub_layer_level_idc [i] = 1;
				}
			}

			return MTier;
		}
	}

	/// <summary>
	/// Holds scaling list syntax filled by processScalingListData, indexed first by size id and
	/// then by matrix id. Delta coefficient arrays are null for matrices that were predicted.
	/// </summary>
	public class ScalingListData
	{
		public byte[][] scaling_list_pred_mode_flag;//[4][];
		public uint[][] scaling_list_pred_matrix_id_delta;//[4][];
		/// <summary>
		/// Indexed by sizeId - 2, so entry 0 is size id 2 and entry 1 is size id 3.
		/// </summary>
		public uint[][] scaling_list_dc_coef_minus8;// [2][];
		public uint[][][] scaling_list_delta_coef;// [4][][];

		public ScalingListData ()
		{
		}
	}
}
