/*
 * A COM dual interface that decodes VideoDataInfo and tears down decoders, either all of one host
 * named by a string, or one camera's.
 */
using System;
using System.Runtime.InteropServices;

namespace Domination
{
	/// <summary>
	/// Декодер видеопотока.
	/// </summary>
	[ComVisible(true),
	InterfaceType(ComInterfaceType.InterfaceIsDual),
	Guid("A0329E89-972B-4969-A2A2-386B810A0BCB")]
	public interface IDecoder2
	{		
		void Decode(VideoDataInfo videoDataInfo);
		void DestroyDecoders(string host);
		void DestroyDecoder(string host, int camIndex);
	}
}
