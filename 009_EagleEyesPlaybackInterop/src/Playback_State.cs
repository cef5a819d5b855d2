/*
 * Defines the native layout of a playback state record. Its four values match the parameters of
 * the video frame callback.
 */
using System;
using System.Runtime.InteropServices;

namespace EagleEyesPlayback_Interop
{
    public struct Playback_State
    {
        [MarshalAs(UnmanagedType.I4)]
        public int speed;

        [MarshalAs(UnmanagedType.I4)]
        public int orientation;

        [MarshalAs(UnmanagedType.I4)]
        public int playmode;

        /// <summary>
        /// Bool is the 4-byte Win32 BOOL, not a one-byte value.
        /// </summary>
        [MarshalAs(UnmanagedType.Bool)]
        public Boolean canplay;

        [MarshalAs(UnmanagedType.I4)]
        public int lasterror;
    }
}
