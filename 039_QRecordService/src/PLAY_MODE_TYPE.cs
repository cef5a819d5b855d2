/*
 * Playback modes as explicit int codes 0 to 19, covering fast-forward, rewind and slow speeds,
 * stepping, pause, event and skip.
 */
namespace QRecordService
{
    public enum PLAY_MODE_TYPE : int
    {
        PLAY_MODE_END = 0,
        PLAY_MODE_NORMAL = 1,
        PLAY_MODE_PAUSE = 2,
        PLAY_MODE_STEP_FF = 3,
        PLAY_MODE_STEP_REW = 4,
        PLAY_MODE_EVENT = 5,
        PLAY_MODE_FF_4X = 6,
        PLAY_MODE_FF_8X = 7,
        PLAY_MODE_FF_16X = 8,
        PLAY_MODE_FF_32X = 9,
        PLAY_MODE_SLOW_4X = 10,
        PLAY_MODE_SLOW_8X = 11,
        PLAY_MODE_REW_4X = 12,
        PLAY_MODE_REW_8X = 13,
        PLAY_MODE_REW_16X = 14,
        PLAY_MODE_REW_32X = 15,
        /// <summary>
        /// The 2x modes come after the 32x modes (16 to 18), so speed order cannot be inferred by
        /// comparing values.
        /// </summary>
        PLAY_MODE_SLOW_2X = 16,
        PLAY_MODE_FF_2X = 17,
        PLAY_MODE_REW_2X = 18,
        PLAY_MODE_SKIP = 19,
    }
}
