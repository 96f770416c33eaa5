/*
 * Sparse, explicit codes for kinds of video data. A cast from an unlisted code such as 22 gives an
 * unnamed value, not an error.
 */
using System.Runtime.InteropServices;

namespace Domination
{
    [ComVisible(true), Guid("223FE0C0-68EE-4e3a-B1B9-ED1816D9C8D1")]
    public enum VideoDataType:int
    {
        modJpeg=4, stdJpeg=13, IFrame=20, DeltaFrame=21, 
        ArecontIFrame = 27, ArecontDeltaFrame = 28,
        DahuaIFrame =29, DahuaDeltaFrame=30, DahuaInvertedIFrame=32,
        DahuaIFrameNew = 35,DahuaDeltaFrameNew=36
    }
}
