/*
 * COM-visible record of one chunk of video data from a camera. It holds the bytes as a SAFEARRAY,
 * a separate dataSize, a timestamp and a VideoDataType code.
 */
using System.Runtime.InteropServices;

namespace Domination
{
    [ComVisible(true), Guid("D09280B4-219D-44ac-9C03-B86052475EC6")]
    public struct VideoDataInfo
    {
        public HOST camHost;
        public int camIndex;
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.SafeArray)]
        public byte[] data;
        public int dataSize;
        public long time;
        public VideoDataType dataTypeCode;
    }
}
