/*
 * Defines a raw image buffer pointer with its width, height and low-level properties embedded
 * inline.
 */
using System;

namespace EagleEyesPlayback_Interop.SDK
{
    public struct _tagAVCPB_RAWIMAGE_PROPERTIES
    {
        public IntPtr pbRawImageBuff;
        public Int32 nImageWidth;
        public Int32 nImageHeight;
        public _tagAVCPB_RAWIMAGE_LL_PROPERTIES Avcpbrawillprops;
    };
}
