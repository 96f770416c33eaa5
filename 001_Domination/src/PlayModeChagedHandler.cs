/*
 * Callback signature that receives the new PlayMode value.
 */
namespace Domination
{
    public delegate void PlayModeChagedHandler(PlayMode playMode);
}
