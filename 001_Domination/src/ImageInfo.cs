/*
 * Defines two COM-visible frame records that carry a decoded image's bytes, size, color model and
 * timestamps, together with its source camera. ImageInfo2 repeats every ImageInfo field and adds
 * recieveTime and pitch.
 */
using System.Runtime.InteropServices;

namespace Domination
{
    [ComVisible(true), Guid("D078E6A0-8684-4fd2-81F1-FB7D2B4C03CD")]
    public struct ImageInfo
    {
        public HOST camHost;
        public int camIndex;

        /// <summary>
        /// SafeArray marshalling hands the bytes to COM as a SAFEARRAY rather than as a raw
        /// pointer.
        /// </summary>
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.SafeArray)]
        public byte[] data;

        public int width;
        public int height;
        public ColorModel colorModel;
        public long time;
        public long decoderTime;
    }


    [Guid("E982E3D4-BED7-4ec7-8D0C-153A6648E631"), ComVisible(true)]
    public  struct ImageInfo2
    {
        public HOST camHost;
        public int camIndex;

        [MarshalAs(UnmanagedType.SafeArray)]
        public byte[] data;

        public int width;
        public int height;
        public ColorModel colorModel;
        public long time;
        public long decoderTime;
        public long recieveTime;
        public int pitch;
    }
}
