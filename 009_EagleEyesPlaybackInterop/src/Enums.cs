/*
 * Defines the playback modes (Play 0, Pause 1, Stop 2) and the two directions (Forward 0, Rewind
 * 1).
 */
namespace EagleEyesPlayback_Interop
{
    public enum PlayModes
    {
        Play,
        Pause,
        Stop,
    }

    public enum Orientations
    {
        Forward,
        Rewind,
    }
}
