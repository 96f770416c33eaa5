// Stand-in for the video client program (its Buffers namespace): only what 001_Domination calls.
using System.Threading;

namespace Buffers
{
	public struct SImageHeader
	{
		public uint time;
		public byte source;
	}

	public class TBitmapBuffer
	{
		public byte[] data;
		public int Width;
		public int Height;
		public int Pitch;
		public Codecs.J_COLOR_SPACE ColorSpace;
	}

	/// <summary>One packet buffer with a captured/free state.</summary>
	public class TBuffer
	{
		public const int DefaultSize = 1 << 20;

		private readonly ManualResetEvent released = new ManualResetEvent(true);

		public byte[] buffer = new byte[DefaultSize];
		public int DataSize;
		public packetParser.PacketType PacketType;
		public SImageHeader ImageHeader;

		public TBuffer(string name) { }

		public bool IsFree => released.WaitOne(0);

		public bool waitReleased(int milliseconds) => released.WaitOne(milliseconds);

		public void Capture(string who) => released.Reset();

		public void Free(string who) => released.Set();
	}

	/// <summary>Decoded output of one client; read back by the caller, then marked read.</summary>
	public class TDecodedBuffer
	{
		public enum Api { wav, jpg }

		public TBitmapBuffer BmpBuf = new TBitmapBuffer();
		public long DecoderTimeStamp;

		public TDecodedBuffer(Connections.TClient owner, Api kind) { }

		public void setReaded(string who) { }
	}
}
