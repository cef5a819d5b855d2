/*
 * Holds parsed H.265 profile_tier_level and short-term reference picture set syntax elements as
 * plain properties with no parsing logic, named after the H.265 syntax elements.
 */
using System;

namespace JalbeRen.MP4.hvcC
{
	public class ProfileTierLevel
	{
		public ProfileTierLevel()
		{
			// Sized for the 32 general profile compatibility flags H.265 defines; every sub-layer
			// array below is left null for the code that fills this object to allocate.
			general_profile_compatibility_flag = new byte[32];
		}
		public byte   general_profile_space { get; set; }
		public byte   general_tier_flag { get; set; }
		public byte   general_profile_idc { get; set; }
		public byte[] general_profile_compatibility_flag { get; set; }
		public byte   general_progressive_source_flag { get; set; }
		public byte   general_interlaced_source_flag { get; set; }
		public byte   general_non_packed_constraint_flag { get; set; }
		public byte   general_frame_only_constraint_flag { get; set; }
		public byte   general_level_idc { get; set; }
		public byte[] sub_layer_profile_present_flag { get; set; }
		public byte[] sub_layer_level_present_flag { get; set; }
		public byte[] sub_layer_profile_space { get; set; }
		public byte[] sub_layer_tier_flag { get; set; }
		public byte[] sub_layer_profile_idc { get; set; }
		/// <summary>
		/// Jagged per sub-layer, mirroring general_profile_compatibility_flag for each sub-layer.
		/// </summary>
		public byte[][] sub_layer_profile_compatibility_flag { get; set; }
		public byte[] sub_layer_progressive_source_flag { get; set; }
		public byte[] sub_layer_interlaced_source_flag { get; set; }
		public byte[] sub_layer_non_packed_constraint_flag { get; set; }
		public byte[] sub_layer_frame_only_constraint_flag { get; set; }
		public byte[] sub_layer_level_idc { get; set; }
	};

	public class ShortTermRefPicSet
	{
		/// <summary>
		/// In H.265 this flag chooses the layout: when set, the set is predicted from an earlier
		/// one through the delta and use flags; otherwise the negative and positive picture lists
		/// below are coded directly.
		/// </summary>
		public byte inter_ref_pic_set_prediction_flag { get; set; }
		public UInt32     delta_idx_minus1 { get; set; }
		public byte delta_rps_sign { get; set; }
		public UInt32     abs_delta_rps_minus1 { get; set; }
		public byte[] used_by_curr_pic_flag { get; set; }
		public byte[] use_delta_flag { get; set; }
		public UInt32 num_negative_pics { get; set; }
		public UInt32 num_positive_pics { get; set; }
		/// <summary>
		/// Stored minus one, so 0 means a picture order count distance of 1 from the previous
		/// entry.
		/// </summary>
		public UInt32[] delta_poc_s0_minus1 { get; set; }
		public byte[] used_by_curr_pic_s0_flag { get; set; }
		public UInt32[] delta_poc_s1_minus1 { get; set; }
		public byte[] used_by_curr_pic_s1_flag { get; set; }
	}

}
