/*
 * Explicit codes from 0 through 8. Each is passed with a ServerState to ServerStateChangedHandler
 * to say what happened.
 */
using System.Runtime.InteropServices;

namespace Domination
{
    [ComVisible(true), Guid("0A38BE2D-A3EC-427b-B69E-C54A0721ED67")]
    public enum ServerAction : int
    {
        Create=0, Remove=1, SettingChanged=2, Found=3,
        ConnectionStart=4,ConnectionComplete=5,ConnectionLost=6, 
        Disconnect = 7, PlayerConnected = 8
    }
}
