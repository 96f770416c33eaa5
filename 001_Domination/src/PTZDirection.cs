/*
 * Gives fixed integer codes to eight pan-tilt directions. No member has the value 0 or 5.
 */
using System.Runtime.InteropServices;

namespace Domination
{
    [ComVisible(true), Guid("2EDCD8F1-D6E6-4526-BE2E-1CBA37310E29")]
    public enum PtzDirection : int
    {
        Down = 2, DownRight = 3, Right = 6, UpRight = 9,
        Up = 8, UpLeft = 7, Left = 4, DownLeft = 1
    }
}
