/*
 * A COM-visible dual interface whose single method takes a VideoDataInfo to decode.
 */
using System;
using System.Runtime.InteropServices;

namespace Domination
{
	[ComVisible(true),
	InterfaceType(ComInterfaceType.InterfaceIsDual),
	Guid("A215D7F1-B8C1-4e3f-87A7-144990A41FE3")]
	public interface IDecoder
	{
		void Decode(VideoDataInfo videoDataInfo);
	}
}
