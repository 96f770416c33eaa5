/*
 * Callback signature that reports one playback time as a long.
 */
namespace Domination
{
    public delegate void PlayTimeChagedHandler(long time);
}
