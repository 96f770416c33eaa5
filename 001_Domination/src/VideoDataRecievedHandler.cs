/*
 * The handler takes VideoDataInfo by ref, so the struct is not copied.
 */
namespace Domination
{
    public delegate void VideoDataRecievedHandler(ref VideoDataInfo videoDataInfo);
}
