/*
 * Members are numbered implicitly from 0, so reordering them changes their COM values.
 */
using System.Runtime.InteropServices;

namespace Domination
{
    [ComVisible(true), Guid("AFCA0AE1-25E6-4ae2-8DB2-9C6EA5700B4B")]
    public enum PanelClass
    {
        _table,
        _15,
        _17,
        _34,
        _28,
        _1C
    }
}
