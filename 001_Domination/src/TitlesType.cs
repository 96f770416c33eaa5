/*
 * Bit flags that can be combined: All is 7, and Name|Date gives 5.
 */
using System.Runtime.InteropServices;

namespace Domination
{
    [ComVisible(true), Guid("3284086C-ABBA-4268-BE8A-EFA03720CE05"), System.Flags]
    public enum TitlesType:int
    {
        None =0,Name=1,Time=2,Date=4,All=7
    }
}
