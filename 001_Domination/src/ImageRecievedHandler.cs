/*
 * Callbacks receive frame structs by ref, which avoids copying them on each call.
 */
namespace Domination
{
    public delegate void ImageRecievedHandler(ref ImageInfo imageInfo);
    public delegate void ImageRecievedHandler2(ref ImageInfo2 imageInfo);
}
