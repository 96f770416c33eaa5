/*
 * The same decoding contract as IDecoder2, but hosts are identified by HOST instead of a string,
 * and an explicit Dispose method is added.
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
	Guid("9481B6D9-AAA4-406C-BA19-47062D683021")]
	public interface IDecoder3
	{		
		void Decode(VideoDataInfo videoDataInfo);
		void DestroyDecoders(HOST host);
		void DestroyDecoder(HOST host, int camIndex);
		void Dispose();
	}
}
