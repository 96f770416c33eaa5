/*
 * Integer command codes from 0 to 10. Each value is set explicitly, so member order does not
 * affect it.
 */
using System.Runtime.InteropServices;

namespace Domination
{
    [ComVisible(true), Guid("F77F10BA-623E-4666-B978-45930D3703EA")]
    public enum PTZProtocolMenuCommands : int
    {
        STOP=0,
        ON=1,
        OFF=2,
        ON_OFF=3,
        UP=4,
        RIGHT=5,
        DOWN=6,
        LEFT=7,
        SET=8,
        RET=9,
        SUBMENU2=10            
    }    
}
