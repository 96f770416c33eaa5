/*
 * A COM event interface that reports a decoded image as an ImageInfo2 passed by reference.
 */
using System;
using System.Runtime.InteropServices;

namespace Domination
{
	[Guid("DC3F3BEE-9FDA-4ac3-9C68-0ADA6976CA18"),
	ComVisible(true)]
	public interface IDecoder2Events
	{
		void ImageDecoded2(ref ImageInfo2 imageInfo);
	}
}
