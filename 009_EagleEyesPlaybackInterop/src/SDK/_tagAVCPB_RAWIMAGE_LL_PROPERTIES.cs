/*
 * Defines the native low-level properties attached to a raw image. They include load and play
 * percentages, server, client and total times, and an embedded playback status. Most fields are
 * private and unused, but they still take space in the marshalled layout.
 */
using System;
using System.Runtime.InteropServices;

namespace EagleEyesPlayback_Interop.SDK
{
    public struct _tagAVCPB_RAWIMAGE_LL_PROPERTIES
    {
        [MarshalAs(UnmanagedType.U1)]
        public Byte bDVRLoadPercent;
        [MarshalAs(UnmanagedType.U1)]
        public Byte bPlayPercent;
        /// <summary>
        /// Private fields like this one must stay in order and keep their size. Removing one would
        /// shift stServerTime and every field after it to the wrong offset.
        /// </summary>
        [MarshalAs(UnmanagedType.U1)]
        private Byte bServerTimeFlag;
        [MarshalAs(UnmanagedType.U1)]
        private Byte bClientTimeFlag;
        [MarshalAs(UnmanagedType.U1)]
        private Byte bVideoMode;
        [MarshalAs(UnmanagedType.U1)]
        private Byte bVideoRes;
        [MarshalAs(UnmanagedType.U1)]
        private Byte bSubChannel;
        [MarshalAs(UnmanagedType.U1)]
        private Byte bDeinterlaceStatus;
        [MarshalAs(UnmanagedType.U4)]
        private UInt32 dwFrameIndex;
        public SYSTEMTIME stServerTime;
        public SYSTEMTIME stClientTime;
        public SYSTEMTIME stTotalTime;
        /// <summary>
        /// ByValArray puts 260 and 768 elements inline, so these arrays must be exactly that length
        /// when marshalled.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 260)]
        private char[] chPlayFile;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 768)]
        private char[] chChannelTitle;
        private Byte bTriggerBits;
        public _tagPLAYBACK_STATUS stPlaybackStatus;
        private Byte bFrameCutBitOn;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        private Byte[] abFrameCutBit;
        private UInt16 wFileHeaderMiscInfo;

    };
}
