// Stand-in for the video client program (its Connections namespace): only what 001_Domination calls.
using System;
using System.Threading;
using Buffers;

namespace Connections
{
	public interface IClient
	{
		string Host { get; }
	}

	public interface IStreamClient : IClient
	{
		void OutBuffer_Release(string who);
		SImageHeader OutBuffer_ImageHeaderCopy { get; }
		int TimeOffset { get; }
		TDecodedBuffer OutDecodedBuffer { get; }
		DateTime RecieveTime { get; }
	}

	/// <summary>A client of one video stream: its packet buffer and its decoded buffers.</summary>
	public class TClient : IStreamClient
	{
		public string Host { get; set; }
		public TBuffer OutBuffer { get; set; }
		public TDecodedBuffer InDecodedBuffer { get; set; }
		public TDecodedBuffer OutDecodedBuffer { get; set; }
		public Decoders.DecodeContext decodeContext;
		public int TimeOffset { get; set; }
		public DateTime RecieveTime { get; set; }

		public virtual Decoders.DecodeStatistic GetDecodeStatistic(int camIndex) => null;

		public virtual bool IsDecodeBuffersSharedBetweenChanels => true;

		public void OutBuffer_Release(string who) => OutBuffer.Free(who);

		public SImageHeader OutBuffer_ImageHeaderCopy => OutBuffer.ImageHeader;
	}

	/// <summary>Runs queued calls off the caller's thread.</summary>
	public class WorkThread
	{
		public void BeginInvoke(Delegate method, params object[] args)
		{
			ThreadPool.QueueUserWorkItem(_ => method.DynamicInvoke(args));
		}
	}
}
