/*
 * Numbered implicitly from 0 in order, from Back through Forward, which puts Stop at 3 in the
 * middle.
 */
using System.Runtime.InteropServices;

namespace Domination
{
    [ComVisible(true), Guid("EFFD5091-27D1-4bdf-AC87-5622D2AF7BA2")]
    public enum PlayMode
    {
        Back,
        BackSkipTime,
        BackOneFrame,
        Stop,
        ForwardOneFrame,
        ForwardSkipTime,
        Forward
    }
}
