/*
 * Defines the native playback status embedded in the raw image properties. Only the play mode and
 * time are public.
 */
using System;
using System.Runtime.InteropServices;

namespace EagleEyesPlayback_Interop.SDK
{
    public struct _tagPLAYBACK_STATUS
    {
        [MarshalAs(UnmanagedType.U1)]
        private Byte bFlag;
        [MarshalAs(UnmanagedType.U1)]
        public Byte bPlayMode;
        [MarshalAs(UnmanagedType.U1)]
        private Byte bFuncMask;
        [MarshalAs(UnmanagedType.U1)]
        private Byte bReserve;
        /// <summary>
        /// This is 16 bytes inline. The private fields still set where dwSize and time land.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        private Byte[] bDisplayCH;
        [MarshalAs(UnmanagedType.U4)]
        private UInt32 dwSize;
        public SYSTEMTIME time;
    };
}
