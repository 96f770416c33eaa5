/*
 * A COM event interface that delivers a decoded image as an ImageInfo passed by reference.
 */
using System;
using System.Runtime.InteropServices;

namespace Domination
{
	[Guid("7D735186-7E9A-42ad-8A91-0C7DB1EAC43B"),
	ComVisible(true)]
	public interface IDecoderEvents
	{
		void ImageDecoded(ref ImageInfo imageInfo);
	}
}
