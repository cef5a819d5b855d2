namespace JalbeRen.MP4.hvcC
{
	/// <summary>
	/// HEVC NAL unit types of the parameter sets (the 6-bit field after the forbidden zero bit).
	/// </summary>
	public enum NALUnitType
	{
		NAL_VPS = 32,
		NAL_SPS = 33,
		NAL_PPS = 34,
	}
}
