/*
 * Numbers the kinds of objects, with -1 for unknown. No member has the value 3, so a cast from 3
 * yields an unnamed value.
 */
using System.Runtime.InteropServices;

namespace Domination
{
    [ComVisible(true), Guid("C3D25936-041F-49d4-9BAD-AEE82438CF9F")]
    public enum ObjectType : int
    {
        Unkown = -1,
        Server = 0,
        Video = 1,
        Audio =2,
        Storage = 4,
        NVR=5,
        ioDevices=6,
        Contact=7,
        Adam=8,
        Vers=9,
        ShlafesGroup=10,
        Shlafe=11,
        AdamInPins=12,
        AdamOutPins=13,
        InPin=14,
        OutPin=15,
        Log=16
    }    
}
